/*
 * Adds modifiers to the health or armour stat of each body slot of a TacticalActor while applied.
 * On first apply, every modification in the def is added to every slot. A notification is shown
 * when a modification is flagged for one and moves the stat. OnUnapply removes modifications
 * rebuilt from the same def values, so the def must not change between apply and unapply.
 * GetStatusStat maps the def's stat type to the slot stat that both paths use.
 */
using System;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class ItemSlotStatsModifyStatus : TacStatus
	{
		public ItemSlotStatsModifyStatusDef ItemSlotStatsModifyStatusDef
		{
			get
			{
				return this.Def<ItemSlotStatsModifyStatusDef>();
			}
		}

		/// <summary>
		/// Builds a new modification from the def entry's type and value, the target stat's name
		/// and this status as source. Apply and unapply each build their own.
		/// </summary>
		private StatModification GetStatModification(ItemSlotStatsModifyStatusDef.ItemSlotModification itemSlotModification, ItemSlot slot)
		{
			StatusStat statusStat = this.GetStatusStat(slot, itemSlotModification.Type);
			return new StatModification(itemSlotModification.ModificationType, statusStat.Name, itemSlotModification.Value, this, 0f);
		}

		/// <summary>
		/// Health maps to the slot's health and Armour to its armor. Any value outside those two
		/// members logs an error and returns null.
		/// </summary>
		private StatusStat GetStatusStat(ItemSlot slot, ItemSlotStatsModifyStatusDef.StatType statType)
		{
			if (statType != ItemSlotStatsModifyStatusDef.StatType.Health)
			{
				if (statType == ItemSlotStatsModifyStatusDef.StatType.Armour)
				{
					return slot.DamageImplementation.GetArmor();
				}
			}
			else
			{
				return slot.DamageImplementation.GetHealth();
			}
			Debug.LogError(string.Concat(new string[]
			{
				"ItemSlot ",
				slot.ItemSlotDef.name,
				", does not contain ",
				statType.ToString(),
				" stat!"
			}));
			return null;
		}

		/// <summary>
		/// The Applied flag is read before base.OnApply so the reapply check below sees its earlier
		/// value.
		/// </summary>
		public override void OnApply(StatusComponent statusComponent)
		{
			bool isAlreadyApplied = Applied;
			base.OnApply(statusComponent);
			// Without a tactical actor there are no slots to modify, so unapply is requested.
			if (TacticalActor == null)
			{
				RequestUnapply(statusComponent);
				return;
			}
			// A reapply must not stack the modifications a second time, and a refused instant
			// status, never unapplied, must not keep them.
			if (isAlreadyApplied || UnapplyRequested && IsInstant)
			{
				return;
			}
			// Work grows with slots times modifications; every slot gets every entry, so the def
			// cannot target single slots.
			foreach (ItemSlot itemSlot in this.TacticalActor.BodyState.GetSlots())
			{
				foreach (ItemSlotStatsModifyStatusDef.ItemSlotModification itemSlotModification in this.ItemSlotStatsModifyStatusDef.StatsModifications)
				{
					StatusStat statusStat = this.GetStatusStat(itemSlot, itemSlotModification.Type);
					float OldValue = statusStat.Value;
					statusStat.AddStatModification(this.GetStatModification(itemSlotModification, itemSlot));
					// Example: a stat at 10 that reads 15 after the modifier gives a diff of 5,
					// which is shown. Differences within 1E-05 show nothing.
					float diff = statusStat.Value - OldValue;
					if (itemSlotModification.ShowsNotification && !diff.Equals(0f, 1E-05f))
					{
						if (itemSlotModification.Type == ItemSlotStatsModifyStatusDef.StatType.Health)
						{
							// Health changes use the body-part heal notification, even when the
							// diff is negative.
							TacticalActor.TacticalActorView.ShowNotification("HealBodypart", new object[]
							{
								statusStat.Owner,
								diff,
								this
							});
						}
						else if (itemSlotModification.Type == ItemSlotStatsModifyStatusDef.StatType.Armour)
						{
							TacticalActor.TacticalActorView.ShowNotification("Armor", new object[]
							{
								statusStat.Owner,
								diff,
								this
							});
						}
					}
				}
			}
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			// Mirrors the guard in OnApply.
			if (this.TacticalActor == null)
			{
				return;
			}
			foreach (ItemSlot itemSlot in this.TacticalActor.BodyState.GetSlots())
			{
				foreach (ItemSlotStatsModifyStatusDef.ItemSlotModification itemSlotModification in this.ItemSlotStatsModifyStatusDef.StatsModifications)
				{
					StatusStat statusStat = this.GetStatusStat(itemSlot, itemSlotModification.Type);
					statusStat.RemoveStatModification(this.GetStatModification(itemSlotModification, itemSlot));
				}
			}
		}
	}
}
