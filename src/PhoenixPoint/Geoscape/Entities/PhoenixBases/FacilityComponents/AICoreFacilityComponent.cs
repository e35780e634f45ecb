using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
	/// <summary>
	/// Provides storage for AI cores to be used in the facility.
	/// </summary>
	[SerializeType]
	public class AICoreFacilityComponent : GeoFacilityComponent
	{
		public AICoreFacilityComponentDef Def
		{
			get
			{
				return base.GetDef<AICoreFacilityComponentDef>();
			}
		}

		public IEnumerable<AICoreType> AICoreSlots
		{
			get
			{
				return this._aiCoreSlots;
			}
		}

		public IEnumerable<AICoreType> ActiveSlots
		{
			get
			{
				// Filters out empty slots, which hold AICoreType.None.
				return from p in this.AICoreSlots
				where p != AICoreType.None
				select p;
			}
		}

		public int SlotsCount
		{
			get
			{
				return this.Def.AICoreSlots;
			}
		}

		/// <summary>
		/// Called when content of one of the slots has changed.
		/// 
		/// Argument 2: Slot changed.
		/// Argument 3: Value that was previously in the slot.
		/// Argument 4: Value that is currently in the slot.
		/// </summary>
		public event AICoreFacilityComponent.AICoreSlotChanged OnSlotChanged;

		public AICoreFacilityComponent(AICoreFacilityComponentDef def) : base(def)
		{
			// The slot count comes from the def at creation and does not change with later def
			// edits.
			this._aiCoreSlots = new AICoreType[def.AICoreSlots];
		}

		/// <summary>
		/// Assigns core to a free component slot.
		/// 
		/// Returns true if assignment has been successfull.
		/// </summary>
		public bool AssignCoreToFreeSlot(AICoreType aiCoreType)
		{
			// Fills the lowest free slot. It returns false, leaving everything unchanged, when all
			// slots are taken.
			for (int i = 0; i < this._aiCoreSlots.Length; i++)
			{
				if (this._aiCoreSlots[i] == AICoreType.None)
				{
					this.AssignCoreSlot(i, aiCoreType);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Attempt to unassign the last core that is assigned to facility.
		/// </summary>
		public AICoreType UnassignCoreFromUsedSlot()
		{
			// Searches from the last slot down, so it frees the highest used slot. It returns None
			// when every slot is empty.
			for (int i = this._aiCoreSlots.Length - 1; i >= 0; i--)
			{
				if (this._aiCoreSlots[i] != AICoreType.None)
				{
					AICoreType result = this._aiCoreSlots[i];
					this.AssignCoreSlot(i, AICoreType.None);
					return result;
				}
			}
			return AICoreType.None;
		}

		/// <summary>
		/// Assigns <see cref="T:PhoenixPoint.Common.Core.AICoreType" /> at given facility component slot.
		/// </summary>
		/// <param name="slot">Slot to assign in</param>
		/// <param name="aiCoreType">Ai core type for assignment</param>
		public void AssignCoreSlot(int slot, AICoreType aiCoreType)
		{
			// Throws IndexOutOfRangeException for a slot outside the array. Assigning the value
			// already in the slot raises no event.
			AICoreType aicoreType = this._aiCoreSlots[slot];
			if (aiCoreType == aicoreType)
			{
				return;
			}
			this._aiCoreSlots[slot] = aiCoreType;
			AICoreFacilityComponent.AICoreSlotChanged onSlotChanged = this.OnSlotChanged;
			if (onSlotChanged == null)
			{
				return;
			}
			onSlotChanged(this, slot, aicoreType, aiCoreType);
		}

		private AICoreFacilityComponent()
		{
		}

		[SerializeMember]
		private AICoreType[] _aiCoreSlots;

		public delegate void AICoreSlotChanged(AICoreFacilityComponent component, int slotIndex, AICoreType oldValue, AICoreType newValue);
	}
}
