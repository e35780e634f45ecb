/*
 * Converts paralysis damage into lost action points instead of lost health. The incoming amount
 * plus any existing paralysis stacks is divided by a target stat. The resulting ratio removes
 * action points in quarter steps of the maximum and, at a full ratio, can apply the paralysed
 * status.
 */
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.Levels;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class ParalysisDamageEffect : DamageEffect
	{
		public ParalysisDamageEffectDef ParalysisDamageEffectDef
		{
			get { return this.Def<ParalysisDamageEffectDef>(); }
		}

		public override void AddTarget(EffectTarget target, DamageAccumulation accum, IDamageReceiver recv, Vector3 damageOrigin, Vector3 impactForce, CastHit impactHit)
		{
			// In a simulation, the predictor's receiver for the actor is modified instead of the
			// real actor.
			TacticalActor tacticalActor = IsSimulation(target) ? (TacticalActor) target.GetParam<DamageEffect.Params>().Predictor.GetPredictingReceiver(recv.GetActor()) : recv.GetActor() as TacticalActor;
			if (tacticalActor == null)
			{
				return;
			}

			DamageOverTimeStatus status = tacticalActor.Status.GetStatus<DamageOverTimeStatus>(ParalysisDamageEffectDef.ParalysisStacksStatus);
			bool targetHadStatus = false;

			float totalStacks = accum.Amount;
			if (status != null && status != Source)
			{
				targetHadStatus = true;
				totalStacks += status.FullDamageValue;
			}

			float requiredStacks = totalStacks / tacticalActor.Status.GetStat(ParalysisDamageEffectDef.TargetStat.ToString());
			// For example, 6 stacks against a stat of 6 give exactly 1, which drains all action
			// points but paralyses only if the target already had the status. 8 stacks against 6
			// paralyse as well.
			if (Utl.GreaterThanOrEqualTo(requiredStacks, 1f, 1e-05f))
			{
				tacticalActor.CharacterStats.ActionPoints.Subtract(tacticalActor.CharacterStats.ActionPoints.Max);

				if (targetHadStatus || Utl.GreaterThan(requiredStacks, 1f, 1e-05f))
				{
					var statusSource = (TacticalActorBase)status?.Source ?? Source.GetSourceTacticalActorBase();

					tacticalActor.Status.ApplyStatus(ParalysisDamageEffectDef.ParalysedStatus, statusSource);
				}
				return;
			}

			// Below 1, the highest matching threshold wins. For example, 5 against 6 (0.83)
			// removes 75% of the maximum action points, and a ratio below 0.25 removes nothing.
			if (Utl.GreaterThanOrEqualTo(requiredStacks, 0.75f, 1e-05f))
			{
				tacticalActor.CharacterStats.ActionPoints.Subtract(0.75f * tacticalActor.CharacterStats.ActionPoints.Max);
				return;
			}

			if (Utl.GreaterThanOrEqualTo(requiredStacks, 0.5f, 1e-05f))
			{
				tacticalActor.CharacterStats.ActionPoints.Subtract(0.5f * tacticalActor.CharacterStats.ActionPoints.Max);
				return;
			}

			if (Utl.GreaterThanOrEqualTo(requiredStacks, 0.25f, 1e-05f))
			{
				tacticalActor.CharacterStats.ActionPoints.Subtract(0.25f * tacticalActor.CharacterStats.ActionPoints.Max);
				return;
			}
		}
	}
}
