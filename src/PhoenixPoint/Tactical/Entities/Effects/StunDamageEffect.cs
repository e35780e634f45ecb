/*
 * Damage effect that stuns instead of hurting, unless the payload's KeywordFlow flag asks for
 * ordinary damage. OnApply resolves the receiver to an actor, or to a predictor's receiver during
 * simulation, and gets or creates the DamageAccumulation shared through the parameters. Outside
 * KeywordFlow and simulation, it reduces the amount by wall falloff and optionally by armour. It
 * then compares the result with an endurance or health threshold: meeting the threshold queues the
 * stun status and records the stun value, and missing it marks the target's StunValue as negative
 * infinity. The accumulation is applied at the end when no parameters exist or ApplyImmediately is
 * set.
 */
using System.Linq;
using Base.Defs;
using Base.Entities.Effects;
using Base.Levels;
using Base.Utils.Maths;
using PhoenixPoint.Common.Utils;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class StunDamageEffect : DamageEffect
	{
		public StunDamageEffectDef StunDamageEffectDef => this.Def<StunDamageEffectDef>();

		/// <summary>
		/// True only when the source is a damage dealer whose payload sets KeywordFlow.
		/// </summary>
		private bool KeywordFlow
		{
			get
			{
				if (Source is IDamageDealer)
				{
					return ((IDamageDealer)Source).GetDamagePayload().KeywordFlow;
				}
				return false;
			}
		}

		protected override void OnApply(EffectTarget target)
		{
			// The effect itself serves as the accumulation source when none is set.
			object source = (Source ?? this);
			IDamageReceiver damageReceiver = GetDamageReceiver(target);
			if (damageReceiver == null)
			{
				return;
			}
			IDamageReceiver originalReceiver = damageReceiver;
			// Tracked receivers in a simulation are swapped for the predictor's receiver;
			// otherwise a body part resolves to its owning actor.
			if (damageReceiver.IsTracker() && IsSimulation(target))
			{
				damageReceiver = GetPredictor(target).GetPredictingReceiver(damageReceiver.GetActor());
			}
			else
			{
				damageReceiver = damageReceiver.GetActor();
			}
			Params param = target.GetParam<Params>();
			DamageAccumulation damageAccumulation = param?.DamageAccum;
			// A new accumulation is stored back into the parameters so later effects of the same
			// hit share it.
			if (damageAccumulation == null)
			{
				damageAccumulation = new DamageAccumulation(StunDamageEffectDef, source);
				if (param != null)
				{
					param.DamageAccum = damageAccumulation;
				}
			}

			if (damageReceiver != null)
			{
				TacticalActor tacticalActor = damageReceiver.GetActor() as TacticalActor;
				if (tacticalActor == null || tacticalActor.IsDead)
				{
					return;
				}
				// Actors with a zero multiplier for the def's damage type are skipped entirely,
				// and nothing is applied for them.
				if (StunDamageEffectDef.DamageTypeDef != null && tacticalActor.GetDamageMultiplierFor(StunDamageEffectDef.DamageTypeDef).IsZero())
				{
					return;
				}
				Vector3 damageOrigin = ((param != null) ? param.DamageOrigin : Vector3.zero);
				CastHit castHit = ((param != null) ? param.ImpactHit : CastHit.Empty);
				if (KeywordFlow || IsSimulation(target))
				{
					AddTarget(target, damageAccumulation, damageReceiver, damageOrigin, (param != null) ? param.ImpactForce : Vector3.zero, castHit);
				}
				else
				{
					PhysicsCast wallCast = new PhysicsCast
					{
						LayerMask = (int)UnityLayers.WallsAllMask,
						SingleResult = false
					};
					wallCast.SetOrderByDistance();
					wallCast.SetLine(damageOrigin, castHit.Point);
					wallCast.Cast();
					// Every wall between the damage origin and the impact point counts as one
					// obstacle.
					int obstacleCount = Mathf.Max(wallCast.Results.Count(), 0);
					int falloffPerObstacle = Mathf.RoundToInt(param?.DamageFalloffPerObstacle ?? 0f);
					// For example, 3 walls with a falloff of 2.4 rounded to 2 take 6 away, so an
					// amount of 10 becomes 4; it never goes below zero.
					int falloff = Mathf.RoundToInt(obstacleCount * falloffPerObstacle);
					damageAccumulation.Amount = Mathf.Max(damageAccumulation.Amount - falloff, 0f);
					int stunAmount = Mathf.RoundToInt(damageAccumulation.Amount);
					if (StunDamageEffectDef.LoweredByArmour)
					{
						float hpDamageFalloff;
						// With armour, the stun amount becomes the amount applied by standard
						// damage data for the original receiver, such as a body part.
						stunAmount = Mathf.RoundToInt(damageAccumulation.GenerateStandardDamageTargetData(originalReceiver, target.Position, Vector3.zero, default(CastHit), out hpDamageFalloff).AmountApplied);
					}
					DamageAccumulation.TargetData targetData = damageAccumulation.GetTargetData(originalReceiver);
					int threshold = 0;
					if (StunDamageEffectDef.CheckAgainstEndurance)
					{
						// Endurance times the percentage; for example, endurance 15 at 0.2 gives a
						// threshold of 3.
						threshold = (tacticalActor != null) ? Mathf.RoundToInt((float)tacticalActor.CharacterStats.Endurance * StunDamageEffectDef.PercentageOfEndurance) : damageReceiver.GetActor().GetHealth().IntMax;
					}
					else
					{
						// Current health minus health damage already queued for this receiver; for
						// example, 20 HP with 8 pending gives 12.
						threshold = damageReceiver.GetActor().GetHealth().IntValue - Mathf.FloorToInt(targetData?.DamageResult.HealthDamage ?? 0f);
					}
					if (Utl.GreaterThanOrEqualTo(stunAmount, threshold, 1e-05f))
					{
						AddTarget(target, damageAccumulation, damageReceiver, damageOrigin, (param != null) ? param.ImpactForce : Vector3.zero, castHit);
						// AddTarget has already queued the status, so the stun value is recorded
						// on the receiver's target data.
						damageAccumulation.GetTargetData(damageReceiver).DamageResult.StunValue = stunAmount;
					}
					else if (targetData != null)
					{
                        // A failed check on an existing target is marked with negative infinity as
                        // its stun value.
                        targetData.DamageResult.StunValue = float.NegativeInfinity;
					}
				}
			}
			else
			{
				// With no receiver, the hit counts as blocked.
				damageAccumulation.AddBlocker();
			}
			// Otherwise the owner of the parameters applies the accumulation later.
			if (param == null || param.ApplyImmediately)
			{
				damageAccumulation.ApplyAddedDamage();
			}
		}
		/// <summary>
		/// KeywordFlow deals ordinary damage through the base class; otherwise only the stun status
		/// is queued, and never during a simulation.
		/// </summary>
		public override void AddTarget(EffectTarget target, DamageAccumulation accum, IDamageReceiver recv, Vector3 damageOrigin, Vector3 impactForce, CastHit impactHit)
		{
			if (KeywordFlow)
			{
				base.AddTarget(target, accum, recv, damageOrigin, impactForce, impactHit);
			}
			else if (!IsSimulation(target))
			{
				accum.AddTargetStatus(recv, StunDamageEffectDef.StunStatusDef);
			}
		}
	}
}
