/*
 * Settings for RepositionAbility: an optional preparation effect, action point cost, whether
 * staying put is valid, perception range and range scaling.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalHurtReactionAbilityDef))]
	[DefTarget(typeof(RepositionAbility))]
	[CreateAssetMenu(fileName = "RepositionAbilityDef", menuName = "Defs/Abilities/Tactical/RepositionAbility")]
	public class RepositionAbilityDef : TacticalHurtReactionAbilityDef
	{
		[Header("Reposition Ability")]
		[Tooltip("Effect to be applied to the navigating actor on activation")]
		public EffectDef PreparationActorEffectDef;

		public bool NavigationCostsAP;

		public bool SamePositionIsValidTarget;

		[Tooltip("PerceptionRange less than 0 does not override the default")]
		public float PerceptionRange = 0.1f;

		/// <summary>
		/// At the default of -1 the range stays that of the targeting data, while 0.5 uses half of
		/// the actor's max action points.
		/// </summary>
		[Tooltip("The portion of max movement range to be used as range of the ability target. If <= 0 the original targeting data range value will be used.")]
		public float AmountOfMovementToUseAsRange = -1f;
	}
}
