/*
 * Drives the Geoscape base-layout screen: a grid of facility slot controllers that mirrors one
 * Phoenix base's layout, a side panel of base statistics, one button per base for switching bases,
 * and popups for building, inspecting, demolishing, repairing and powering facilities. Init binds
 * a base and view context, fills the side panel, builds the grid and subscribes to base events,
 * and Uninit must undo this before another Init, which ChangeBase and DemolishFacility do. Slot
 * events and popup handlers route into one selection state (_selectedSlot plus Mode), and slots
 * map to tiles by sibling index in row-major order.
 */
using AK.Wwise;
using Base.Input;
using Base.UI;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
	public class UIModuleBaseLayout : UIModuleBehavior
	{
		/// <summary>
		/// True only when building is switched on for this screen and the viewer faction has at
		/// least one facility it can build; an empty list makes every empty buildable slot
		/// non-clickable for building.
		/// </summary>
		private bool BuildFacilityAvailable
		{
			get
			{
				return this.CanBuildFacilities && this._availableFacilitiesToBuild.Count > 0;
			}
		}

		public bool CanTogglePower
		{
			get
			{
				return this._canTogglePower;
			}
			// Setting the value pushes it straight to every slot controller, so _slots must
			// already be filled (Awake fills it) before this is assigned.
			set
			{
				this._canTogglePower = value;
				this.OnCanTogglePowerChanged();
			}
		}

		/// <summary>
		/// Subscribes this module to every slot's events once for its lifetime. The popup handlers
		/// read _selectedSlot when they fire, not when they are added, so they act on whichever
		/// slot is selected at that moment.
		/// </summary>
		private void Awake()
		{
			// Slots can be assigned in advance; otherwise the grid's child controllers are
			// collected in hierarchy order, which is the row-major tile order used by
			// GetTileIndexByCoord.
			if (this._slots == null)
			{
				this._slots = base.GetComponentsInChildren<PhoenixFacilityController>();
			}
			foreach (PhoenixFacilityController slot in this._slots)
			{
				this.WireFacilitySlotEvents(slot);
			}
			this.InfoPopup.DemolishFacilityHandler += delegate ()
			{
				this.OnDemolishFacility(this._selectedSlot.ContainedFacility);
			};
			this.InfoPopup.RepairFacilityHandler += delegate ()
			{
				this.OnRepairFacility(this._selectedSlot.ContainedFacility);
				this.HideFacilityInfo();
			};
			this.InfoPopup.TogglePowerHandler += delegate ()
			{
				this.TogglePowerOnSlot(this._selectedSlot);
			};
			this.InfoPopup.CloseInfoHandler += delegate ()
			{
				this.HideFacilityInfo();
			};
		}

		/// <summary>
		/// Unsubscribes from the grid slots and from any facility prefab instances attached to
		/// them, since InstantiateFacility wires those instances to the same handlers.
		/// </summary>
		private void OnDestroy()
		{
			foreach (PhoenixFacilityController slot in this._slots)
			{
				// Unity's overloaded null check also skips slot objects that have already been
				// destroyed.
				if (!(slot == null))
				{
					this.ClearFacilitySlotEvents(slot);
					if (slot.AttachedFacilityPrefab != null)
					{
						this.ClearFacilitySlotEvents(slot.AttachedFacilityPrefab);
					}
				}
			}
		}

		/// <summary>
		/// Binds the module to a base; the caller pairs it with Uninit, because WireBaseEvents
		/// subscribes again on each call. With forceBaseLayoutRebuild false the base switch buttons
		/// are kept as they are, which ChangeBase and DemolishFacility rely on.
		/// </summary>
		public void Init(GeoPhoenixBase pxBase, GeoscapeViewContext context, bool forceBaseLayoutRebuild = true)
		{
			this._base = pxBase;
			this._context = context;
			GeoPhoenixFaction faction = this._context.ViewerFaction as GeoPhoenixFaction;
			// The list is shared with the faction; SetupBuildMenu and GetFacilityForButton index
			// into it in step with _facilityButtons.
			this._availableFacilitiesToBuild = faction.AvailableFacilities;
			this.HideFacilityInfo();
			this.HideBuildMenu();
			if (forceBaseLayoutRebuild)
			{
				this.SetupChangeBaseButtons();
			}
			this.SetLeftSideInfo();
			this.SetupBaseLayout();
			this.WireBaseEvents();
		}

		/// <summary>
		/// Matches the button container to the buildable facility list, one button per facility in
		/// the same order. Click and hover listeners are added only the first time a button is
		/// seen, and they resolve the facility by the button's current index, so a reused button
		/// always acts on the facility now at its position.
		/// </summary>
		private void SetupBuildMenu()
		{
			List<PhoenixGeneralButton> faciltyBtns = UIUtil.EnsureActiveComponentsInContainer<PhoenixGeneralButton>(this.BuildFacilityMenuContainer, this.BuildFacilityButton, this._availableFacilitiesToBuild.Count).ToList<PhoenixGeneralButton>();
			for (int i = 0; i < this._availableFacilitiesToBuild.Count; i++)
			{
				PhoenixFacilityDef def = this._availableFacilitiesToBuild[i];
				PhoenixGeneralButton btn = faciltyBtns[i];
				UIButtonIconController iconController = btn.GetComponent<UIButtonIconController>();
				if (iconController != null)
				{
					iconController.Icon.sprite = def.ViewElementDef.SmallIcon;
				}
				if (!this._facilityButtons.Contains(btn))
				{
					btn.BaseButton.onClick.AddListener(delegate ()
					{
						this.ConstructFacility(this._selectedSlot, this.GetFacilityForButton(btn));
					});
					btn.PointerHoverUnfiltered += delegate (bool active)
					{
						this.ToggleFacilityTooltip(this.GetFacilityForButton(btn), active);
					};
					this._facilityButtons.Add(btn);
				}
			}
			// Forgets buttons the container no longer returns, so _facilityButtons keeps the same
			// length as the facility list.
			this._facilityButtons.RemoveAll((PhoenixGeneralButton btn) => !faciltyBtns.Contains(btn));
			this.FacilityListNavigationHolder.RefreshInteractableList();
			// With a gamepad the cursor is moved onto the new list so it can be used straight
			// away.
			if (this._context.Input.InputType == InputType.Joystick)
			{
				this._context.View.ForceJoystickCursorToPosition(this.FacilityListNavigationHolder, true);
			}
		}

		/// <summary>
		/// Returns null for a button that is not tracked; otherwise the facility at the same index,
		/// e.g. the third tracked button maps to _availableFacilitiesToBuild[2].
		/// </summary>
		private PhoenixFacilityDef GetFacilityForButton(PhoenixGeneralButton btn)
		{
			int index = this._facilityButtons.IndexOf(btn);
			if (index < 0)
			{
				return null;
			}
			return this._availableFacilitiesToBuild[index];
		}

		/// <summary>
		/// Opens the build menu attached to a slot. The hide calls set Mode to None and clear
		/// _selectedSlot, so Mode is set to Building after them, and OnFacilitySelected sets
		/// _selectedSlot after this returns.
		/// </summary>
		public void ShowBuildMenu(PhoenixFacilityController selectedSlot)
		{
			this.BuildFacilityMenu.transform.SetParent(selectedSlot.transform);
			this.ToggleFacilityTooltip(null, false);
			this.HideFacilityInfo();
			this.Mode = UIModuleBaseLayout.PhoenixBaseLayoutMode.Building;
			GeoFaction viewerFaction = this._context.ViewerFaction;
			this.SetupBuildMenu();
			for (int i = 0; i < this._facilityButtons.Count; i++)
			{
				PhoenixFacilityDef def = this._availableFacilitiesToBuild[i];
				// A button is enabled only if the base allows this facility and it fits at the
				// slot's tile in the unrotated orientation; the slot's sibling index is its tile
				// index.
				this._facilityButtons[i].SetInteractable(this._base.CanBuildFacility(def) && this._base.Layout.CanPlaceFacility(def, this.GetCoordinateByTileIndex(selectedSlot.transform.GetSiblingIndex()), PhoenixBaseLayoutRotation.Rot0));
			}
			this.BuildFacilityMenu.SetActive(true);
			this.SetMenuPosition(selectedSlot);
		}

		/// <summary>
		/// Places the build menu beside the slot. Unity returns world corners as bottom-left,
		/// top-left, top-right, bottom-right, so [2] is the slot's top-right and [1] its top-left.
		/// </summary>
		private void SetMenuPosition(PhoenixFacilityController selectedSlot)
		{
			Vector3[] selectedSlotCorners = new Vector3[4];
			Vector3[] gridCorners = new Vector3[4];
			Vector3[] btnContainerCorners = new Vector3[4];
			(selectedSlot.transform as RectTransform).GetWorldCorners(selectedSlotCorners);
			this.Grid.GetWorldCorners(gridCorners);
			RectTransform menu = this.BuildFacilityMenu.transform as RectTransform;
			RectTransform btnContainer = this.BuildFacilityMenuContainer;
			RectTransform tooltipRect = this.FacilityTooltip.transform as RectTransform;
			btnContainer.GetWorldCorners(btnContainerCorners);
			Vector3 menuPos = Vector3.zero;
			Vector2 btnContPivot = menu.pivot;
			float contWidth = btnContainerCorners[2].x - btnContainerCorners[1].x;
			// Opens to the right, anchored by its top-left corner at the slot's top-right, when
			// the button column still ends inside the grid's right edge; otherwise it opens to the
			// left, anchored by its top-right corner at the slot's top-left.
			if (selectedSlotCorners[2].x + contWidth <= gridCorners[2].x)
			{
				btnContPivot = new Vector2(0f, 1f);
				menuPos = new Vector3(selectedSlotCorners[2].x, selectedSlotCorners[2].y, 0f);
				tooltipRect.pivot = new Vector2(0f, 1f);
				// Keeps the tooltip next to the button column on the same side, 15 units beyond
				// its right edge.
				tooltipRect.localPosition = new Vector3(btnContainer.rect.width + 15f, tooltipRect.localPosition.y, tooltipRect.localPosition.z);
			}
			else
			{
				btnContPivot = new Vector2(1f, 1f);
				menuPos = new Vector3(selectedSlotCorners[1].x, selectedSlotCorners[1].y, 0f);
				tooltipRect.pivot = new Vector2(1f, 1f);
				tooltipRect.localPosition = new Vector3(-1f * btnContainer.rect.width, tooltipRect.localPosition.y, tooltipRect.localPosition.z);
			}
			// Distance between the menu's bottom edge and the grid's bottom edge. E.g. top at y
			// 100, column height 80 and grid bottom at 40 give diff -20, so the menu is raised to
			// y 120 and ends on the grid's bottom edge.
			float diff = menuPos.y - (btnContainerCorners[1].y - btnContainerCorners[0].y) - gridCorners[3].y;
			if (diff < 0f)
			{
				menuPos.y = selectedSlotCorners[1].y + Mathf.Abs(diff);
			}
			btnContainer.pivot = btnContPivot;
			menu.position = menuPos;
		}

		/// <summary>
		/// Both hide methods also clear the selection and reset Mode, so callers that need a
		/// selection or mode afterwards set it after calling them.
		/// </summary>
		public void HideBuildMenu()
		{
			this.Mode = UIModuleBaseLayout.PhoenixBaseLayoutMode.None;
			this.BuildFacilityMenu.SetActive(false);
			this._selectedSlot = null;
		}

		public void ShowFacilityInfo(PhoenixFacilityController facilityController)
		{
			this.HideBuildMenu();
			this.Mode = UIModuleBaseLayout.PhoenixBaseLayoutMode.FacilityInfo;
			this.InfoPopup.Show(facilityController.Facility);
		}

		public void HideFacilityInfo()
		{
			this.Mode = UIModuleBaseLayout.PhoenixBaseLayoutMode.None;
			this.InfoPopup.Hide();
			this._selectedSlot = null;
		}

		private void ToggleFacilityTooltip(PhoenixFacilityDef facility, bool active)
		{
			if (active)
			{
				this.FacilityTooltip.Show(facility);
				return;
			}
			this.FacilityTooltip.Hide();
		}

		/// <summary>
		/// Builds only if the base allows the facility and the slot's tile is among the layout's
		/// buildable positions for it. Otherwise it returns silently and the menu stays open.
		/// </summary>
		private void ConstructFacility(PhoenixFacilityController slot, PhoenixFacilityDef facilityDef)
		{
			if (!this._base.CanBuildFacility(facilityDef))
			{
				return;
			}
			if (this.BuildSoundEvent.IsValid())
			{
				this.BuildSoundEvent.Post(base.gameObject);
			}
			List<Vector2Int> possibleBuildPositions = new List<Vector2Int>();
			this._base.Layout.GetBuildableTilesForFacility(facilityDef, possibleBuildPositions);
			Vector2Int coord = this.GetCoordinateByTileIndex(slot.transform.GetSiblingIndex());
			if (!possibleBuildPositions.Contains(coord))
			{
				return;
			}
			// Always built unrotated; the slot is then initialised without the repair highlight.
			GeoPhoenixFacility facility = this._base.ConstructFacility(facilityDef, coord, PhoenixBaseLayoutRotation.Rot0);
			slot.InitFacility(facility, false);
			this.HideBuildMenu();
		}

		/// <summary>
		/// Shows a placed facility. A facility with a view prefab gets an instance under its anchor
		/// slot that is wired like a grid slot; otherwise the anchor slot itself shows it. Then
		/// every tile it covers has its corridor directions set.
		/// </summary>
		private void InstantiateFacility(GeoPhoenixFacility facility, PhoenixFacilityController slot)
		{
			if (facility.Def.ViewElementPrefab != null)
			{
				PhoenixFacilityController facilityInstance = UnityEngine.Object.Instantiate<GameObject>(facility.Def.ViewElementPrefab, slot.transform).GetComponent<PhoenixFacilityController>();
				this.WireFacilitySlotEvents(facilityInstance);
				facilityInstance.InitFacility(facility, this.HighlightRepair);
				// Facilities larger than one tile hide the prefab's own corridors and the visuals
				// of every covered slot, leaving the prefab as the only visual over the area.
				if (facility.Def.Size > 1)
				{
					facilityInstance.HideCorridors();
				}
				slot.AttachFacilityPrefab(facilityInstance);
			}
			else
			{
				slot.InitFacility(facility, this.HighlightRepair);
			}
			foreach (Vector2Int tile in facility.FacilityTiles)
			{
				int index = this.GetTileIndexByCoord(tile);
				PhoenixFacilityController controller = this._slots[index];
				if (facility.Def.Size > 1)
				{
					controller.VisualsContainer.SetActive(false);
				}
				List<Vector2Int> corridors = new List<Vector2Int>();
				foreach (Vector2Int tileBuildable in facility.BuildableTiles)
				{
					// Only buildable tiles inside the layout and not covered by the facility
					// itself count as corridor neighbours.
					if (tileBuildable.x >= 0 && tileBuildable.x < this._base.Layout.Dimensions.x && tileBuildable.y >= 0 && tileBuildable.y < this._base.Layout.Dimensions.y && !facility.FacilityTiles.Contains(tileBuildable))
					{
						// The offset from the covered tile to a neighbouring buildable tile is
						// kept only if it is at most one step on each axis. E.g. tile (2,3) with
						// buildable (3,3) gives direction (1,0), while (4,3) is dropped.
						Vector2Int diff = tileBuildable - tile;
						if (diff.x >= -1 && diff.x <= 1 && diff.y >= -1 && diff.y <= 1)
						{
							corridors.Add(diff);
						}
					}
				}
				controller.SetCorridorsByDirection(corridors);
			}
		}

		/// <summary>
		/// Must stay in step with ClearFacilitySlotEvents; each handler added here is removed
		/// there.
		/// </summary>
		private void WireFacilitySlotEvents(PhoenixFacilityController slot)
		{
			slot.OnSelectFacilityHandler += new Action<PhoenixFacilityController>(this.OnFacilitySelected);
			slot.OnPowerToggle += new Action<PhoenixFacilityController>(this.TogglePowerOnSlot);
			slot.OnRosterOpenHandler += new Action<PhoenixFacilityController, UseSoldiersFacilityComponent.SlotType>(this.OpenRosterSlot);
			slot.RepairFacilityHandler += new Action<GeoPhoenixFacility>(this.OnRepairFacility);
			slot.OnExitFacility += new Action<PhoenixFacilityController, PointerEventData>(this.OnExitSlot);
		}

		private void ClearFacilitySlotEvents(PhoenixFacilityController slot)
		{
			slot.OnSelectFacilityHandler -= new Action<PhoenixFacilityController>(this.OnFacilitySelected);
			slot.OnPowerToggle -= new Action<PhoenixFacilityController>(this.TogglePowerOnSlot);
			slot.OnRosterOpenHandler -= new Action<PhoenixFacilityController, UseSoldiersFacilityComponent.SlotType>(this.OpenRosterSlot);
			slot.RepairFacilityHandler -= new Action<GeoPhoenixFacility>(this.OnRepairFacility);
			slot.OnExitFacility -= new Action<PhoenixFacilityController, PointerEventData>(this.OnExitSlot);
		}

		/// <summary>
		/// Switches the screen to another base of the same owner. It rebinds without rebuilding the
		/// buttons and picks the new active button by the base's index in the owner's Bases, which
		/// is the order SetupChangeBaseButtons used to create them.
		/// </summary>
		private void ChangeBase(GeoPhoenixBase pxBase)
		{
			GeoPhoenixFaction owner = pxBase.Site.Owner as GeoPhoenixFaction;
			List<GeoPhoenixBase> bases = owner.Bases.ToList<GeoPhoenixBase>();
			if (this._activeBaseButton != null)
			{
				this._activeBaseButton.SetEnabled(false);
				this._activeBaseButton.IsSelected = false;
				this._activeBaseButton.UpdateColorElements();
			}
			this.Uninit();
			this.Init(pxBase, this._context, false);
			int selectedBaseIndex = bases.IndexOf(this._base);
			this._activeBaseButton = this._changeBaseButtons[selectedBaseIndex];
			this._activeBaseButton.SetEnabled(true);
			this._activeBaseButton.IsSelected = true;
		}

		/// <summary>
		/// ClearBaseEvents runs first because it needs _base. Every slot gets its visuals back and
		/// loses its attached prefab, which resets what InstantiateFacility changed for multi-tile
		/// facilities.
		/// </summary>
		public void Uninit()
		{
			this.ClearBaseEvents();
			this._base = null;
			this._selectedSlot?.FacilityActionButton.SetEnabled(false);
			this._selectedSlot = null;
			this.HideBuildMenu();
			this.HideFacilityInfo();
			this.ConfirmationDialogue.gameObject.SetActive(false);
			foreach (PhoenixFacilityController controller in this._slots)
			{
				controller.VisualsContainer.SetActive(true);
				controller.DetachPrefab();
			}
		}

		/// <summary>
		/// Fills the grid from the layout. Free tiles that are not buildable become empty slots
		/// that cannot be built on, buildable tiles become empty slots that accept building only if
		/// BuildFacilityAvailable is true, then rock tiles, then every facility except the
		/// entrance.
		/// </summary>
		private void SetupBaseLayout()
		{
			ICollection<Vector2Int> buildableTiles = this._base.Layout.GetBuildableTiles();
			IEnumerable<Vector2Int> secondarySlots = Enumerable.Except<Vector2Int>(this._base.Layout.GetFreeTiles(), buildableTiles);
			if (this._slots == null)
			{
				this._slots = base.GetComponentsInChildren<PhoenixFacilityController>();
			}
			foreach (Vector2Int tile in secondarySlots)
			{
				// Row-major tile index. E.g. width 5 and tile (2,3) give 2 + 5*3 = 17.
				int index = tile.x + this._base.Layout.Dimensions.x * tile.y;
				this._slots[index].InitEmptyBlock(false);
			}
			foreach (Vector2Int tile in buildableTiles)
			{
				int index = tile.x + this._base.Layout.Dimensions.x * tile.y;
				this._slots[index].InitEmptyBlock(this.BuildFacilityAvailable);
			}
			foreach (Vector2Int tile in this._base.Layout.RockTiles)
			{
				int index = tile.x + this._base.Layout.Dimensions.x * tile.y;
				this._slots[index].InitRockBlock();
			}
			foreach (GeoPhoenixFacility facility in Enumerable.Where<GeoPhoenixFacility>(this._base.Layout.Facilities, (GeoPhoenixFacility t) => t.Def != this._base.Layout.EntranceFacilityDef))
			{
				int index = this.GetTileIndexByCoord(facility.GridPosition);
				this.InstantiateFacility(facility, this._slots[index]);
			}
			GeoPhoenixFacility entranceFacility = Enumerable.FirstOrDefault<GeoPhoenixFacility>(this._base.Layout.Facilities, (GeoPhoenixFacility t) => t.Def == this._base.Layout.EntranceFacilityDef);
			// The entrance has no slot of its own. Its view element only moves horizontally to the
			// column of the entrance's x in row 0, keeping its own y and z.
			this.EntranceViewElement.transform.position = new Vector3(this._slots[this.GetTileIndexByCoord(new Vector2Int(entranceFacility.GridPosition.x, 0))].transform.position.x, this.EntranceViewElement.transform.position.y, this.EntranceViewElement.transform.position.z);
		}

		/// <summary>
		/// Keeps the side panel and corridor visuals live while a base is bound; undone by
		/// ClearBaseEvents in Uninit.
		/// </summary>
		private void WireBaseEvents()
		{
			this._base.Stats.OnStatsUpdated += new Action(this.SetLeftSideInfo);
			this._base.Layout.OnCorridorUpdated += new GeoPhoenixBaseLayout.BaseFacilityEventHandler(this.OnCorridorUpdated);
		}

		private void ClearBaseEvents()
		{
			this._base.Stats.OnStatsUpdated -= new Action(this.SetLeftSideInfo);
			this._base.Layout.OnCorridorUpdated -= new GeoPhoenixBaseLayout.BaseFacilityEventHandler(this.OnCorridorUpdated);
		}

		private void SetLeftSideInfo()
		{
			this.BaseName.GetComponent<I2.Loc.Localize>().SetTerm(this._base.Site.SiteName.LocalizationKey);
			// Counts only human characters in the base as personnel.
			this.PersonnelAtBaseText.text = Enumerable.Where<GeoCharacter>(this._base.SoldiersInBase, (GeoCharacter c) => c.ClassDef.IsHuman).Count<GeoCharacter>().ToString();
			IEnumerable<UseSoldiersFacilityComponent> assignmentCompontnents = this._base.Layout.QueryFacilitiesWithComponent<UseSoldiersFacilityComponent>(true);
			this.SetWorkersInfo(assignmentCompontnents);
			this.SetUserInfo(assignmentCompontnents);
			IEnumerable<VehicleSlotFacilityComponent> vehicleBayComponent = this._base.Layout.QueryFacilitiesWithComponent<VehicleSlotFacilityComponent>(true);
			this.SetVehicleInfo(vehicleBayComponent);
			this.SetAircraftInfo(vehicleBayComponent);
			int usedPower = this._base.Stats.PowerConsumption;
			// Shown as used/output, with the warning colour when use is above output, e.g. 12/10
			// is flagged but 10/10 is not.
			this.PowerConsumptionText.text = string.Format("{0}/{1}", usedPower, this._base.Stats.PowerOutput);
			this.PowerConsumptionCC.WarningActive = (usedPower > this._base.Stats.PowerOutput);
			this.PowerConsumptionCC.UpdateColor();
		}

		/// <summary>
		/// Rebuilds one button per base of the owning faction. The listeners added last time are
		/// removed by position before the buttons are reused, so _buttonActions holds exactly the
		/// delegates that have to be removed on the next call.
		/// </summary>
		private void SetupChangeBaseButtons()
		{
			GeoPhoenixFaction owner = this._base.Site.Owner as GeoPhoenixFaction;
			List<GeoPhoenixBase> bases = owner.Bases.ToList<GeoPhoenixBase>();
			PhoenixGeneralButton[] horizontalButtons = this.CurrentBasesContainer.GetComponentsInChildren<PhoenixGeneralButton>(true);
			for (int i = 0; i < this._buttonActions.Count; i++)
			{
				horizontalButtons[i].BaseButton.onClick.RemoveListener(this._buttonActions[i]);
			}
			this._buttonActions.Clear();
			this._changeBaseButtons = UIUtil.EnsureActiveComponentsInContainer<PhoenixGeneralButton>(this.CurrentBasesContainer, this.CurrentBasePrefab, bases.Count).ToList<PhoenixGeneralButton>();
			for (int j = 0; j < bases.Count; j++)
			{
				GeoPhoenixBase pxBase = bases[j];
				// Each loop pass captures its own pxBase, so every button switches to its own
				// base.
				UnityAction changeBaseAction = delegate ()
				{
					this.ChangeBase(pxBase);
				};
				this._buttonActions.Add(changeBaseAction);
				this._changeBaseButtons[j].BaseButton.onClick.AddListener(changeBaseAction);
			}
			int selectedBaseIndex = bases.IndexOf(this._base);
			if (this._activeBaseButton != null)
			{
				this._activeBaseButton.SetEnabled(false);
				this._activeBaseButton.IsSelected = false;
				this._activeBaseButton.UpdateColorElements();
			}
			this._activeBaseButton = this._changeBaseButtons[selectedBaseIndex];
			this._activeBaseButton.SetEnabled(true);
			this._activeBaseButton.IsSelected = true;
		}

		/// <summary>
		/// Users are occupied user slots over all soldier-using facilities. E.g. 8 slots with 3
		/// free show 5/8 and put the slider at 5 on a 0 to 8 range.
		/// </summary>
		private void SetUserInfo(IEnumerable<UseSoldiersFacilityComponent> assignmentCompontnents)
		{
			int freeSlots = assignmentCompontnents.Sum((UseSoldiersFacilityComponent t) => t.GetFreeSlots(UseSoldiersFacilityComponent.SlotType.User));
			int totalSlots = assignmentCompontnents.Sum((UseSoldiersFacilityComponent t) => t.GetSoldierSlotsCount(UseSoldiersFacilityComponent.SlotType.User));
			int users = totalSlots - freeSlots;
			this.UserSlotsText.text = string.Format("{0}/{1}", users, totalSlots);
			this.UserSlotsSlider.minValue = 0f;
			this.UserSlotsSlider.maxValue = (float)totalSlots;
			this.UserSlotsSlider.value = (float)users;
		}

		/// <summary>
		/// Same calculation as SetUserInfo, for worker slots.
		/// </summary>
		private void SetWorkersInfo(IEnumerable<UseSoldiersFacilityComponent> assignmentCompontnents)
		{
			int freeSlots = assignmentCompontnents.Sum((UseSoldiersFacilityComponent t) => t.GetFreeSlots(UseSoldiersFacilityComponent.SlotType.Worker));
			int totalSlots = assignmentCompontnents.Sum((UseSoldiersFacilityComponent t) => t.GetSoldierSlotsCount(UseSoldiersFacilityComponent.SlotType.Worker));
			int workers = totalSlots - freeSlots;
			this.WorkerSlotsText.text = string.Format("{0}/{1}", workers, totalSlots);
			this.WorkerSlotsSlider.minValue = 0f;
			this.WorkerSlotsSlider.maxValue = (float)totalSlots;
			this.WorkerSlotsSlider.value = (float)workers;
		}

		/// <summary>
		/// The count is the characters in the base whose class is a vehicle; capacity comes from
		/// base stats.
		/// </summary>
		private void SetVehicleInfo(IEnumerable<VehicleSlotFacilityComponent> vehicleBayComponent)
		{
			int freeSlots = vehicleBayComponent.Sum((VehicleSlotFacilityComponent t) => t.FreeGroundVehicleSlots);
			int totalSlots = this._base.Stats.GroundVehicleCapacity;
			int vehicles = this._base.SoldiersInBase.Sum(delegate (GeoCharacter c)
			{
				if (!c.ClassDef.IsVehicle)
				{
					return 0;
				}
				return 1;
			});
			this.VehicleSlotsText.text = string.Format("{0}/{1}", vehicles, totalSlots);
		}

		/// <summary>
		/// The count is the vehicles at the base site that belong to the viewer faction; capacity
		/// comes from base stats.
		/// </summary>
		private void SetAircraftInfo(IEnumerable<VehicleSlotFacilityComponent> vehicleBayComponent)
		{
			int freeSlots = vehicleBayComponent.Sum((VehicleSlotFacilityComponent t) => t.FreeAircraftSlots);
			int totalSlots = this._base.Stats.AircraftCapacity;
			int aircrafts = this._base.Site.Vehicles.Sum(delegate (GeoVehicle v)
			{
				if (!v.IsOwnedByViewer)
				{
					return 0;
				}
				return 1;
			});
			this.AircraftSlotsText.text = string.Format("{0}/{1}", aircrafts, totalSlots);
		}

		/// <summary>
		/// Refreshes only the slot whose lower level holds the updated corridor; if none matches,
		/// nothing happens.
		/// </summary>
		private void OnCorridorUpdated(GeoPhoenixFacility corridor)
		{
			PhoenixFacilityController slot = Enumerable.FirstOrDefault<PhoenixFacilityController>(this._slots, (PhoenixFacilityController t) => t.LowerLevelFacility == corridor);
			if (slot != null)
			{
				slot.UpdateCorridorVisuals();
			}
		}

		private void OnFacilityAdded(GeoPhoenixFacility facility)
		{
		}

		/// <summary>
		/// A slot with a facility opens its info popup. An empty slot opens the build menu only
		/// when building is available and its tile is buildable. _selectedSlot is set last because
		/// both show methods clear it, and it is set even when neither opens.
		/// </summary>
		private void OnFacilitySelected(PhoenixFacilityController facilityController)
		{
			if (facilityController.Facility != null)
			{
				this.ShowFacilityInfo(facilityController);
			}
			else if (this.BuildFacilityAvailable && this._base.Layout.GetBuildableTiles().Contains(this.GetCoordinateByTileIndex(facilityController.transform.GetSiblingIndex())))
			{
				this.ShowBuildMenu(facilityController);
			}
			this._selectedSlot = facilityController;
		}

		/// <summary>
		/// Switches the view to the roster of the facility's soldier component for the given slot
		/// type.
		/// </summary>
		private void OpenRosterSlot(PhoenixFacilityController controller, UseSoldiersFacilityComponent.SlotType slotType)
		{
			GeoPhoenixFacility facility = controller.Facility;
			this._context.View.ToFacilityRosterState(facility.GetComponent<UseSoldiersFacilityComponent>(), slotType, true);
		}

		/// <summary>
		/// The slot is found before the facility is removed. _base and _context are copied first
		/// because Uninit clears _base, and the full Uninit/Init rebuilds the grid so merged tiles
		/// and corridors match the new layout.
		/// </summary>
		private void DemolishFacility(GeoPhoenixFacility facility)
		{
			this.HideFacilityInfo();
			PhoenixFacilityController slot = Enumerable.FirstOrDefault<PhoenixFacilityController>(this._slots, (PhoenixFacilityController t) => t.Facility == facility);
			this._base.RemoveFacility(facility, true);
			slot?.UninitFacility();
			GeoPhoenixBase pxBase = this._base;
			GeoscapeViewContext context = this._context;
			this.Uninit();
			this.Init(pxBase, context, false);
		}

		/// <summary>
		/// Asks for confirmation first. Cancelling returns to FacilityInfo mode, and confirming
		/// demolishes and plays the demolish sound.
		/// </summary>
		private void OnDemolishFacility(GeoPhoenixFacility facility)
		{
			this.Mode = UIModuleBaseLayout.PhoenixBaseLayoutMode.Confirmation;
			this.ConfirmationDialogue.Show(facility, delegate ()
			{
				this.OnDemolishFacilityConfirmation(facility);
			}, delegate ()
			{
				this.Mode = UIModuleBaseLayout.PhoenixBaseLayoutMode.FacilityInfo;
			}, true);
		}

		private void OnDemolishFacilityConfirmation(GeoPhoenixFacility facility)
		{
			this.DemolishFacility(facility);
			if (this.DemolishSoundEvent.IsValid())
			{
				this.DemolishSoundEvent.Post(base.gameObject);
			}
		}

		/// <summary>
		/// The confirmation appears only when the base allows the repair; otherwise the call does
		/// nothing.
		/// </summary>
		private void OnRepairFacility(GeoPhoenixFacility facility)
		{
			if (this._base.CanRepairFacility(facility))
			{
				this.Mode = UIModuleBaseLayout.PhoenixBaseLayoutMode.Confirmation;
				this.ConfirmationDialogue.Show(facility, delegate ()
				{
					this.OnRepairFacilityConfirmation(facility);
				}, delegate ()
				{
					this.Mode = UIModuleBaseLayout.PhoenixBaseLayoutMode.FacilityInfo;
				}, false);
			}
		}

		private void OnRepairFacilityConfirmation(GeoPhoenixFacility facility)
		{
			this.RepairFacility(facility);
		}

		private void OnExitSlot(PhoenixFacilityController controller, PointerEventData pointerEventData)
		{
			if (this.Mode == UIModuleBaseLayout.PhoenixBaseLayoutMode.Building)
			{
				this.HideBuildMenu();
			}
		}

		/// <summary>
		/// After repairing, every slot holding a facility refreshes its state, not only the
		/// repaired one.
		/// </summary>
		private void RepairFacility(GeoPhoenixFacility facility)
		{
			this._base.RepairFacility(facility);
			foreach (PhoenixFacilityController phoenixFacilityController in from t in this._slots
			where t.ContainedFacility != null
			select t)
			{
				phoenixFacilityController.ContainedController.RefreshFacilityState();
			}
			if (this.RepairSoundEvent.IsValid())
			{
				this.RepairSoundEvent.Post(base.gameObject);
			}
		}

		/// <summary>
		/// The slot refreshes its power display after the change, whether or not power actually
		/// changed.
		/// </summary>
		private void TogglePowerOnSlot(PhoenixFacilityController facility)
		{
			this.TogglePower(facility.ContainedFacility);
			facility.UpdatePowerState();
		}

		/// <summary>
		/// Facilities that cost no power are never toggled. A powered facility can always be
		/// switched off, but switching on needs enough remaining power. E.g. cost 3 with 2
		/// remaining leaves it off and plays no sound.
		/// </summary>
		private void TogglePower(GeoPhoenixFacility facility)
		{
			if (facility.Def.PowerCost == 0)
			{
				return;
			}
			if (facility.IsPowered)
			{
				if (this.TogglePowerOffSoundEvent.IsValid())
				{
					this.TogglePowerOffSoundEvent.Post(base.gameObject);
				}
				facility.SetPowered(false);
				return;
			}
			if (facility.Def.PowerCost <= this._base.Stats.RemainingPower)
			{
				facility.SetPowered(true);
				if (this.TogglePowerOnSoundEvent.IsValid())
				{
					this.TogglePowerOnSoundEvent.Post(base.gameObject);
				}
			}
		}

		private void OnCanTogglePowerChanged()
		{
			foreach (PhoenixFacilityController phoenixFacilityController in this._slots)
			{
				phoenixFacilityController.CanTogglePower = this.CanTogglePower;
			}
		}

		/// <summary>
		/// Row-major, x + y * width; GetCoordinateByTileIndex is the inverse.
		/// </summary>
		private int GetTileIndexByCoord(Vector2Int coords)
		{
			return coords.x + coords.y * this._base.Layout.Dimensions.x;
		}

		/// <summary>
		/// Remainder gives the column and quotient the row, e.g. width 5 and index 17 give (2,3).
		/// Indices at or past the checked bound throw ArgumentOutOfRangeException.
		/// </summary>
		private Vector2Int GetCoordinateByTileIndex(int index)
		{
			if (index >= this._base.Layout.Dimensions.x * this._base.Layout.Dimensions.x)
			{
				throw new ArgumentOutOfRangeException("Tile index for phoenix base is out of range!");
			}
			int x = index % this._base.Layout.Dimensions.x;
			int y = index / this._base.Layout.Dimensions.x;
			return new Vector2Int(x, y);
		}

		/// <summary>
		/// Console command: applies damage to the facility in the slot at tile (x, y) of the bound
		/// base; an empty slot is left unchanged.
		/// </summary>
		[ConsoleCommand(Command = "facility_dmg", Description = "Damage facility at coord {x, y}")]
		public static void DamageFacility(IConsole console, int x, int y, int dmg)
		{
			GeoLevelController geolevel = GeoLevelController._ConsoleGetLevelController();
			GeoscapeView view = geolevel.View;
			int slotIndex = geolevel.View.GeoscapeModules.BaseLayoutModule.GetTileIndexByCoord(new Vector2Int(x, y));
			PhoenixFacilityController controller = geolevel.View.GeoscapeModules.BaseLayoutModule._slots[slotIndex];
			if (controller.ContainedFacility == null)
			{
				return;
			}
			controller.ContainedFacility.DamageFacility(dmg);
		}

		/// <summary>
		/// Console command: sets CanTogglePower on the live base-layout module, which passes the
		/// flag to every slot.
		/// </summary>
		[ConsoleCommand(Command = "base_can_toggle_power", Description = "Can power be toggled")]
		public static void DamageFacility(IConsole console, bool toggle)
		{
			GeoLevelController geolevel = GeoLevelController._ConsoleGetLevelController();
			GeoscapeView view = geolevel.View;
			view.GeoscapeModules.BaseLayoutModule.CanTogglePower = toggle;
		}

		[Header("Linkable objects")]
		[LinkableUIAsset]
		public RectTransform Grid;

		[LinkableUIAsset]
		public Text BaseName;

		/// <summary>
		/// One entry per base switch button, in the same order, kept so the listeners can be
		/// removed when the buttons are rebuilt.
		/// </summary>
		private List<UnityAction> _buttonActions = new List<UnityAction>();

		[LinkableUIAsset]
		public Text PersonnelAtBaseText;

		[LinkableUIAsset]
		public Text WorkerSlotsText;

		[LinkableUIAsset]
		public Slider WorkerSlotsSlider;

		[LinkableUIAsset]
		public Text UserSlotsText;

		[LinkableUIAsset]
		public Slider UserSlotsSlider;

		[LinkableUIAsset]
		public Text AircraftSlotsText;

		[LinkableUIAsset]
		public Text VehicleSlotsText;

		[LinkableUIAsset]
		public Toggle AutoAssignToggle;

		[LinkableUIAsset]
		public RectTransform CurrentBasesContainer;

		[LinkableUIAsset]
		public PhoenixGeneralButton CurrentBasePrefab;

		/// <summary>
		/// Parallel to the owner's Bases list; ChangeBase and SetupChangeBaseButtons index it by
		/// base position.
		/// </summary>
		private List<PhoenixGeneralButton> _changeBaseButtons = new List<PhoenixGeneralButton>();

		[LinkableUIAsset]
		public Text PowerConsumptionText;

		[LinkableUIAsset]
		public UIColorController PowerConsumptionCC;

		[LinkableUIAsset]
		public PhoenixGeneralButton BuildFacilityButton;

		[LinkableUIAsset]
		public GameObject EntranceViewElement;

		[LinkableUIAsset]
		public LocalizedTextBind DemolishFacilityTextKey;

		[LinkableUIAsset]
		public PhoenixFacilityConfirmationDialogue ConfirmationDialogue;

		public UIFacilityInfoPopup InfoPopup;

		public GameObject BuildFacilityMenu;

		public UINavigationalElementsHolder FacilityListNavigationHolder;

		public RectTransform BuildFacilityMenuContainer;

		[LinkableUIAsset]
		public UIFacilityTooltip FacilityTooltip;

		private GeoPhoenixBase _base;

		private GeoscapeViewContext _context;

		/// <summary>
		/// The slot the popups act on. Both hide methods clear it, and OnFacilitySelected sets it.
		/// </summary>
		private PhoenixFacilityController _selectedSlot;

		/// <summary>
		/// Kept index-aligned with _availableFacilitiesToBuild; GetFacilityForButton depends on
		/// this.
		/// </summary>
		private List<PhoenixGeneralButton> _facilityButtons = new List<PhoenixGeneralButton>();

		[Header("Sounds")]
		public AK.Wwise.Event TogglePowerOnSoundEvent;

		public AK.Wwise.Event TogglePowerOffSoundEvent;

		public AK.Wwise.Event DemolishSoundEvent;

		public AK.Wwise.Event BuildSoundEvent;

		public AK.Wwise.Event RepairSoundEvent;

		/// <summary>
		/// Passed to slots when existing facilities are shown; newly constructed ones are
		/// initialised without it.
		/// </summary>
		public bool HighlightRepair;

		private PhoenixGeneralButton _activeBaseButton;

		/// <summary>
		/// Slot controllers in row-major tile order, indexed by GetTileIndexByCoord.
		/// </summary>
		private PhoenixFacilityController[] _slots;

		private List<PhoenixFacilityDef> _availableFacilitiesToBuild;

		public bool CanBuildFacilities { get; set; } = true;

		private bool _canTogglePower = true;

		/// <summary>
		/// Current interaction state. Only OnExitSlot reads it, and it closes the build menu only
		/// in Building mode.
		/// </summary>
		public UIModuleBaseLayout.PhoenixBaseLayoutMode Mode { get; private set; }

		public enum PhoenixBaseLayoutMode
		{
			None,
			FacilityInfo,
			Building,
			Confirmation
		}
	}
}
