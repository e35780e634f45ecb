/*
 * While applied, listens for statuses applied on the same status component. When one has a listed
 * def and is a damage-over-time status, it lowers that status's level by ResistanceValue and shows
 * that amount as a notification.
 */
using System;
using System.Linq;
using Base.Entities.Statuses;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class DamageOverTimeResistanceStatus : TacStatus
	{
		public DamageOverTimeResistanceStatusDef DamageOverTimeResistanceStatusDef
		{
			get
			{
				return (DamageOverTimeResistanceStatusDef)this.BaseDef;
			}
		}

		public override float Value
		{
			get
			{
				return (float)this.DamageOverTimeResistanceStatusDef.ResistanceValue;
			}
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			base.OnApply(statusComponent);
			this.StatusComponent.OnStatusApplied += this.OnStatusApplied;
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			this.StatusComponent.OnStatusApplied -= this.OnStatusApplied;
		}

		public bool AffectsStatus(StatusDef statusDef)
		{
			return this.DamageOverTimeResistanceStatusDef.StatusDefs.Contains(statusDef);
		}

		private void OnStatusApplied(Status status)
		{
			if (!this.AffectsStatus(status.Def))
			{
				return;
			}
			IDamageOverTimeStatus damageOverTimeStatus = status as IDamageOverTimeStatus;
			if (damageOverTimeStatus == null)
			{
				return;
			}
			// With DamageOverTimeStatus's own LowerDamageOverTimeLevel, the drop doubles when the
			// actor resists the damage type, so ResistanceValue 1 removes 2 levels.
			damageOverTimeStatus.LowerDamageOverTimeLevel(this.Value);
			base.ShowStatusNotification(new float?(this.Value));
		}
	}
}
