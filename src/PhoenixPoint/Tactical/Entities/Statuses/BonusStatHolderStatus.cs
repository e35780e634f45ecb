/*
 * Adds one stat modification, built from its def, to a named stat on the status component. When no
 * stat with that name exists, it creates and initializes a bare BaseStat. OnUnapply removes the
 * modification and drops the stat from the repository once it has none left.
 */
using System.Linq;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class BonusStatHolderStatus : TacStatus
	{
		private string _statName
		{
			get
			{
				return this.BonusStatHolderStatusDef.StatName.ToString();
			}
		}

		private StatModification _statModification
		{
			get
			{
				// Builds a new StatModification on every read, so OnUnapply passes a different
				// instance from the one OnApply added.
				return new StatModification(this.BonusStatHolderStatusDef.Modification, this._statName, this.BonusStatHolderStatusDef.Value, this.BonusStatHolderStatusDef, 0f);
			}
		}

		public BonusStatHolderStatusDef BonusStatHolderStatusDef
		{
			get
			{
				return base.BaseDef as BonusStatHolderStatusDef;
			}
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			base.OnApply(statusComponent);
			this._bonusStat = statusComponent.GetStat(this._statName, null);
			if (this._bonusStat == null)
			{
				this._bonusStat = new BaseStat();
				this._bonusStat.Init(this._statName, this.TacticalActor, statusComponent);
			}
			this._bonusStat.AddStatModification(this._statModification);
			this._bonusStat.ReapplyModifications();
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			this._bonusStat.RemoveStatModification(this._statModification);
			// The stat is found by name, so it stays while any modification remains on it.
			if (!this._bonusStat.Modifications.Any<StatModification>())
			{
				this.StatusComponent.StatsRepo.RemoveStat(this._bonusStat);
			}
		}

		private BaseStat _bonusStat;
	}
}
