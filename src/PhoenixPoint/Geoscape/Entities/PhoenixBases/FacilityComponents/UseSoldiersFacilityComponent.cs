/*
 * Manages a facility's soldier assignments in two fixed-size arrays, worker slots and user slots,
 * sized from the def at construction. Every slot write in this class goes through
 * AssignSoldierSlot. That method moves the OnCharacterRemoved subscription from the old occupant
 * to the new one and raises OnSoldierSlotChanged, so listeners see each change with its slot, type
 * and source. When an assigned character is removed, OnSoldierRemoved clears its slot with source
 * Facility. OnInitialized must run after the arrays are filled to restore those subscriptions, and
 * Uninitialize drops them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Characters;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
	[SerializeType]
	public class UseSoldiersFacilityComponent : GeoFacilityComponent
	{
		/// <summary>
		/// Tags each slot change with its cause, which is passed unchanged to OnSoldierSlotChanged
		/// listeners.
		/// </summary>
		public enum SlotChangeSource
		{
			User,
			Facility,
			AutomaticAssign,
			External
		}

		/// <summary>
		/// None is not backed by an array, so GetSoldierSlots, GetSoldierAtSlot and
		/// IsSoldierInAnySlot throw InvalidOperationException for it.
		/// </summary>
		public enum SlotType
		{
			None,
			Worker,
			User
		}

		public struct SoldierSlotChangedContext
		{
			public int SlotIndex;

			public SlotType Type;

			public GeoCharacter OldValue;

			public GeoCharacter NewValue;

			public SlotChangeSource Source;
		}

		public delegate void SoldierSlotChanged(UseSoldiersFacilityComponent component, SoldierSlotChangedContext context);

		public UseSoldiersFacilityComponentDef Def => GetDef<UseSoldiersFacilityComponentDef>();

		[SerializeMember(PreviousNames = new[] { "_workerSlots" })]
		private GeoCharacter[] _workerSlotsArray;

		[SerializeMember(PreviousNames = new[] { "_userSlots" })]
		private GeoCharacter[] _userSlotsArray;

		public event SoldierSlotChanged OnSoldierSlotChanged;

		public UseSoldiersFacilityComponent(UseSoldiersFacilityComponentDef def) : base(def)
		{
			_workerSlotsArray = new GeoCharacter[def.WorkerSlots];
			_userSlotsArray = new GeoCharacter[def.UserSlots];
		}

		/// <summary>
		/// Leaves both arrays unset, so they must be filled before OnInitialized or Uninitialize
		/// run, because both read their Length.
		/// </summary>
		private UseSoldiersFacilityComponent()
		{
		}

		protected override void OnInitialized()
		{
			for (int i = 0; i < _workerSlotsArray.Length; i++)
			{
				if (_workerSlotsArray[i] != null)
				{
					_workerSlotsArray[i].OnCharacterRemoved += OnSoldierRemoved;
				}
			}
			for (int i = 0; i < _userSlotsArray.Length; i++)
			{
				if (_userSlotsArray[i] != null)
				{
					_userSlotsArray[i].OnCharacterRemoved += OnSoldierRemoved;
				}
			}
		}

		public override void Uninitialize()
		{
			for (int i = 0; i < _workerSlotsArray.Length; i++)
			{
				if (_workerSlotsArray[i] != null)
				{
					_workerSlotsArray[i].OnCharacterRemoved -= OnSoldierRemoved;
				}
			}
			for (int i = 0; i < _userSlotsArray.Length; i++)
			{
				if (_userSlotsArray[i] != null)
				{
					_userSlotsArray[i].OnCharacterRemoved -= OnSoldierRemoved;
				}
			}
		}

		/// <summary>
		/// Appends to outResult at most as many candidates as there are user slots. Candidates are
		/// taken in ascending order of the def's auto-assign stat, so the lowest experience, health
		/// or stamina comes first, and only those IsCharacterAvailableForAssignment accepts are
		/// kept. With None the input order is kept. Occupied slots are not subtracted, and
		/// outResult is not cleared first.
		/// </summary>
		public void PickAutoAssignUsers(IEnumerable<GeoCharacter> soldiers, List<GeoCharacter> outResult)
		{
			int slotsLeft = _userSlotsArray.Length;
			IEnumerable<GeoCharacter> orderedSoldiers = soldiers;
			switch (Def.AutoAssignType)
			{
				case UseSoldiersFacilityComponentDef.AutoAssingPriority.Experience:
					orderedSoldiers = orderedSoldiers.OrderBy((GeoCharacter s) => s.LevelProgression.Experience);
					break;
				case UseSoldiersFacilityComponentDef.AutoAssingPriority.Health:
					orderedSoldiers = orderedSoldiers.OrderBy((GeoCharacter s) => s.Health.IntValue);
					break;
				case UseSoldiersFacilityComponentDef.AutoAssingPriority.Stamina:
					orderedSoldiers = orderedSoldiers.OrderBy((GeoCharacter s) => s.Fatigue.Stamina.IntValue);
					break;
			}
			foreach (GeoCharacter candidate in orderedSoldiers)
			{
				if (slotsLeft == 0)
				{
					break;
				}
				if (IsCharacterAvailableForAssignment(candidate, SlotType.User))
				{
					outResult.Add(candidate);
					slotsLeft--;
				}
			}
		}

		public SlotType GetSoldierAssignment(GeoCharacter character)
		{
			for (int i = 0; i < _workerSlotsArray.Length; i++)
			{
				if (_workerSlotsArray[i] == character)
				{
					return SlotType.Worker;
				}
			}
			for (int j = 0; j < _userSlotsArray.Length; j++)
			{
				if (_userSlotsArray[j] == character)
				{
					return SlotType.User;
				}
			}
			return SlotType.None;
		}

		/// <summary>
		/// For None this returns true when the character sits in no slot at all, the opposite sense
		/// to the other two cases.
		/// </summary>
		public bool IsSoldierAssignedToSlot(GeoCharacter character, SlotType type)
		{
			switch (type)
			{
				case SlotType.User:
					for (int j = 0; j < _userSlotsArray.Length; j++)
					{
						if (_userSlotsArray[j] == character)
						{
							return true;
						}
					}
					break;
				case SlotType.Worker:
					for (int i = 0; i < _workerSlotsArray.Length; i++)
					{
						if (_workerSlotsArray[i] == character)
						{
							return true;
						}
					}
					break;
				case SlotType.None:
					return GetSoldierAssignment(character) == SlotType.None;
			}
			return false;
		}

		/// <summary>
		/// Fills the lowest-index empty slot; when every slot is taken it returns false and raises
		/// no event.
		/// </summary>
		public bool AssignSoldierToFreeSlot(GeoCharacter character, SlotType type, SlotChangeSource source)
		{
			GeoCharacter[] soldierSlots = GetSoldierSlots(type);
			for (int i = 0; i < soldierSlots.Length; i++)
			{
				if (soldierSlots[i] == null)
				{
					AssignSoldierSlot(i, character, type, source);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Empties the highest-index occupied slot and returns its occupant, or null if all slots
		/// are empty; with [A, null, B] it returns B and leaves [A, null, null].
		/// </summary>
		public GeoCharacter UnassignSoldierFromUsedSlot(SlotType type, SlotChangeSource source)
		{
			GeoCharacter[] soldierSlots = GetSoldierSlots(type);
			for (int slotIndex = soldierSlots.Length - 1; slotIndex >= 0; slotIndex--)
			{
				if (soldierSlots[slotIndex] != null)
				{
					GeoCharacter result = soldierSlots[slotIndex];
					AssignSoldierSlot(slotIndex, null, type, source);
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// A slot index out of range throws from the array access. Reassigning the same character
		/// returns before any change, so no event fires and the removal subscription is not added
		/// twice.
		/// </summary>
		public void AssignSoldierSlot(int slot, GeoCharacter character, SlotType type, SlotChangeSource source)
		{
			GeoCharacter[] soldierSlots = GetSoldierSlots(type);
			GeoCharacter geoCharacter = soldierSlots[slot];
			if (character == geoCharacter)
			{
				return;
			}
			// The array is updated before the event fires, so handlers that read the slots already
			// see the new occupant.
			soldierSlots[slot] = character;
			if (geoCharacter != null)
			{
				geoCharacter.OnCharacterRemoved -= OnSoldierRemoved;
			}
			if (character != null)
			{
				character.OnCharacterRemoved += OnSoldierRemoved;
			}
			this.OnSoldierSlotChanged?.Invoke(this, new SoldierSlotChangedContext
			{
				OldValue = geoCharacter,
				NewValue = character,
				SlotIndex = slot,
				Type = type,
				Source = source
			});
		}

		private void OnSoldierRemoved(GeoCharacter soldier)
		{
			UnassignSoldier(soldier, SlotChangeSource.Facility);
		}

		/// <summary>
		/// Does nothing, and raises no event, when the slot is already empty.
		/// </summary>
		public void UnassignSoldierSlot(int slot, SlotType type, SlotChangeSource source)
		{
			GetSoldierSlots(type);
			if (GetSoldierAtSlot(type, slot) != null)
			{
				AssignSoldierSlot(slot, null, type, source);
			}
		}

		public GeoCharacter GetSoldierAtSlot(SlotType type, int slot)
		{
			switch (type)
			{
				case SlotType.Worker:
					return _workerSlotsArray[slot];
				case SlotType.User:
					return _userSlotsArray[slot];
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Returns the live backing array, not a copy, so writing into it skips the subscription
		/// bookkeeping and the change event in AssignSoldierSlot.
		/// </summary>
		public GeoCharacter[] GetSoldierSlots(SlotType type)
		{
			switch (type)
			{
				case SlotType.Worker:
					return _workerSlotsArray;
				case SlotType.User:
					return _userSlotsArray;
				default:
					throw new InvalidOperationException();
			}
		}

		public bool IsSoldierInAnySlot(GeoCharacter soldier, SlotType type)
		{
			switch (type)
			{
				case SlotType.Worker:
					return UnityUtil.ArrayContains(_workerSlotsArray, soldier);
				case SlotType.User:
					return UnityUtil.ArrayContains(_userSlotsArray, soldier);
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Builds a new list of occupants in slot order, so callers may change assignments while
		/// iterating it.
		/// </summary>
		public IEnumerable<GeoCharacter> GetActiveSoldiers(SlotType type)
		{
			List<GeoCharacter> activeSoldiers = new List<GeoCharacter>();
			GeoCharacter[] soldierSlots = GetSoldierSlots(type);
			foreach (GeoCharacter geoCharacter in soldierSlots)
			{
				if (geoCharacter != null)
				{
					activeSoldiers.Add(geoCharacter);
				}
			}
			return activeSoldiers;
		}

		public int GetSoldierSlotsCount(SlotType type)
		{
			return GetSoldierSlots(type).Length;
		}

		/// <summary>
		/// Counts empty slots: with 3 slots and 1 soldier this returns 2.
		/// </summary>
		public int GetFreeSlots(SlotType type)
		{
			GeoCharacter[] soldierSlots = GetSoldierSlots(type);
			int freeSlots = 0;
			foreach (GeoCharacter slotSoldier in soldierSlots)
			{
				freeSlots += ((slotSoldier == null) ? 1 : 0);
			}
			return freeSlots;
		}

		public bool IsCharacterAvailableForAssignment(GeoCharacter geoCharacter, SlotType slotType)
		{
			// True when the character has an issue, meaning heavy injury or exhaustion; a null
			// Fatigue counts as not exhausted.
			bool result = geoCharacter.IsHeavyInjured || (geoCharacter.Fatigue?.IsExhausted ?? false);
			switch (slotType)
			{
				// Workers are screened only for issues, and only when the def forbids assigning
				// workers with issues.
				case SlotType.Worker:
					if (!Def.CanAssignWorkersWithIssues)
					{
						return !result;
					}
					return true;
				case SlotType.User:
					if (!Def.CanAssignUsersWithIssues && result)
					{
						return false;
					}
					// User availability also follows the auto-assign stat: Experience requires below
					// max level, Health requires injury, Stamina requires not fully rested. A null
					// Fatigue fails the Stamina test. None accepts anyone who passed the issue
					// check.
					switch (Def.AutoAssignType)
					{
						case UseSoldiersFacilityComponentDef.AutoAssingPriority.Experience:
							return geoCharacter.LevelProgression?.IsMaxLevel == false;
						case UseSoldiersFacilityComponentDef.AutoAssingPriority.Health:
							return geoCharacter.IsInjured;
						case UseSoldiersFacilityComponentDef.AutoAssingPriority.Stamina:
							return geoCharacter.Fatigue?.IsFullyRested == false;
						default:
							return true;
					}
			}
			// Reached only for SlotType.None.
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Clears user slots before worker slots and raises one event per occupied slot.
		/// </summary>
		public void UnassignAllSoldiers(SlotChangeSource source)
		{
			for (int i = 0; i < _userSlotsArray.Length; i++)
			{
				if (_userSlotsArray[i] != null)
				{
					AssignSoldierSlot(i, null, SlotType.User, source);
				}
			}
			for (int j = 0; j < _workerSlotsArray.Length; j++)
			{
				if (_workerSlotsArray[j] != null)
				{
					AssignSoldierSlot(j, null, SlotType.Worker, source);
				}
			}
		}

		/// <summary>
		/// Clears only the first slot holding the character, checking user slots before worker
		/// slots; nothing happens if the character is not assigned.
		/// </summary>
		public void UnassignSoldier(GeoCharacter character, SlotChangeSource source)
		{
			for (int i = 0; i < _userSlotsArray.Length; i++)
			{
				if (_userSlotsArray[i] == character)
				{
					AssignSoldierSlot(i, null, SlotType.User, source);
					return;
				}
			}
			for (int j = 0; j < _workerSlotsArray.Length; j++)
			{
				if (_workerSlotsArray[j] == character)
				{
					AssignSoldierSlot(j, null, SlotType.Worker, source);
					break;
				}
			}
		}

		/// <summary>
		/// Returns a new list with worker occupants first, then user occupants, each in slot order.
		/// </summary>
		public IEnumerable<GeoCharacter> GetAssigned()
		{
			List<GeoCharacter> assignedSoldiers = new List<GeoCharacter>();
			for (int i = 0; i < _workerSlotsArray.Length; i++)
			{
				if (_workerSlotsArray[i] != null)
				{
					assignedSoldiers.Add(_workerSlotsArray[i]);
				}
			}
			for (int i = 0; i < _userSlotsArray.Length; i++)
			{
				if (_userSlotsArray[i] != null)
				{
					assignedSoldiers.Add(_userSlotsArray[i]);
				}
			}
			return assignedSoldiers;
		}
	}
}
