/*
 * Changes an actor's health by a fixed amount at the start of each turn. A positive amount heals
 * and a negative one damages. The change can go to the actor's total health, to named body-part
 * slots, or to both. OnApply sets a one-shot skip flag that StartTurn consumes, so the next start
 * of turn after a reapply, or after an apply at TurnNumber 0, changes nothing.
 * ApplyHealthValuesChange sends each target through AddToHealth, which applies the change, shows a
 * notification and reports whether health moved. If any target moved, one event is raised.
 */
using System;
using System.Linq;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Eventus;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class HealthChangeStatus : TacStatus
	{
		public HealthChangeStatusDef HealthChangeStatusDef
		{
			get
			{
				return this.Def<HealthChangeStatusDef>();
			}
		}

		/// <summary>
		/// The sign sets the direction: ApplyHealthValuesChange treats a value above zero as
		/// healing and anything else as damage.
		/// </summary>
		public override float Value
		{
			get
			{
				return this.HealthChangeStatusDef.HealthChangeAmount;
			}
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			// Captured before the base call so the check sees the state from before this apply.
			bool isAlreadyApplied = this.Applied;
			base.OnApply(statusComponent);
			if (isAlreadyApplied || base.TurnNumber == 0)
			{
				this._skipNextTrigger = true;
			}
		}

		public override void StartTurn()
		{
			base.StartTurn();
			if (this._skipNextTrigger)
			{
				this._skipNextTrigger = false;
				return;
			}
			// Dead or out-of-play actors are left unchanged, and the skip flag above has already
			// been spent.
			if (this.TacticalActorBase.IsDead || !this.TacticalActorBase.InPlay)
			{
				return;
			}
			this.ApplyHealthValuesChange();
		}

		private void ApplyHealthValuesChange()
		{
			bool shouldRaiseEventus = false;
			if (this.HealthChangeStatusDef.TargetActorHealth)
			{
				shouldRaiseEventus = this.AddToHealth(this.TacticalActorBase.Health, this.Value, false);
			}

			// With no body-part work to do, only the actor-health result decides whether the event
			// is raised.
			if (!this.HealthChangeStatusDef.TargetBodypartsHealth || 
				this.HealthChangeStatusDef.BodypartSlotNames.Length == 0 || this.TacticalActor == null) {
				if (shouldRaiseEventus) {
					this.RaiseEventusEvent();
				}
				return;
			}
			foreach (string slotName in this.HealthChangeStatusDef.BodypartSlotNames) {
				ItemSlot slot = this.TacticalActor.BodyState.GetSlot(slotName);
				// Slot names that do not resolve to a slot are skipped silently.
				if (slot != null) {
					if (!slot.Enabled && this.HealthChangeStatusDef.IgnoreDisabledBodyparts)
					{
						continue;
					}
					// A full slot is skipped when healing and an empty slot when damaging, so the
					// change goes to a slot it can move.
					bool isHealing = this.Value > 0f;
					if (isHealing) {
						if (slot.GetHealth().Ratio.Equals(1f, 1E-05f)) {
							continue;
						}
					}
					else
					{
						if (slot.GetHealth().Ratio.IsZero(1E-05f))
						{
							continue;
						}
					}
					bool check = this.AddToHealth(slot.GetHealth(), this.Value, true);
					shouldRaiseEventus |= check;
					// The loop stops after the first slot that passes the checks above, whether or
					// not that slot's health actually moved.
					if (this.HealthChangeStatusDef.TargetFirstDamagedBodypart) {
						break;
					}
				}
			}
			
			if (!shouldRaiseEventus) {
				return;
			}
			this.RaiseEventusEvent();
		}

		private void RaiseEventusEvent()
		{
			if (this.HealthChangeStatusDef.EventOnStartTurn == null || this.TacticalActor == null)
			{
				return;
			}
			this.TacticalActor.TacActorEventusComponent.RaiseEvent(this.HealthChangeStatusDef.EventOnStartTurn, false);
		}

		private bool AddToHealth(StatusStat healthStat, float val, bool isBodypart)
		{
			float oldValue = (float)healthStat;
			healthStat.Add(val);
			float diff = (float)healthStat - oldValue;
			// A change fully absorbed by clamping returns false, shows no notification and counts
			// toward no event.
			if (diff.IsZero(1E-05f))
			{
				return false;
			}
			string notificationId = "";
			if (diff.GreaterThan(0f, 1E-05f))
			{
				notificationId = (isBodypart ? "HealBodypart" : "Heal");
			}
			else if (diff.LesserThan(0f, 1E-05f))
			{
				notificationId = "Damage";
			}
			this.TacticalActorBase.TacticalActorViewBase.ShowNotification(notificationId, new object[]
			{
				this,
				diff,
				isBodypart ? ((ItemSlot)healthStat.Owner) : null
			});
			if (!isBodypart)
			{
				return true;
			}
			// Sums the endurance of the items directly in the slot to scale a matching change to
			// total health. Example: diff 10, endurance 4 and multiplier 10 give 40; with slot max
			// 20 that is round(10 * 40 / 20) = 20 added to actor health. A negative diff gives a
			// negative amount, and this recursive call's result is ignored.
			float equipmentEndurance = 0f;
			foreach (TacticalItem tacticalItem in ((ItemSlot)healthStat.Owner).GetAllDirectItems(true))
			{
				equipmentEndurance += tacticalItem.BodyPartAspect.Endurance;
			}
			float equipmentEnduranceHP = equipmentEndurance * this.TacticalActorBase.TacticalActorBaseDef.EnduranceToHealthMultiplier;
			float healAmount = Mathf.Round(diff * (equipmentEnduranceHP / ((float)healthStat.Max)));
			if (!healAmount.IsZero(1E-05f))
			{
				if (this.HealthChangeStatusDef.HealBodyProportionally)
				{
					this.AddToHealth(this.TacticalActorBase.Health, healAmount, false);
				}
			}
			
			return true;
		}

		private bool _skipNextTrigger;
	}
}
