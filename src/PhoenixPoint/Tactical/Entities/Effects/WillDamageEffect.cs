/*
 * Damage effect that lowers a tactical actor's will points by the accumulated amount. When the hit
 * reaches the actor's current will, it also queues the def's status. Predictions skip the base
 * application entirely.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Levels;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class WillDamageEffect : DamageEffect
	{
		public WillDamageEffectDef WillDamageEffectDef => this.Def<WillDamageEffectDef>();

		protected override void OnApply(EffectTarget target)
		{
			// Simulations run nothing, so predictions show no will damage.
			if (!IsSimulation(target))
			{
				base.OnApply(target);
			}
		}

		public override void AddTarget(EffectTarget target, DamageAccumulation accum, IDamageReceiver recv, Vector3 damageOrigin, Vector3 impactForce, CastHit impactHit)
		{
			// Only living TacticalActors receive will damage.
			if (recv.GetActor() is TacticalActor tacticalActor && !tacticalActor.IsDead)
			{
				StatModification modification = new StatModification
				{
					Modification = StatModificationType.Add,
					Value = 0f - accum.Amount,
					StatName = tacticalActor.CharacterStats.WillPoints.Name
				};
				accum.AddTargetStatModification(tacticalActor, modification, null, Source);
				// Compares the current will points with the accumulation's InitialAmount; for
				// example, 5 will against an InitialAmount of 6 queues the status.
				if (WillDamageEffectDef.StatusOnWillpointsReachingZero != null && (float)tacticalActor.CharacterStats.WillPoints <= accum.InitialAmount)
				{
					// Prefers the source of a status source, then the source's tactical actor,
					// then the raw source.
					object statusSource = (Source as Status)?.Source ?? TacUtil.GetSourceTacticalActorBase(Source);
					accum.AddTargetStatus(tacticalActor, WillDamageEffectDef.StatusOnWillpointsReachingZero, 1, null, statusSource ?? Source);
				}
			}
		}
	}
}
