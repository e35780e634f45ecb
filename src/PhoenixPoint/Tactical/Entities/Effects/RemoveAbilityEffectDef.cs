/*
 * Holds the single ability removed from the target actor by the remove-ability effect.
 */
using Base.Entities.Abilities;
using Base.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	[CreateAssetMenu(fileName = "RemoveAbilityEffectDef", menuName = "Defs/Effects/RemoveAbilityEffect")]
	public class RemoveAbilityEffectDef : EffectDef
	{
		public AbilityDef AbilityDef;
	}
}
