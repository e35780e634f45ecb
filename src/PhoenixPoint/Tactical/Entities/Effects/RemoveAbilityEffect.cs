/*
 * Removes the def's ability from the target's tactical actor, and logs an error when none is
 * found.
 */
using Base.Defs;
using Base.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class RemoveAbilityEffect : Effect
	{
		public RemoveAbilityEffectDef RemoveAbilityEffectDef
		{
			get
			{
				return (RemoveAbilityEffectDef) BaseDef;
			}
		}

		protected override void OnApply(EffectTarget target)
		{
			// The base effect runs first, even when no actor turns up.
			base.OnApply(target);

			var tacticalActor = target.GameObject.transform.GetActorFromTransform<TacticalActorBase>();
			if (tacticalActor == null)
			{
				Debug.LogError($"Tactical actor not found in effect target! Effect: {RemoveAbilityEffectDef}, Source: {Source}");
				return;
			}
			tacticalActor.RemoveAbility(RemoveAbilityEffectDef.AbilityDef);
		}
	}
}
