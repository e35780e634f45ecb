/*
 * Plays an actor's hurt reaction from a hit's impact force and point, with no damage dealt,
 * outside predictions.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Levels;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class TriggerHurtEffect : Effect
	{
		public TriggerHurtEffectDef TriggerHurtEffectDef => this.Def<TriggerHurtEffectDef>();

		public override bool IsSimulation(EffectTarget target)
		{
			// Counts as a simulation when the damage parameters carry a predictor.
			return target.GetParam<DamageEffect.Params>()?.Predictor != null;
		}

		protected override void OnApply(EffectTarget target)
		{
			if (IsSimulation(target))
			{
				return;
			}
			IDamageReceiver damageReceiver = DamageEffect.GetDamageReceiver(target);
			TacticalActor tacticalActor = null;
			DamageEffect.Params param = target.GetParam<DamageEffect.Params>();
			// Needs a receiver that belongs to a TacticalActor and damage parameters; anything
			// else does nothing.
			if (damageReceiver != null && (tacticalActor = damageReceiver.GetActor() as TacticalActor) != null && param != null)
			{
				DamageResult result = new DamageResult
				{
					ImpactForce = param.ImpactForce,
					ImpactHit = param.ImpactHit
				};
				tacticalActor.TriggerHurt(result);
			}
		}
	}
}
