/*
 * Drives a Unity roster panel that lists the soldiers in one base so the player can assign them
 * to, or remove them from, a single soldier-using facility, as users or as workers depending on
 * the context passed to Init. Awake collects the header's filter controls. Init subscribes to the
 * facility component's slot-change event and builds a slot view per soldier, and Uninit drops
 * those subscriptions; selection and the ordering methods read the component Init stores, so Init
 * has to come first. Clicking a slot toggles assignment, hover events move a shared roll-over, and
 * slot-change events refresh the affected row. Each OrderBy method sorts Slots and copies that
 * order into the sibling indices of the slot transforms, which reorders the visible list.
 */
using Base.UI;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModulePXBaseFacilityRoster : UIModuleBehavior
	{
		/// <summary>
		/// Set by Init; decides whether assignment, the initial selection marks and availability
		/// sorting use the User or the Worker slot type.
		/// </summary>
		private UIModulePXBaseFacilityRoster.FacilityRosterContext _facilityRosterContext;

		/// <summary>
		/// Facility being edited; set by Init and cleared by Uninit.
		/// </summary>
		private UseSoldiersFacilityComponent _soldierComponent;

		/// <summary>
		/// Slot views in display order; the ordering methods replace this list and then push its
		/// order to the hierarchy.
		/// </summary>
		public List<FacilityRosterSlot> Slots { get; private set; } = new List<FacilityRosterSlot>();

		public List<FacilityRosterFilter> Filters { get; private set; } = new List<FacilityRosterFilter>();

		[Header("Linkable objects")]
		[LinkableUIAsset]
		public Transform RosterList;

		[LinkableUIAsset]
		public FacilityRosterSlot RosterItemPrefab;

		[LinkableUIAsset]
		public RectTransform ItemRollOver;

		[LinkableUIAsset]
		public RectTransform Header;

		[LinkableUIAsset]
		public Canvas ItemRollOverCanvas;

		/// <summary>
		/// Slot under the pointer, kept so OnScrollChanged can move the roll-over back onto it;
		/// null when nothing is hovered.
		/// </summary>
		private FacilityRosterSlot _hoverSlot;

		/// <summary>
		/// Last filter clicked; while set, Reorder repeats it instead of DefaultOrder.
		/// </summary>
		private FacilityRosterFilter _currentFilter;

        public Action<PhoenixPoint.Geoscape.Entities.GeoCharacter> ToEquipment;

        /// <summary>
        /// Ordering Reorder falls back to, invoked with true, while no filter has been clicked.
        /// </summary>
        public FacilityRosterFilter.FacilityRosterFilterEvent DefaultOrder;

        public event Action BackToSelectFacilityModule;

        private void Awake()
		{
			// The module starts inactive until something else turns it on.
			base.gameObject.SetActive(false);
			// With no linked canvas, the one on ItemRollOver is used and disabled so the roll-over
			// stays hidden until a slot is hovered; a linked canvas keeps whatever state it had.
			if (ItemRollOverCanvas == null)
			{
				ItemRollOverCanvas = ItemRollOver.GetComponent<Canvas>();
				ItemRollOverCanvas.enabled = false;
			}
			// Every FacilityRosterFilter under Header becomes a filter; the non-generic lookup
			// returns Component, hence the cast back.
			Filters = Header.GetComponentsInChildren(typeof(FacilityRosterFilter)).Select(delegate(Component f)
			{
				FacilityRosterFilter facilityRosterFilter = f as FacilityRosterFilter;
				return facilityRosterFilter;
			}).ToList<FacilityRosterFilter>();
			foreach (FacilityRosterFilter facilityRosterFilter in Filters)
			{
				facilityRosterFilter.OnFilterClick += OnFilterClick;
			}
		}

		/// <summary>
		/// Unhooks the filters Awake subscribed to and forgets the chosen filter.
		/// </summary>
		private void OnDestroy()
		{
			foreach (FacilityRosterFilter facilityRosterFilter in Filters)
			{
				facilityRosterFilter.OnFilterClick -= OnFilterClick;
			}
			this._currentFilter = null;
		}

		/// <summary>
		/// Each call adds another OnSoldierSlotChanged handler and per-slot handlers, so Uninit
		/// should run before a later Init.
		/// </summary>
		public void Init(UseSoldiersFacilityComponent soldierComponent, UIModulePXBaseFacilityRoster.FacilityRosterContext rosterContext)
		{
			_facilityRosterContext = rosterContext;
			_soldierComponent = soldierComponent;
			_soldierComponent.OnSoldierSlotChanged += OnSoldierSlotChanged;
			SetupRoster();
		}

		public void Uninit()
		{
			if (_soldierComponent != null)
			{
				_soldierComponent.OnSoldierSlotChanged -= OnSoldierSlotChanged;
			}
			_soldierComponent = null;
			// Removes the handlers SetupRoster attached to every slot currently in Slots.
			foreach (FacilityRosterSlot facilityRosterSlot in this.Slots)
			{
				facilityRosterSlot.OnSelected -= OnSlotSelected;
				facilityRosterSlot.OnPointerEntered -= OnSlotEntered;
				facilityRosterSlot.OnPointerExited -= OnSlotExited;
			}
		}

		/// <summary>
		/// Raises BackToSelectFacilityModule when it has subscribers and does nothing otherwise.
		/// </summary>
		public void ToPreviousState()
		{
			Action backToSelectFacilityModule = BackToSelectFacilityModule;
			if (backToSelectFacilityModule == null)
			{
				return;
			}
			backToSelectFacilityModule();
		}

		private void SetupRoster()
		{
            GeoPhoenixBase pxBase = _soldierComponent.Context.Facility.PxBase;
			List<GeoCharacter> characters = pxBase.SoldiersInBase.ToList<GeoCharacter>();
			// AssigningUsers maps to SlotType.User; any other context maps to SlotType.Worker.
			UseSoldiersFacilityComponent.SlotType slotType = ((_facilityRosterContext == UIModulePXBaseFacilityRoster.FacilityRosterContext.AssigningUsers) ? UseSoldiersFacilityComponent.SlotType.User : UseSoldiersFacilityComponent.SlotType.Worker);
			int characterCount = characters.Count<GeoCharacter>();
			int position = 0;
			// Each callback run takes the next soldier through the captured position counter, so
			// the first run gets the first soldier in base order, the second the second; it wires
			// the slot's events and marks it selected if that soldier already holds a slot of the
			// context's type here.
			UIUtil.EnsureActiveComponentsInContainer<FacilityRosterSlot>(RosterList, RosterItemPrefab, characterCount, delegate(FacilityRosterSlot e)
			{
				GeoCharacter character = characters.ElementAt(position);
				e.Init(character, _soldierComponent, ToEquipmentScreen);
                int num = position;
                position = num + 1;
                e.OnSelected += OnSlotSelected;
				e.OnPointerEntered += OnSlotEntered;
				e.OnPointerExited += OnSlotExited;
				e.Selected = _soldierComponent.IsSoldierInAnySlot(character, slotType);
			});
			// Slots is rebuilt from every FacilityRosterSlot child of this module, then Reorder
			// applies the current sort.
			Slots = base.GetComponentsInChildren<FacilityRosterSlot>().ToList<FacilityRosterSlot>();
			Reorder();
		}

		/// <summary>
		/// Toggles the clicked soldier: one sitting in this facility is unassigned; one in no
		/// facility is put in a free slot of the context's type; one held by another facility is
		/// left alone.
		/// </summary>
		private void OnSlotSelected(FacilityRosterSlot slot)
		{
			if (_soldierComponent != null)
			{
                GeoPhoenixBase pxBase = _soldierComponent.Context.Facility.PxBase;
                UseSoldiersFacilityComponent.SlotType slotType = ((_facilityRosterContext == UIModulePXBaseFacilityRoster.FacilityRosterContext.AssigningUsers) ? UseSoldiersFacilityComponent.SlotType.User : UseSoldiersFacilityComponent.SlotType.Worker);
                // Finds the first facility in the base whose component holds the soldier in either
                // slot type; null means the soldier is unassigned everywhere.
                UseSoldiersFacilityComponent occupyingComponent = pxBase.Layout.QueryFacilitiesWithComponent<UseSoldiersFacilityComponent>(true).FirstOrDefault((UseSoldiersFacilityComponent p) => p.IsSoldierInAnySlot(slot.Character, UseSoldiersFacilityComponent.SlotType.User) || p.IsSoldierInAnySlot(slot.Character, UseSoldiersFacilityComponent.SlotType.Worker));
                bool isAssigned = occupyingComponent != null;
				if (occupyingComponent == _soldierComponent)
				{
					occupyingComponent.UnassignSoldier(slot.Character, UseSoldiersFacilityComponent.SlotChangeSource.User);
					return;
				}
				if (!isAssigned)
				{
					_soldierComponent.AssignSoldierToFreeSlot(slot.Character, slotType, UseSoldiersFacilityComponent.SlotChangeSource.User);
				}
			}
		}

		private void OnSlotEntered(FacilityRosterSlot slot)
		{
			// Shows the roll-over and places it on the hovered slot's transform.
			this.ItemRollOverCanvas.enabled = true;
			this._hoverSlot = slot;
			this.ItemRollOver.position = this._hoverSlot.slotTransform.position;
		}

		/// <summary>
		/// Scrolling moves the hovered slot, so the roll-over is placed on it again; nothing
		/// happens when no slot is hovered.
		/// </summary>
		public void OnScrollChanged(Vector2 scroll)
		{
			if (this._hoverSlot)
			{
				this.ItemRollOver.position = this._hoverSlot.slotTransform.position;
			}
		}

		private void OnSlotExited(FacilityRosterSlot slot)
		{
			this.ItemRollOverCanvas.enabled = false;
			this._hoverSlot = null;
		}

		/// <summary>
		/// A null NewValue means a soldier (OldValue) left a slot, a null OldValue means one
		/// (NewValue) joined; the matching row then refreshes its location, state and status. A
		/// change with both values set updates no row.
		/// </summary>
		private void OnSoldierSlotChanged(UseSoldiersFacilityComponent component, UseSoldiersFacilityComponent.SoldierSlotChangedContext context)
		{
			if (context.NewValue == null)
			{
				FacilityRosterSlot changedSlot = this.Slots.FirstOrDefault((FacilityRosterSlot s) => s.Character == context.OldValue);
				changedSlot.UpdateLocation();
				changedSlot.UpdateState();
				changedSlot.UpdateStatus();
				return;
			}
			if (context.OldValue == null)
			{
				FacilityRosterSlot changedSlot = this.Slots.FirstOrDefault((FacilityRosterSlot s) => s.Character == context.NewValue);
				changedSlot.UpdateLocation();
				changedSlot.UpdateState();
				changedSlot.UpdateStatus();
			}
		}

        /// <summary>
        /// Handed to every slot in SetupRoster; calls ToEquipment only when it is set.
        /// </summary>
        private void ToEquipmentScreen(GeoCharacter character)
        {
            Action<GeoCharacter> toEquipment = this.ToEquipment;
            if (toEquipment == null)
            {
                return;
            }
            toEquipment(character);
        }

		/// <summary>
		/// Repeats the last clicked filter, or else the default order descending.
		/// </summary>
		private void Reorder()
		{
			if (this._currentFilter != null)
			{
				this._currentFilter.DoFilter();
				return;
			}
			this.DefaultOrder.Invoke(true);
		}

		/// <summary>
		/// Only records the filter so the next Reorder repeats it; descending is not kept here.
		/// </summary>
		public void OnFilterClick(FacilityRosterFilter filter, bool descending)
		{
			this._currentFilter = filter;
		}


		public void OrderByMissingHealth(bool descending)
		{
			// Sorts by current integer health; values 30, 80, 50 give 30, 50, 80 ascending and 80,
			// 50, 30 descending.
			Func<FacilityRosterSlot, int> byHealth = (FacilityRosterSlot s) => s.Character.Health.IntValue;
			if (descending)
			{
				this.Slots = this.Slots.OrderByDescending(byHealth).ToList<FacilityRosterSlot>();
			}
			else
			{
				this.Slots = this.Slots.OrderBy(byHealth).ToList<FacilityRosterSlot>();
			}
			// Giving slot i sibling index i makes the transform hierarchy, and so the layout,
			// follow the sorted list.
			for (int i = 0; i < this.Slots.Count; i++)
			{
				this.Slots[i].RTransform.SetSiblingIndex(i);
			}
		}

		public void OrderByCharacterName(bool descending)
		{
			// Names compare with the default string comparer.
			Func<FacilityRosterSlot, string> byName = (FacilityRosterSlot s) => s.Character.GetName();
			if (descending)
			{
				this.Slots = this.Slots.OrderByDescending(byName).ToList<FacilityRosterSlot>();
			}
			else
			{
				this.Slots = this.Slots.OrderBy(byName).ToList<FacilityRosterSlot>();
			}
			for (int i = 0; i < this.Slots.Count; i++)
			{
				this.Slots[i].RTransform.SetSiblingIndex(i);
			}
		}

		public void OrderByMissingStamina(bool descending)
		{
		}

		public void OrderByAvailability(bool descending)
		{
			IEnumerable<UseSoldiersFacilityComponent> soldierComponents = this._soldierComponent.Context.Facility.PxBase.Layout.QueryFacilitiesWithComponent<UseSoldiersFacilityComponent>(true);
			UseSoldiersFacilityComponent.SlotType slotType = ((this._facilityRosterContext == UIModulePXBaseFacilityRoster.FacilityRosterContext.AssigningUsers) ? UseSoldiersFacilityComponent.SlotType.User : UseSoldiersFacilityComponent.SlotType.Worker);
			Func<FacilityRosterSlot, bool> inThisFacility = (FacilityRosterSlot s) => this._soldierComponent.IsSoldierInAnySlot(s.Character, UseSoldiersFacilityComponent.SlotType.Worker) || this._soldierComponent.IsSoldierInAnySlot(s.Character, UseSoldiersFacilityComponent.SlotType.User);
			Func<FacilityRosterSlot, bool> holdsSlotOfType = (FacilityRosterSlot s) => soldierComponents.Any((UseSoldiersFacilityComponent p) => p.IsSoldierInAnySlot(s.Character, slotType));
			// A soldier with no Fatigue counts as not tired.
			Func<FacilityRosterSlot, bool> isAvailable = (FacilityRosterSlot s) => !s.Character.IsInjured && !(s.Character.Fatigue?.IsTired ?? false);
			// Three keys in turn: in this facility, holding a slot of the context's type in any
			// facility, available. False sorts before true, so descending lists this facility's
			// soldiers first, then others holding such a slot, with available soldiers ahead
			// within each group.
			if (descending)
			{
				this.Slots = this.Slots.OrderByDescending(inThisFacility).ThenByDescending(holdsSlotOfType).ThenByDescending(isAvailable)
					.ToList<FacilityRosterSlot>();
			}
			else
			{
				this.Slots = this.Slots.OrderBy(inThisFacility).ThenBy(holdsSlotOfType).ThenBy(isAvailable)
					.ToList<FacilityRosterSlot>();
			}
			for (int i = 0; i < this.Slots.Count; i++)
			{
				this.Slots[i].RTransform.SetSiblingIndex(i);
			}
		}

		public void OrderByLocation(bool descending)
		{
			IEnumerable<GeoVehicle> vehicles = this._soldierComponent.Context.Facility.PxBase.VehiclesAtBase;
			IEnumerable<UseSoldiersFacilityComponent> soldierComponents = this._soldierComponent.Context.Facility.PxBase.Layout.QueryFacilitiesWithComponent<UseSoldiersFacilityComponent>(true);
			// Name of the first facility holding the soldier in either slot type; empty when none
			// does or it has no view element, so unassigned soldiers come first ascending.
			Func<FacilityRosterSlot, string> facilitySelector = (FacilityRosterSlot s) => soldierComponents.FirstOrDefault((UseSoldiersFacilityComponent p) => p.IsSoldierInAnySlot(s.Character, UseSoldiersFacilityComponent.SlotType.User) || p.IsSoldierInAnySlot(s.Character, UseSoldiersFacilityComponent.SlotType.Worker))?.Context.Facility.Def.ViewElementDef?.Name ?? "";
			// Name of the first vehicle at the base carrying the soldier, or empty; it only breaks
			// ties between equal facility names.
			Func<FacilityRosterSlot, string> vehicleSelector = (FacilityRosterSlot s) => vehicles.FirstOrDefault((GeoVehicle v) => v.Characters.Contains(s.Character))?.Name ?? "";
			if (descending)
			{
				this.Slots = this.Slots.OrderByDescending(facilitySelector).ThenByDescending(vehicleSelector).ToList<FacilityRosterSlot>();
			}
			else
			{
				this.Slots = this.Slots.OrderBy(facilitySelector).ThenBy(vehicleSelector).ToList<FacilityRosterSlot>();
			}
			for (int i = 0; i < this.Slots.Count; i++)
			{
				this.Slots[i].RTransform.SetSiblingIndex(i);
			}
		}

		/// <summary>
		/// Sorts by main then secondary spec; a soldier without Progression gets null keys, which
		/// the default comparer puts first ascending.
		/// </summary>
		public void OrderByClass(bool descending)
		{
			if (descending)
			{
				this.Slots = (from s in this.Slots
					orderby s.Character.Progression?.MainSpecDef descending, s.Character.Progression?.SecondarySpecDef descending
					select s).ToList<FacilityRosterSlot>();
			}
			else
			{
				this.Slots = (from s in this.Slots
					orderby s.Character.Progression?.MainSpecDef, s.Character.Progression?.SecondarySpecDef
					select s).ToList<FacilityRosterSlot>();
			}
			for (int i = 0; i < this.Slots.Count; i++)
			{
				this.Slots[i].RTransform.SetSiblingIndex(i);
			}
		}

		/// <summary>
		/// A missing LevelProgression yields a null key, placed before every level ascending and
		/// after them descending.
		/// </summary>
		public void OrderByLevel(bool descending)
		{
			if (descending)
			{
				this.Slots = (from s in this.Slots
					orderby s.Character.LevelProgression?.Level descending
					select s).ToList<FacilityRosterSlot>();
			}
			else
			{
				this.Slots = (from s in this.Slots
					orderby s.Character.LevelProgression?.Level
					select s).ToList<FacilityRosterSlot>();
			}
			for (int i = 0; i < this.Slots.Count; i++)
			{
				this.Slots[i].RTransform.SetSiblingIndex(i);
			}
		}

		private bool IsAssigned(GeoCharacter character)
		{
			return this._soldierComponent.IsSoldierInAnySlot(character, UseSoldiersFacilityComponent.SlotType.User) || this._soldierComponent.IsSoldierInAnySlot(character, UseSoldiersFacilityComponent.SlotType.Worker);
		}

        /// <summary>
        /// Passed to Init; picks the slot type the roster assigns.
        /// </summary>
        public enum FacilityRosterContext
        {
            AssigningUsers,
            AssigningWorkers
        }
    }
}
