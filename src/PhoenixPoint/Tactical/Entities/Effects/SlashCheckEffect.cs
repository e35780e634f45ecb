/*
 * Adds a body part's configured bleed status to the damage accumulation when slash damage hits an
 * item slot of an actor whose zero-health part status is a bleed. It acts on the
 * DamageAccumulation shared through the damage parameters, so the status is applied along with
 * that damage.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class SlashCheckEffect : Effect
	{
		public SlashCheckEffectDef SlashCheckEffectDef => this.Def<SlashCheckEffectDef>();

		public override bool IsSimulation(EffectTarget target)
		{
			// Counts as a simulation whenever the damage parameters carry a predictor.
			return target.GetParam<DamageEffect.Params>()?.Predictor != null;
		}

		protected override void OnApply(EffectTarget target)
		{
			DamageAccumulation damageAccumulation = target.GetParam<DamageEffect.Params>()?.DamageAccum;
			IDamageReceiver damageReceiver = DamageEffect.GetDamageReceiver(target);
			TacticalActor tacticalActor = damageReceiver?.GetActor() as TacticalActor;
			// All three must hold: the receiver belongs to a TacticalActor, its def's
			// zero-body-part status is a BleedStatusDef, and the receiver is an ItemSlot.
			if (tacticalActor?.TacticalActorDef.ZeroBodyPartHealthStatus != null && 
				tacticalActor.TacticalActorDef.ZeroBodyPartHealthStatus is BleedStatusDef && 
				damageReceiver is ItemSlot)
			{
				var targetDamageResult = damageAccumulation.GetTargetDamageResult(damageReceiver);
				// A tolerance of 0.00001 means only real health damage already in the accumulation
				// for this slot triggers the bleed; a missing result does not.
				if ((targetDamageResult?.HealthDamage > 0.00001f))
				{
					// One stack of the bleed status is queued on the slot, with the slot also
					// given as the status source.
					damageAccumulation.AddTargetStatus(damageReceiver, tacticalActor.TacticalActorDef.ZeroBodyPartHealthStatus, 1, null, damageReceiver);
				}
			}
		}
	}
}
