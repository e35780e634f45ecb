/*
 * Lets the player assign soldiers to the worker or user slots of one facility through the Geoscape
 * roster. The constructor takes the facility's soldier component, finds the facility and base from
 * it, and picks Worker or User mode from the slot type. EnterState fills the roster from the base
 * site and the vehicles parked there, showing human characters and marking those already in a slot
 * of the current type. Clicking a roster entry toggles that character's assignment. The
 * component's slot-change event refreshes the affected roster entries. ExitState removes every
 * handler that entry added and resets the mode to None.
 */
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
	public class UIStatePhoenixFacilityRosterAssignment : GeoscapeViewState
	{
		private UIModuleBaseLayout _baseLayoutModule
		{
			get
			{
				return this._geoscapeModules.BaseLayoutModule;
			}
		}

		private UIModuleInfoBar _resourcesModule
		{
			get
			{
				return this._geoscapeModules.ResourcesModule;
			}
		}

		private UIModuleGeoSectionBar _sectionBarModule
		{
			get
			{
				return this._geoscapeModules.GeoSectionBarModule;
			}
		}

		private UIModuleGeoRoster _rosterModule
		{
			get
			{
				return this._geoscapeModules.GeoRosterModule;
			}
		}

		private UIModuleConfirmation _confirmationModule
		{
			get
			{
				return this._geoscapeModules.ConfirmationModule;
			}
		}

		/// <summary>
		/// Any slot type other than Worker maps to User mode. slotIndex defaults to -1.
		/// </summary>
		public UIStatePhoenixFacilityRosterAssignment(UseSoldiersFacilityComponent component, UseSoldiersFacilityComponent.SlotType slotType, int slotIndex = -1)
		{
			this._soldierComponent = component;
			this._selectedFacility = component.Context.Facility;
			this._base = this._selectedFacility.PxBase;
			// _mode starts at None, so this call always sets the mode.
			this.SetMode((slotType == UseSoldiersFacilityComponent.SlotType.Worker) ? UIStatePhoenixFacilityRosterAssignment.UIContextMode.Worker : UIStatePhoenixFacilityRosterAssignment.UIContextMode.User);
			this._slotIndex = slotIndex;
		}

		protected override void EnterState()
		{
			base.EnterState();
			this.Context.View.MainUILayer.SetActiveState("PXFacilityRoster");
			this.Context.View.SetInputState("PXBase");
			this._resourcesModule.ShowPhoenixBasesOnlyResources();
			this._resourcesModule.Init(this.Context);
			this._sectionBarModule.Init(this.Context, UIGeoSection.PhoenixBases);
			// Removed again in ExitState, so slot changes made elsewhere update this roster only
			// while the state is active.
			this._soldierComponent.OnSoldierSlotChanged += this.UpdateRoster;
			// Candidates come from the base site first, then from every vehicle at the base.
			List<IGeoCharacterContainer> containers = new List<IGeoCharacterContainer>
			{
				this._base.Site
			};
			// This local is captured by the selection lambda below. Later mode changes through
			// ChangeToWorkerMode or ChangeToUserMode do not change which entries that lambda
			// checks against.
			UseSoldiersFacilityComponent.SlotType slotType = (this._mode == UIStatePhoenixFacilityRosterAssignment.UIContextMode.Worker) ? UseSoldiersFacilityComponent.SlotType.Worker : UseSoldiersFacilityComponent.SlotType.User;
			containers.AddRange(this._base.VehiclesAtBase);
			// Two predicates are passed: one keeps characters whose class is human, and the other
			// is true for roster items whose character already sits in a slot of this type on this
			// component.
			this._rosterModule.Init(this.Context, containers, this._base.Site, UIModuleGeoRoster.ModuleMode.PhoenixBase, (GeoCharacter c) => c.ClassDef.IsHuman, (GeoRosterItem c) => this._soldierComponent.IsSoldierInAnySlot(c.Character, slotType));
			this._rosterModule.OnSlotSelected += this.OnRosterSlotSlected;
			// The roster's close button returns to the previous state.
			this._rosterModule.CloseButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.SwitchToPreviousState));
			if (this._confirmationModule != null)
			{
				this._confirmationModule.Close();
			}
			Debug.Log("Geoscape UI State: PhoenixFacilityRosterAssignment");
		}

		protected override void ExitState()
		{
			this._resourcesModule.Done();
			this._rosterModule.OnSlotSelected -= this.OnRosterSlotSlected;
			if (this._soldierComponent != null)
			{
				this._soldierComponent.OnSoldierSlotChanged -= this.UpdateRoster;
			}
			if (this._confirmationModule != null)
			{
				this._confirmationModule.Close();
			}
			// UnityEvent matches listeners by delegate equality, so a fresh UnityAction wrapping
			// the same method removes the one added in EnterState.
			this._rosterModule.CloseButton.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.SwitchToPreviousState));
			this._mode = UIStatePhoenixFacilityRosterAssignment.UIContextMode.None;
			this._sectionBarModule.Deinit();
			base.ExitState();
		}

		/// <summary>
		/// Only writes when the mode actually changes.
		/// </summary>
		private void SetMode(UIStatePhoenixFacilityRosterAssignment.UIContextMode mode)
		{
			if (this._mode == mode)
			{
				return;
			}
			this._mode = mode;
		}

		/// <summary>
		/// Refreshes the roster entries of both characters involved in a slot change, for example
		/// the soldier moved out (OldValue) and the one moved in (NewValue). Either side may be
		/// null, and characters not shown in the roster are skipped.
		/// </summary>
		public void UpdateRoster(UseSoldiersFacilityComponent component, UseSoldiersFacilityComponent.SoldierSlotChangedContext context)
		{
			if (context.OldValue != null)
			{
				GeoRosterItem changedItem = this._rosterModule.Slots.FirstOrDefault((GeoRosterItem c) => c.Character == context.OldValue);
				// Unity's bool conversion on the item is false for null and for destroyed objects.
				if (changedItem)
				{
					changedItem.UpdateCharacterData();
				}
			}
			if (context.NewValue != null)
			{
				GeoRosterItem changedItem = this._rosterModule.Slots.FirstOrDefault((GeoRosterItem c) => c.Character == context.NewValue);
				if (changedItem)
				{
					changedItem.UpdateCharacterData();
				}
			}
		}

		/// <summary>
		/// Does nothing while the facility is damaged, so the mode stays as it was.
		/// </summary>
		public void ChangeToWorkerMode()
		{
			if (this._selectedFacility.IsDamaged)
			{
				return;
			}
			this.SetMode(UIStatePhoenixFacilityRosterAssignment.UIContextMode.Worker);
		}

		public void ChangeToUserMode()
		{
			if (this._selectedFacility.IsDamaged)
			{
				return;
			}
			this.SetMode(UIStatePhoenixFacilityRosterAssignment.UIContextMode.User);
		}

		/// <summary>
		/// Toggles the clicked character. If they are not in any facility, they go into a free slot
		/// of the current type here. If they are already in a slot of this type on this component,
		/// they are unassigned and deselected. If they are anywhere else, including this
		/// component's other slot type, they are moved here. Selected ends up true only if a free
		/// slot was found.
		/// </summary>
		private void OnRosterSlotSlected(GeoRosterItem slot)
		{
			UseSoldiersFacilityComponent assignedComponent;
			// TryGetValue leaves assignedComponent null when the character has no assignment.
			this._base.AssignmentCache.TryGetValue(slot.Character, out assignedComponent);
			UseSoldiersFacilityComponent.SlotType slotType = (this._mode == UIStatePhoenixFacilityRosterAssignment.UIContextMode.Worker) ? UseSoldiersFacilityComponent.SlotType.Worker : UseSoldiersFacilityComponent.SlotType.User;
			if (assignedComponent != null)
			{
				bool alreadyHere = assignedComponent == this._soldierComponent && this._soldierComponent.IsSoldierInAnySlot(slot.Character, slotType);
				bool selected = false;
				// The character is unassigned before the new assignment is made, so the character
				// is not held by two slots at once.
				assignedComponent.UnassignSoldier(slot.Character, UseSoldiersFacilityComponent.SlotChangeSource.User);
				if (!alreadyHere)
				{
					selected = this._soldierComponent.AssignSoldierToFreeSlot(slot.Character, slotType, UseSoldiersFacilityComponent.SlotChangeSource.User);
				}
				slot.Selected = selected;
				return;
			}
			slot.Selected = this._soldierComponent.AssignSoldierToFreeSlot(slot.Character, slotType, UseSoldiersFacilityComponent.SlotChangeSource.User);
		}

		/// <summary>
		/// Pushes the equipment screen on top of this state, so leaving it comes back here.
		/// </summary>
		public void GoToEquipmentScreen(GeoCharacter character)
		{
			this.Context.View.ToEquipSoldierState(character, null, Base.UI.StateStackAction.PushOnTop);
		}

		private UseSoldiersFacilityComponent _soldierComponent;

		private GeoPhoenixBase _base;

		private GeoPhoenixFacility _selectedFacility;

		private UIStatePhoenixFacilityRosterAssignment.UIContextMode _mode;

		private int _slotIndex = -1;

		private enum UIContextMode
		{
			None,
			Worker,
			User
		}
	}
}
