/*
 * Asset definition for the shield ability, bound to it through DefTarget; it adds the tag that
 * marks queen actors and the event played whenever a shield or the queens wall moves.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Eventus;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "YuggothShieldsAbilityDef", menuName = "Defs/Abilities/Tactical/HurtReaction/YuggothShieldsAbilityDef")]
	[DontCreateDefaultDefInstance]
	[DefTarget(typeof(YuggothShieldsAbility))]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalHurtReactionAbilityDef))]
	public class YuggothShieldsAbilityDef : TacticalHurtReactionAbilityDef
	{
		public ClassTagDef QueenTag;

		public TacticalEventDef ShieldMoveEvent;
	}
}
