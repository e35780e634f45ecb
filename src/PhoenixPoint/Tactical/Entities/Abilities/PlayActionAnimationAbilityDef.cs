/*
 * Holds the editor-set settings that PlayActionAnimationAbility reads when it plays its action
 * animation.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[DontCreateDefaultDefInstance]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	[CreateAssetMenu(fileName = "PlayActionAnimationAbilityDef", menuName = "Defs/Abilities/Tactical/PlayActionAnimationAbilityDef")]
	public class PlayActionAnimationAbilityDef : TacticalAbilityDef
	{
		[Header("Play Action Animation Ability")]
		public bool OverrideDefaultActionAnimation = true;

		/// <summary>
		/// When true, the ability sets ShouldForceViewInWaitingState when it is added and again
		/// after every action ends.
		/// </summary>
		public bool AlwaysForceViewInWaitingState;
	}
}
