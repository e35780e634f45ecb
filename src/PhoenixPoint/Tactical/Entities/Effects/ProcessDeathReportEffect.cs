/*
 * Rewards an actor when a death report is processed. Either the report's killer or the actor on
 * the target's game object regains a fraction of its maximum action points and heals for a portion
 * of the victim's maximum health. Each reward runs only when its def fraction is non-zero.
 */
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class ProcessDeathReportEffect : Effect
	{
		public ProcessDeathReportEffectDef ProcessDeathReportEffectDef
		{
			get { return (ProcessDeathReportEffectDef) BaseDef; }
		}

		protected override void OnApply(EffectTarget target)
		{
			base.OnApply(target);

			// The report may arrive as a typed param or as the target object itself.
			var deathReport = target.GetParam<DeathReport>() ?? target.Object as DeathReport;
			if (deathReport == null)
			{
				Debug.LogError($"DeathReport not found in effect target! Effect: {ProcessDeathReportEffectDef}, Source: {Source}");
				return;
			}

			var targetActor = ProcessDeathReportEffectDef.TargetDeathReportKiller ? deathReport.Killer : target.GameObject.transform.GetActorFromTransform<TacticalActorBase>();
			if (targetActor == null)
			{
				Debug.LogError($"Tactical actor not found in effect target! Effect: {ProcessDeathReportEffectDef}, Source: {Source}");
				return;
			}

			if (!Utl.IsZero(ProcessDeathReportEffectDef.RestoreActionPointsFraction, 1e-05f))
			{
				RestoreActionPoints(targetActor);
			}

			if (!Utl.IsZero(ProcessDeathReportEffectDef.DevourPortionOfVictimMaxHP, 1e-05f))
			{
				DevourVictim(deathReport, targetActor);
			}
		}

		private void DevourVictim(DeathReport deathReport, TacticalActorBase targetActor)
		{
			var enduranceStat = deathReport.Actor.Status.StatsRepo.GetStat(StatModificationTarget.Endurance.ToString()) as StatusStat;
			// The victim's max HP is endurance max times the victim def's endurance-to-health
			// multiplier, falling back to the victim's health max when it has no endurance stat.
			var hpFromEnduranceScaling = enduranceStat != null ? enduranceStat.Max * deathReport.Actor.TacticalActorBaseDef.EnduranceToHealthMultiplier : deathReport.Actor.Health.Max;
			// Healing is capped at the missing health. For example, a portion of 0.5 of 40 is 20,
			// but a killer at 90 of 100 heals only 10.
			var applicableHp = Mathf.Min(hpFromEnduranceScaling * ProcessDeathReportEffectDef.DevourPortionOfVictimMaxHP, targetActor.Health.Max - targetActor.Health.Value);
			targetActor.Health.Add(applicableHp);

			targetActor.TacticalActorViewBase.ShowNotification("Heal", applicableHp, Source);
		}

		private void RestoreActionPoints(TacticalActorBase targetActor)
		{
			var apStat = targetActor.Status.StatsRepo.GetStat(StatModificationTarget.ActionPoints.ToString()) as StatusStat;
			if (apStat != null)
			{
				apStat.AddRestrictedToMax(apStat.Max * ProcessDeathReportEffectDef.RestoreActionPointsFraction);
			}
			else
			{
				Debug.LogError($"{StatModificationTarget.ActionPoints} stat not found in {targetActor.name}!");
			}
		}
	}
}
