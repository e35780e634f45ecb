/*
 * Shows the selected aircraft's name, icon, crew slots, detail panel, maintenance bar and a pop-up
 * list of all vehicles, and forwards button and slot clicks to its owner through the public Action
 * fields. SetVehicleInfo is the entry point: it unsubscribes from the previous vehicle and crew,
 * rebuilds the view, and subscribes to the new vehicle's maintenance events and the crew's health
 * and stamina events. Those handlers only set dirty flags, and Update redraws the bars at most
 * once per frame. OnShow creates the element lists, so the module must be shown before
 * SetVehicleInfo runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
	public class UIModuleVehicleSelection : UIModuleBehavior
	{
		private void Start()
		{
			CycleLeftButton.BaseButton.onClick.AddListener(OnCycleLeftButtonPointerClicked);
			CycleRightButton.BaseButton.onClick.AddListener(OnCycleRightButtonPointerClicked);
			VehicleButton.onClick.AddListener(OnVehicleButtonClicked);
			VehicleListButton.onClick.AddListener(OnVehicleListButtonClicked);
			AircraftInfoButton.PointerClicked += OnAircraftInfoButtonClicked;
		}

		public void HideVehiclePopUp()
		{
			VehicleItemsContainer.gameObject.SetActive(value: false);
		}

		protected override void OnShow()
		{
			// The lists are built only on the first show; the pop-up items are existing children
			// of VehicleItemsContainer, so their click handlers are attached once.
			if (_unitsOnBoardElements == null && _vehicleItems == null)
			{
				_unitsOnBoardElements = new List<UnitOnBoardElementController>();
				_vehicleItems = new List<VehicleSelectionAircraftElementController>();
				UIUtil.GetComponentsFromContainer(VehicleItemsContainer.transform, _vehicleItems);
				foreach (VehicleSelectionAircraftElementController vehicleItem in _vehicleItems)
				{
					vehicleItem.VehicleItemClicked += OnVehicleItemClicked;
				}
			}
		}

		public void SetVehicleInfo(GeoVehicle vehicle, List<GeoVehicle> vehicles)
		{
			// Unsubscribing first keeps the old vehicle and crew from raising refresh flags for a
			// panel that no longer shows them.
			UninitVehicle();
			UninitVehicleCrew();
			AircraftIDText.text = vehicle.ToString();
			AircraftIcon.sprite = vehicle.VehicleDef.ViewElement.SmallIcon;
			SetCrew(vehicle.Characters, vehicle.MaxCharacterSpace);
			SetInfo(vehicle);
			_currentVehicle = vehicle;
			_currentVehicle.OnMaintenanceChanged += Vehicle_OnMaintenanceChanged;
			SetVehiclesElements(vehicles);
			// The cycle arrows and the list button appear only when there is more than one vehicle
			// to move between.
			if (vehicles.Count > 1)
			{
				VehicleListButton.gameObject.SetActive(value: true);
				CycleLeftButton.gameObject.SetActive(value: true);
				CycleRightButton.gameObject.SetActive(value: true);
			}
			else
			{
				VehicleListButton.gameObject.SetActive(value: false);
				CycleLeftButton.gameObject.SetActive(value: false);
				CycleRightButton.gameObject.SetActive(value: false);
			}
			// Vehicle bars are drawn directly here, while crew bars are drawn at the end of
			// SetCrew.
			RefreshVehicleBars();
		}

		public void Uninit()
		{
			UninitVehicle();
			UninitVehicleCrew();
		}

		public void UninitVehicleCrew()
		{
			foreach (GeoCharacter crewMember in _crew)
			{
				crewMember.Health.StatChangeEvent -= StatChangeEvent;
				if (crewMember.Fatigue != null)
				{
					crewMember.Fatigue.Stamina.StatChangeEvent -= StatChangeEvent;
				}
			}
			_crew.Clear();
			// Clearing the flag stops Update from refreshing slots against the emptied crew list.
			_refreshCrewBars = false;
		}

		public void UninitVehicle()
		{
			if (!(_currentVehicle == null))
			{
				_currentVehicle.OnMaintenanceChanged -= Vehicle_OnMaintenanceChanged;
				_currentVehicle = null;
				// Clearing the flag matters because RefreshVehicleBars reads _currentVehicle,
				// which is now null.
				_refreshVehicleBars = false;
			}
		}

		public void SetCyclingEnabled(bool enabled)
		{
			CycleLeftButton.SetInteractable(enabled);
			CycleRightButton.SetInteractable(enabled);
			CycleLeftButton.ResetButtonAnimations();
			CycleRightButton.ResetButtonAnimations();
		}

		private void SetInfo(GeoVehicle vehicle)
		{
			AircraftInfoController.SetInfo(vehicle.VehicleDef.ViewElement.RosterIcon, vehicle.ToString(), vehicle.VehicleDef.ViewElement.Description, vehicle.MaxCharacterSpace, vehicle.Stats.Speed.RoundedValue, vehicle.Stats.MaximumRange.RoundedValue, vehicle.Stats.MaxMaintenancePoints);
		}

		private void SetCrew(IEnumerable<GeoCharacter> geoCharacters, int maxSapce)
		{
			_unitsOnBoardElements.Clear();
			UIUtil.EnsureActiveComponentsInContainer(CrewContainer.transform, UnitOnBoardPrefab, maxSapce, _unitsOnBoardElements);
			foreach (UnitOnBoardElementController slotElement in _unitsOnBoardElements)
			{
				// Removing before combining keeps one subscription per handler when the same slot
				// elements are reused for another vehicle.
				slotElement.SlotClicked = (Action<int>)Delegate.Remove(slotElement.SlotClicked, new Action<int>(OnSoldierSlotClicked));
				slotElement.SlotCharacterInfoClicked = (Action<int>)Delegate.Remove(slotElement.SlotCharacterInfoClicked, new Action<int>(OnCharInfoSlotClicked));
				slotElement.SlotClicked = (Action<int>)Delegate.Combine(slotElement.SlotClicked, new Action<int>(OnSoldierSlotClicked));
				slotElement.SlotCharacterInfoClicked = (Action<int>)Delegate.Combine(slotElement.SlotCharacterInfoClicked, new Action<int>(OnCharInfoSlotClicked));
			}
			_crew.Clear();
			_crew.AddRange(geoCharacters);
			foreach (UnitOnBoardElementController slotElement in _unitsOnBoardElements)
			{
				// Every slot is reset to empty first, so seats left over from a larger crew do not
				// keep stale characters.
				slotElement.SetEmpty();
				slotElement.TooltipText.TipText = EmptySlotTooltipText.Localize();
			}
			List<GeoCharacter> crewMembers = new List<GeoCharacter>();
			foreach (GeoCharacter crewMember in _crew)
			{
				crewMember.Health.StatChangeEvent += StatChangeEvent;
				if (crewMember.Fatigue != null)
				{
					crewMember.Fatigue.Stamina.StatChangeEvent += StatChangeEvent;
				}
				crewMembers.Add(crewMember);
			}
			int nextSlot = 0;
			// Characters are laid out by seats taken, largest first; the sort is stable, so
			// characters of equal size keep crew order. With a 4-seat aircraft and crew A (1 seat)
			// and B (2 seats), B fills slots 0 and 1, A fills slot 2, and slot 3 stays empty.
			// Slots are indexed as i + nextSlot, so the seats taken must not add up to more than
			// maxSapce.
			foreach (GeoCharacter character in from c in crewMembers
				orderby c.OccupingSpace descending
				select c)
			{
				// Slots store the position in _crew rather than in the sorted order, and
				// RefreshCrewBars and the click callbacks look characters up by that index.
				int crewIndex = _crew.IndexOf(character);
				for (int i = 0; i < character.OccupingSpace; i++)
				{
					UnitOnBoardElementController slotElement = _unitsOnBoardElements[i + nextSlot];
					slotElement.SetUsed(crewIndex);
					// The first slot of a character shows its class icons and starts the
					// connecting line; the last slot of a multi-seat character is blocked and
					// shows only the end dot, and any slot between is blocked with both line and
					// dot.
					if (i == 0)
					{
						slotElement.UnitIcon.SetClassIcons(character.GetClassViewElementDefs());
						slotElement.UnitIcon.SetColor(true);
						if (character.OccupingSpace > 1)
						{
							slotElement.LockedLine.SetActive(value: true);
							slotElement.LockedDot.SetActive(value: true);
						}
					}
					else if (i == character.OccupingSpace - 1)
					{
						slotElement.LockedLine.SetActive(value: false);
						slotElement.LockedDot.SetActive(value: true);
						slotElement.SetBlocked();
					}
					else
					{
						slotElement.SetBlocked();
						slotElement.LockedLine.SetActive(value: true);
						slotElement.LockedDot.SetActive(value: true);
					}
					if (character.LevelProgression != null)
					{
						List<string> classNames = new List<string>();
						foreach (ViewElementDef classViewElementDef in character.ClassViewElementDefs)
						{
							classNames.Add(classViewElementDef.DisplayName1.Localize());
						}
						// The tooltip holds the name, a new line, then "LVL n - " followed by the
						// localized class names joined with a backslash.
						string classList = string.Join("\\", classNames);
						slotElement.TooltipText.TipText = $"{character.DisplayName}{Environment.NewLine}LVL {character.LevelProgression.Level} - {classList}";
						if (character.LevelProgression?.HasNewLevel ?? false)
						{
							slotElement.LevelUpIndicator.SetActive(value: true);
						}
					}
					else
					{
						slotElement.TooltipText.TipText = character.DisplayName ?? "";
					}
				}
				nextSlot += character.OccupingSpace;
			}
			RefreshCrewBars();
		}

		private void StatChangeEvent(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
		{
			_refreshCrewBars = true;
		}

		private void Vehicle_OnMaintenanceChanged(GeoVehicle vehicle, int oldValue, int newValue)
		{
			_refreshVehicleBars = true;
		}

		private void RefreshCrewBars()
		{
			foreach (UnitOnBoardElementController slotElement in _unitsOnBoardElements)
			{
				// Blocked slots and empty ones (negative index) are skipped, so bars are drawn
				// only on unblocked, occupied slots.
				if (slotElement.Blocked || slotElement.CharIndex < 0)
				{
					continue;
				}
				GeoCharacter character = _crew[slotElement.CharIndex];
				// The health bar shows only while the character is injured; stamina shows only for
				// characters with fatigue who are not fully rested.
				slotElement.HealthSlider.gameObject.SetActive(character.IsInjured);
				slotElement.HealthSlider.value = character.Health.Ratio;
				if (character.Fatigue != null && !character.Fatigue.IsFullyRested)
				{
					slotElement.StaminaSlider.value = character.Fatigue.Ratio;
					slotElement.StaminaSlider.gameObject.SetActive(value: true);
				}
				else
				{
					slotElement.StaminaSlider.gameObject.SetActive(value: false);
				}
			}
		}

		private void RefreshVehicleBars()
		{
			// The slider shows the missing part: with a maxValue of 1 and a ratio of 0.25 the
			// value is 0.75, and at a ratio of 0 the bar and its background are hidden.
			float maintenanceRatio = _currentVehicle.Stats.MaintenancePoints / _currentVehicle.Stats.MaxMaintenancePoints;
			VehicleHPBar.value = VehicleHPBar.maxValue - maintenanceRatio;
			VehicleHPBar.gameObject.SetActive(maintenanceRatio > 0f);
			VehicleHPBarBackgroundImage.gameObject.SetActive(maintenanceRatio > 0f);
		}

		private void Update()
		{
			if (_refreshCrewBars)
			{
				// Flags are cleared before refreshing, so several stat events within one frame
				// lead to a single redraw.
				_refreshCrewBars = false;
				RefreshCrewBars();
			}
			if (_refreshVehicleBars)
			{
				_refreshVehicleBars = false;
				RefreshVehicleBars();
			}
		}

		private void SetVehiclesElements(List<GeoVehicle> allVehicles)
		{
			ClearVehicleElements();
			// Pop-up items map one to one by index to allVehicles, so the container needs at least
			// as many items as there are vehicles; the index given to SetItem comes back through
			// VehicleAircraftElementClicked.
			for (int i = 0; i < allVehicles.Count; i++)
			{
				_vehicleItems[i].SetItem(allVehicles[i].Name, i);
				_vehicleItems[i].gameObject.SetActive(value: true);
			}
		}

		private void ClearVehicleElements()
		{
			foreach (VehicleSelectionAircraftElementController vehicleItem in _vehicleItems)
			{
				vehicleItem.gameObject.SetActive(value: false);
				// Hidden items get an empty name and index -1.
				vehicleItem.SetItem(string.Empty, -1);
			}
		}

		private void OnSoldierSlotClicked(int charIndex)
		{
			// Clicks on empty slots arrive with a negative index and are dropped;
			// CrewSelectionEnabled gates soldier selection but not the character info callback.
			if (CrewSelectionEnabled && charIndex >= 0)
			{
				this.VehicleSoldierSlotClicked?.Invoke(charIndex);
			}
		}

		private void OnCharInfoSlotClicked(int charIndex)
		{
			if (charIndex >= 0)
			{
				this.VehicleSoldierCharInfoClicked?.Invoke(charIndex);
			}
		}

		private void OnVehicleItemClicked(int vehicleIndex)
		{
			this.VehicleAircraftElementClicked?.Invoke(vehicleIndex);
		}

		private void OnVehicleButtonClicked()
		{
			this.FocusOnCurrentAircraft?.Invoke();
		}

		private void OnVehicleListButtonClicked()
		{
			VehicleItemsContainer.gameObject.SetActive(!VehicleItemsContainer.activeSelf);
		}

		public void CycleLeftAircraft()
		{
			this.CyclePreviousVehicle?.Invoke();
		}

		public void CycleRightAircraft()
		{
			this.CycleNextVehicle?.Invoke();
		}

		public void HideAircraftInfo()
		{
			AircraftInfoController.ShowInfo(isShown: false);
		}

		public void ShowAircraftInfo()
		{
			// Toggles the info panel, hiding it if it is visible in the hierarchy.
			AircraftInfoController.ShowInfo(!AircraftInfoController.gameObject.activeInHierarchy);
		}

		public void ShowGamepadHints(bool enable)
		{
			GamepadCycleLeftButton.gameObject.SetActive(enable);
			GamepadCycleRightButton.gameObject.SetActive(enable);
		}

		private void OnCycleLeftButtonPointerClicked()
		{
			CycleLeftAircraft();
		}

		private void OnCycleRightButtonPointerClicked()
		{
			CycleRightAircraft();
		}

		private void OnAircraftInfoButtonClicked()
		{
			ShowAircraftInfo();
		}

		[HeaderAttribute("Linkable objects")]
		[LinkableUIAsset]
		public GameObject CrewContainer;

		[LinkableUIAsset]
		public UnitOnBoardElementController UnitOnBoardPrefab;

		[LinkableUIAsset]
		public Text AircraftIDText;

		[LinkableUIAsset]
		public Image AircraftIcon;

		[LinkableUIAsset]
		public PhoenixGeneralButton CycleLeftButton;

		[LinkableUIAsset]
		public PhoenixGeneralButton CycleRightButton;

		[LinkableUIAsset]
		public GameObject GamepadCycleLeftButton;

		[LinkableUIAsset]
		public GameObject GamepadCycleRightButton;

		[LinkableUIAsset]
		public GameObject VehicleItemsContainer;

		[LinkableUIAsset]
		public Button VehicleButton;

		[LinkableUIAsset]
		public Button VehicleListButton;

		[LinkableUIAsset]
		public GameObject VehiclePanelRoot;

		[LinkableUIAsset]
		public LocalizedTextBind EmptySlotTooltipText;

		[LinkableUIAsset]
		public Slider VehicleHPBar;

		[LinkableUIAsset]
		public Image VehicleHPBarBackgroundImage;

		[LinkableUIAsset]
		public PhoenixGeneralButton AircraftInfoButton;

		[LinkableUIAsset]
		public AircraftInfoController AircraftInfoController;

		public Action CycleNextVehicle;

		public Action CyclePreviousVehicle;

		public Action<int> VehicleSoldierSlotClicked;

		public Action<int> VehicleAircraftElementClicked;

		public Action FocusOnCurrentAircraft;

		public Action<int> VehicleSoldierCharInfoClicked;

		private List<UnitOnBoardElementController> _unitsOnBoardElements;

		private List<VehicleSelectionAircraftElementController> _vehicleItems;

		private List<GeoCharacter> _crew = new List<GeoCharacter>();

		private GeoVehicle _currentVehicle;

		private bool _refreshCrewBars;

		private bool _refreshVehicleBars;

		public bool CrewSelectionEnabled { get; set; } = true;
	}
}
