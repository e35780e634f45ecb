/*
 * Names the faction FactionMembersEffect targets (null means the target's own) and whether to
 * leave out the target actor.
 */
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using Base.Entities.Effects;
namespace PhoenixPoint.Tactical.Entities.Effects
{
	[CreateAssetMenu(fileName = "FactionMembersEffectDef", menuName = "Defs/Effects/FactionMembersEffect")]
	public class FactionMembersEffectDef : MultiTargetEffectDef
	{
		public TacticalFactionDef TargetFactionDef;

		public bool IgnoreTargetActor;
	}
}
