/*
 * Boosts chosen character stats as the actor's health falls. The multiplier runs from 1 at full
 * health up to 1 plus MaxBoost at or below HealthLowBound. The boost is applied in OnApply and
 * recomputed on every Health change through a subscribed handler. OnUnapply removes every
 * modification sourced from the def and unsubscribes.
 */
using System.Linq;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(Status))]
	public class BloodLustStatus : TacStatus
	{
		public BloodLustStatusDef BloodLustStatusDef
		{
			get
			{
				return base.BaseDef as BloodLustStatusDef;
			}
		}

		private void ApplyModification(StatusStat healthStat)
		{
			// Example with HealthLowBound 1 and MaxBoost 1: Health 11 of 20 gives a fraction of
			// 10/19, about 0.53, and a multiplier of about 1.47. Health 1 or less gives 2.
			float healthFraction = Mathf.Clamp01(((float)healthStat.Value - this.BloodLustStatusDef.HealthLowBound) / ((float)healthStat.Max - this.BloodLustStatusDef.HealthLowBound));
			float boostMultiplier = 1f + (1f - healthFraction) * this.BloodLustStatusDef.MaxBoost;
			boostMultiplier = Mathf.Max(boostMultiplier, 1f);
			foreach (StatModificationTarget statModificationTarget in this.BloodLustStatusDef.StatModificationTargets)
			{
				BaseStat baseStat = this.TacticalActor.CharacterStats.TryGetStat(statModificationTarget);
				// Earlier modifications from this def are removed first, so repeated health
				// changes replace the boost instead of stacking it.
				baseStat.RemoveStatModificationsWithSource(this.BloodLustStatusDef);
				if (baseStat is StatusStat)
				{
					// Stats with a maximum also get that maximum raised by the same factor.
					baseStat.AddStatModification(new StatModification(StatModificationType.MultiplyMax, statModificationTarget.ToString(), boostMultiplier, this.BloodLustStatusDef, boostMultiplier));
				}
				baseStat.AddStatModification(new StatModification(StatModificationType.MultiplyRestrictedToBounds, statModificationTarget.ToString(), boostMultiplier, this.BloodLustStatusDef, boostMultiplier));
				baseStat.ReapplyModifications();
			}
		}

		/// <summary>
		/// Subscribed only to the Health stat, so the cast yields that StatusStat.
		/// </summary>
		private void HealthChangedHandler(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
		{
			this.ApplyModification(stat as StatusStat);
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			base.OnApply(statusComponent);
			// Needs a tactical actor for its character stats, and otherwise unapplies itself at
			// once.
			if (this.TacticalActor == null)
			{
				base.RequestUnapply(statusComponent);
				return;
			}
			this.ApplyModification(this.TacticalActor.CharacterStats.Health);
			this.TacticalActor.CharacterStats.Health.StatChangeEvent += this.HealthChangedHandler;
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			if (this.TacticalActor == null)
			{
				return;
			}
			foreach (StatModificationTarget statModificationTarget in this.BloodLustStatusDef.StatModificationTargets)
			{
				BaseStat baseStat = this.TacticalActor.CharacterStats.TryGetStat(statModificationTarget);
				baseStat.RemoveStatModificationsWithSource(this.BloodLustStatusDef);
				baseStat.ReapplyModifications();
			}
			this.TacticalActor.CharacterStats.Health.StatChangeEvent -= this.HealthChangedHandler;
		}
	}

	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "BloodLustStatusDef", menuName = "Defs/Statuses/BloodLustStatus")]
	public class BloodLustStatusDef : TacStatusDef
	{
		public override void ValidateObject()
		{
			base.ValidateObject();
			// This only logs an error, and the Health entry stays in the array.
			if (this.StatModificationTargets.Any((StatModificationTarget x) => x == StatModificationTarget.Health))
			{
				Debug.LogError("BloodLustStatus should not modify the Health stat of the Actors!", this);
			}
		}

		public StatModificationTarget[] StatModificationTargets;

		/// <summary>
		/// Health at or below this value gives the full boost.
		/// </summary>
		public float HealthLowBound = 1f;

		/// <summary>
		/// Largest added factor. The default of 1 allows stats to reach double.
		/// </summary>
		public float MaxBoost = 1f;
	}
}
