/*
 * Describes, for ItemSlotStatsModifyStatus, which slot stat each modification targets, how it
 * modifies it and by how much.
 */
using System;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.Maths;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "ItemSlotStatsModifyStatusDef", menuName = "Defs/Statuses/ItemSlotStatsModifyStatus")]
	public class ItemSlotStatsModifyStatusDef : TacStatusDef
	{
		/// <summary>
		/// Each entry is applied to every body slot of the actor.
		/// </summary>
		public ItemSlotModification[] StatsModifications;

		/// <summary>
		/// Selects the stat GetStatusStat returns: the slot's health or its armor.
		/// </summary>
		public enum StatType
		{
			Health,
			Armour
		}

		[Serializable]
		public class ItemSlotModification
		{
			public StatType Type;

			public StatModificationType ModificationType;

			public float Value;

			/// <summary>
			/// When true, a change that moves the stat shows a notification.
			/// </summary>
			public bool ShowsNotification;
		}
	}
}
