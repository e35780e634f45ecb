/*
 * Applies and removes other statuses as the actor's health ratio crosses configured thresholds.
 * OnApply subscribes to every health stat change and OnUnapply removes that handler. Each change
 * re-checks all thresholds in array order.
 */
using System.Linq;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.Maths;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class HealthConditionStatus : TacStatus
	{
		public HealthConditionStatusDef HealthConditionStatusDef
		{
			get
			{
				return this.Def<HealthConditionStatusDef>();
			}
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			base.OnApply(statusComponent);
			base.TacticalActorBase.Health.StatChangeEvent += this.OnActorDamaged;
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			base.TacticalActorBase.Health.StatChangeEvent -= this.OnActorDamaged;
		}

		/// <summary>
		/// Runs on both damage and healing. Example: threshold 0.25 at health 20 of 100, a ratio of
		/// 0.2, applies the status. Healing to 30 of 100 removes it again. Only statuses whose
		/// Source is this status are removed, so copies from other sources stay.
		/// </summary>
		private void OnActorDamaged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
		{
			foreach (HealthConditionStatusThreshold threshold in this.HealthConditionStatusDef.Thresholds)
			{
				if (this.TacticalActorBase.Health.Ratio.GreaterThanOrEqualTo(threshold.HealthRatioThreshold, 1E-05f))
				{
					Status status = this.TacticalActorBase.Status.Statuses.FirstOrDefault((Status s) => s.Source == this && s.Def == threshold.StatusDef);
					if (status != null)
					{
						base.TacticalActorBase.Status.UnapplyStatus(status);
					}
				}
				else
				{
					base.TacticalActorBase.Status.ApplyStatus(threshold.StatusDef, this, null);
				}
			}
		}
	}
}
