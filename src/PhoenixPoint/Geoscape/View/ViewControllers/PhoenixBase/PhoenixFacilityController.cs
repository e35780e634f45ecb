/*
 * Drives one grid cell of the base view, which shows a built facility, an empty buildable slot or
 * a rock block. InitFacility fills the cell from a facility, and InitEmptyBlock and InitRockBlock
 * reset it. RefreshFacilityState and UpdatePowerState redraw the construction, repair and power
 * visuals from the facility's current data. Clicks and pointer events are forwarded, with this
 * controller, through public Action fields that the owner assigns. A facility can sit on the lower
 * level, the upper level or both. An attached prefab controller, when present, supplies the
 * facility that power and repair act on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.UI;
using Base.Core;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase
{
	public class PhoenixFacilityController : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
	{
		[Header("Linkable Assets")]
		[LinkableUIAsset]
		public GameObject VisualsContainer;

		[LinkableUIAsset]
		public GameObject FacilityDataContainer;

		[LinkableUIAsset]
		public GameObject EmptySlot;

		[LinkableUIAsset]
		public GameObject RockBlockObject;

		[LinkableUIAsset]
		public RectTransform FacilityInfoContainer;

		[Header("Buttons")]
		[LinkableUIAsset]
		public PhoenixGeneralButton FacilityActionButton;

		[LinkableUIAsset]
		public Image FacilityIcon;

		[LinkableUIAsset]
		public Image FacilityViewImg;

		[LinkableUIAsset]
		public Text FacilityName;

		[LinkableUIAsset]
		public GameObject FunctionalityContainer;

		[Header("User/Worker Assignments")]
		[LinkableUIAsset]
		public Button WorkerSlotsButton;

		[LinkableUIAsset]
		public UIColorController WorkerSlotsPrefab;

		[LinkableUIAsset]
		public RectTransform WorkerSlotsContainer;

		[LinkableUIAsset]
		public Button UserSlotsButton;

		[LinkableUIAsset]
		public RectTransform UserSlotsContainer;

		[LinkableUIAsset]
		public UIColorController UserSlotsPrefab;

		[LinkableUIAsset]
		public Image WorkerSlotIcon;

		[Header("Corridors")]
		[LinkableUIAsset]
		public RectTransform TunnelTop;

		[LinkableUIAsset]
		public RectTransform TunnelLeft;

		[LinkableUIAsset]
		public RectTransform TunnelBottom;

		[LinkableUIAsset]
		public RectTransform TunnelRight;

		[LinkableUIAsset]
		public Text BuildTunnelText;

		[LinkableUIAsset]
		public RectTransform TunnelContainer;

		[Header("Build/Repair")]
		[LinkableUIAsset]
		public GameObject RepairBuildContainer;

		[LinkableUIAsset]
		public PhoenixGeneralButton RepairButton;

		[LinkableUIAsset]
		public Image RepairStateImg;

		[LinkableUIAsset]
		public Image RepairFacilityImg;

		[LinkableUIAsset]
		public Image BuildStateImg;

		[LinkableUIAsset]
		public RectTransform RepairBuildSlidingContainer;

		[LinkableUIAsset]
		public GameObject RepairBuildAnimation;

		[LinkableUIAsset]
		public Text RepairBuildText;

		[LinkableUIAsset]
		public Text RepairBuildTimeText;

		[LinkableUIAsset]
		public UIColorController RepairBuildAnimationCC;

		[LinkableUIAsset]
		public GameObject RepairHighlight;

		[Header("Power")]
		[LinkableUIAsset]
		public UIInteractableColorController PowerImgCC;

		[LinkableUIAsset]
		public UIInteractableColorController PowerTextCC;

		[LinkableUIAsset]
		public PhoenixGeneralButton PowerButton;

		[LinkableUIAsset]
		public Text PowerText;

		[LinkableUIAsset]
		public LocalizedTextBind BuildTunnelLocText;

		[LinkableUIAsset]
		public LocalizedTextBind BuildFacilityLocText;

		[LinkableUIAsset]
		public LocalizedTextBind UnderConstructionLocText;

		[LinkableUIAsset]
		public LocalizedTextBind UnderRepairLocText;

		/// <summary>
		/// These Action fields stay null until the owner assigns them. Each call site uses
		/// ?.Invoke, so a click with no handler assigned does nothing.
		/// </summary>
		public Action<PhoenixFacilityController> OnSelectFacilityHandler;

		public Action<PhoenixFacilityController> OnPowerToggle;

		public Action<GeoPhoenixFacility> RepairFacilityHandler;

		public Action<PhoenixFacilityController, PointerEventData> OnEnterFacility;

		public Action<PhoenixFacilityController, PointerEventData> OnExitFacility;

		public Action<PhoenixFacilityController, UseSoldiersFacilityComponent.SlotType> OnFacilityRosterHandler;

		public Action<PhoenixFacilityController, UseSoldiersFacilityComponent.SlotType> OnRosterOpenHandler;

		/// <summary>
		/// Set by InitFacility, by InitEmptyBlock's argument, and to false by InitRockBlock.
		/// UninitFacility reads it to decide whether to turn the cell back into an empty buildable
		/// slot.
		/// </summary>
		private bool _isBuildable;

		/// <summary>
		/// Starts true and is changed through CanTogglePower, which also redraws the power button.
		/// </summary>
		private bool _canTogglePower = true;

		/// <summary>
		/// The upper-level facility shown in the data panel. It is null for empty cells, rock cells
		/// and cells holding only a lower-level facility.
		/// </summary>
		public GeoPhoenixFacility Facility { get; private set; }

		/// <summary>
		/// Set when the facility is on the lower level or spans both; the empty and rock
		/// initializers clear it together with Facility.
		/// </summary>
		public GeoPhoenixFacility LowerLevelFacility { get; private set; }

		public PhoenixFacilityController AttachedFacilityPrefab { get; private set; }

		/// <summary>
		/// Power and repair act on the attached prefab's controller when one exists, otherwise on
		/// this controller. For example, with no prefab, ContainedFacility is just Facility.
		/// </summary>
		public PhoenixFacilityController ContainedController => AttachedFacilityPrefab ?? this;

		public GeoPhoenixFacility ContainedFacility => ContainedController.Facility;

		public bool CanTogglePower
		{
			get
			{
				return _canTogglePower;
			}
			set
			{
				// Setting the flag redraws the power button at once, because UpdatePowerState
				// hides the button when toggling is not allowed.
				_canTogglePower = value;
				UpdatePowerState();
			}
		}

		private void Awake()
		{
			// The repair click passes ContainedFacility rather than Facility, so an attached
			// prefab's facility is the one repaired.
			RepairButton.BaseButton.onClick.AddListener(delegate
			{
				if (ContainedFacility != null)
				{
					RepairFacilityHandler?.Invoke(ContainedFacility);
				}
			});
			PowerButton.BaseButton.onClick.AddListener(TogglePower);
			FacilityActionButton.BaseButton.onClick.AddListener(delegate
			{
				OnSelectFacilityHandler?.Invoke(this);
			});
			// Both roster buttons share one handler and differ only in the slot type they pass.
			UserSlotsButton.onClick.AddListener(delegate
			{
				OnRosterOpenHandler?.Invoke(this, UseSoldiersFacilityComponent.SlotType.User);
			});
			WorkerSlotsButton.onClick.AddListener(delegate
			{
				OnRosterOpenHandler?.Invoke(this, UseSoldiersFacilityComponent.SlotType.Worker);
			});
		}

		/// <summary>
		/// The two level checks below are independent, so one facility can fill both the
		/// lower-level and the upper-level part of the cell.
		/// </summary>
		public void InitFacility(GeoPhoenixFacility facility, bool highlightRepair = false)
		{
			VisualsContainer.SetActive(value: true);
			FacilityActionButton.SetInteractable(isInteractable: true);
			RockBlockObject.SetActive(value: false);
			RepairFacilityImg.sprite = facility.ViewElementDef.LargeIcon;
			_isBuildable = facility != null;
			if (facility.IsLowerLevel || facility.IsBothLevels)
			{
				LowerLevelFacility = facility;
				BuildTunnelText.GetComponent<Localize>().SetTerm(BuildFacilityLocText.LocalizationKey);
				UpdateCorridorVisuals();
				// The empty slot stays visible only while no upper-level facility has been
				// assigned.
				EmptySlot.SetActive(Facility == null);
			}
			if (facility.IsUpperLevel)
			{
				// Facility is assigned first because RefreshFacilityState, SetupSoldiers and
				// UpdatePowerState all read it.
				Facility = facility;
				FacilityIcon.sprite = facility.ViewElementDef.SmallIcon;
				FacilityViewImg.sprite = facility.ViewElementDef.LargeIcon;
				FacilityName.GetComponent<Localize>().SetTerm(facility.ViewElementDef.DisplayName1.LocalizationKey);
				RefreshFacilityState();
				SetupSoldiers();
				UpdatePowerState();
				EmptySlot.SetActive(value: false);
			}
			// RepairHighlight is optional; Unity's bool conversion skips it when it is unassigned
			// or destroyed.
			if ((bool)RepairHighlight)
			{
				RepairHighlight.SetActive(highlightRepair);
			}
			// The data panel shows whenever an upper-level facility is set, including one kept
			// from an earlier call.
			FacilityDataContainer.SetActive(Facility != null);
		}

		/// <summary>
		/// Non-buildable cells keep their current visuals; an attached prefab is destroyed either
		/// way.
		/// </summary>
		public void UninitFacility()
		{
			if (_isBuildable)
			{
				InitEmptyBlock(buildable: true);
			}
			DetachPrefab();
		}

		/// <summary>
		/// Does nothing for cells without an upper-level facility.
		/// </summary>
		public void RefreshFacilityState()
		{
			if (Facility != null)
			{
				FunctionalityContainer.SetActive(Facility.State == GeoPhoenixFacility.FacilityState.Functioning);
				GeoFaction owner = Facility.PxBase.Site.Owner;
				bool underConstruction = Facility.State == GeoPhoenixFacility.FacilityState.UnderContstruction;
				bool isDamaged = Facility.IsDamaged;
				bool isRepairing = Facility.IsRepairing;
				// The repair button appears only for damaged facilities that are not already being
				// repaired.
				bool showRepairButton = isDamaged && !isRepairing;
				RepairBuildContainer.SetActive(isDamaged || underConstruction);
				RepairButton.gameObject.SetActive(showRepairButton);
				RepairStateImg.gameObject.SetActive(isRepairing);
				BuildStateImg.gameObject.SetActive(underConstruction);
				RepairBuildSlidingContainer.gameObject.SetActive(isDamaged || underConstruction);
				if (showRepairButton)
				{
					// Repair is clickable only when the base owner's wallet covers the full repair
					// cost.
					RepairButton.SetInteractable(owner.Wallet.HasResources(Facility.GetRepairCost()));
				}
				// fillFraction sets the sliding overlay's bottom offset as that fraction of the
				// info panel height; it stays 1 unless a case below changes it.
				float fillFraction = 1f;
				if (isDamaged)
				{
					fillFraction = Facility.HealthPercentage;
				}
				if (isRepairing)
				{
					float healthPercentage = Facility.HealthPercentage;
					float updatePercentage = Facility.GetUpdatePercentage();
					// Repair progress fills in the missing health. For example, health 0.4 with
					// update 0.5 gives 0.4 + 0.5 × 0.6 = 0.7.
					fillFraction = healthPercentage + updatePercentage * (1f - healthPercentage);
				}
				else if (underConstruction && Facility.Def.ConstructionTimeDays > 0f)
				{
					// Construction fills by the share of build time already used: 1.5 days left of
					// 6 gives 1 − 0.25 = 0.75. The positive-time check avoids dividing by zero,
					// and with zero time the earlier value is kept.
					fillFraction = 1f - (float)(Facility.GetTimeLeftToUpdate().TimeSpan.TotalDays / Facility.Def.ConstructionTimeDays);
				}
				RepairBuildSlidingContainer.offsetMin = new Vector2(RepairBuildSlidingContainer.offsetMin.x, fillFraction * FacilityInfoContainer.rect.height);
				bool workInProgress = isRepairing || underConstruction;
				RepairBuildText.enabled = workInProgress;
				// The term is set even when the text is disabled, and it is the construction term
				// unless a repair is running.
				RepairBuildText.GetComponent<Localize>().SetTerm(isRepairing ? UnderRepairLocText.LocalizationKey : UnderConstructionLocText.LocalizationKey);
				RepairBuildTimeText.enabled = workInProgress;
				RepairBuildAnimation.SetActive(workInProgress);
				RepairBuildAnimationCC.WarningActive = isRepairing;
				if (workInProgress)
				{
					RepairBuildTimeText.text = GetTimeToUpdate();
				}
			}
		}

		public void HideCorridors()
		{
			TunnelRight.gameObject.SetActive(value: false);
			TunnelLeft.gameObject.SetActive(value: false);
			TunnelTop.gameObject.SetActive(value: false);
			TunnelBottom.gameObject.SetActive(value: false);
		}

		public void SetCorridorsByDirection(IEnumerable<Vector2Int> directions)
		{
			HideCorridors();
			// The container shows for any non-empty sequence. Only the four unit directions turn
			// on a tunnel, and any other vector is ignored.
			TunnelContainer.gameObject.SetActive(directions.Count() > 0);
			foreach (Vector2Int direction in directions)
			{
				if (direction.x == 1 && direction.y == 0)
				{
					TunnelRight.gameObject.SetActive(value: true);
				}
				else if (direction.x == -1 && direction.y == 0)
				{
					TunnelLeft.gameObject.SetActive(value: true);
				}
				else if (direction.x == 0 && direction.y == 1)
				{
					TunnelTop.gameObject.SetActive(value: true);
				}
				else if (direction.x == 0 && direction.y == -1)
				{
					TunnelBottom.gameObject.SetActive(value: true);
				}
			}
		}

		public void UpdateCorridorVisuals()
		{
		}

		/// <summary>
		/// Only records the reference; DetachPrefab later destroys the prefab's GameObject.
		/// </summary>
		public void AttachFacilityPrefab(PhoenixFacilityController prefab)
		{
			AttachedFacilityPrefab = prefab;
		}

		public void DetachPrefab()
		{
			// Unity's overloaded == treats a destroyed object as equal to null.
			if (!(AttachedFacilityPrefab == null))
			{
				UnityEngine.Object.Destroy(AttachedFacilityPrefab.gameObject);
				AttachedFacilityPrefab = null;
			}
		}

		/// <summary>
		/// Clears both facility references so later refreshes and power updates see an empty cell.
		/// buildable decides whether the build prompt shows and whether the cell can be clicked.
		/// </summary>
		public void InitEmptyBlock(bool buildable)
		{
			Facility = null;
			LowerLevelFacility = null;
			FacilityDataContainer.SetActive(value: false);
			RockBlockObject.SetActive(value: false);
			EmptySlot.SetActive(value: true);
			_isBuildable = buildable;
			BuildTunnelText.enabled = buildable;
			BuildTunnelText.GetComponent<Localize>().SetTerm(BuildTunnelLocText.LocalizationKey);
			FacilityActionButton.SetInteractable(buildable);
			UpdateCorridorVisuals();
			// Corridors stay hidden until SetCorridorsByDirection is called again.
			HideCorridors();
		}

		public void InitRockBlock()
		{
			Facility = null;
			LowerLevelFacility = null;
			FacilityDataContainer.SetActive(value: false);
			RockBlockObject.SetActive(value: true);
			EmptySlot.SetActive(value: false);
			FacilityActionButton.SetInteractable(isInteractable: false);
			_isBuildable = false;
			UpdateCorridorVisuals();
			HideCorridors();
		}

		/// <summary>
		/// The slot buttons are first shown from the definition's slot counts. SetupUserSlots and
		/// SetupWorkerSlots then reset them from whether each slot list is non-empty.
		/// </summary>
		private void SetupSoldiers()
		{
			UseSoldiersFacilityComponent soldiersComponent = Facility.GetComponent<UseSoldiersFacilityComponent>();
			UserSlotsButton.gameObject.SetActive(soldiersComponent != null && soldiersComponent.Def.UserSlots > 0);
			WorkerSlotsButton.gameObject.SetActive(soldiersComponent != null && soldiersComponent.Def.WorkerSlots > 0);
			if (soldiersComponent != null)
			{
				SetupUserSlots(UnityUtil.GetEnumerator<GeoCharacter>(soldiersComponent.GetSoldierSlots(UseSoldiersFacilityComponent.SlotType.User)));
				SetupWorkerSlots(UnityUtil.GetEnumerator<GeoCharacter>(soldiersComponent.GetSoldierSlots(UseSoldiersFacilityComponent.SlotType.Worker)));
			}
		}

		private void SetupUserSlots(IEnumerable<GeoCharacter> characters)
		{
			UserSlotsButton.gameObject.SetActive(characters.Any());
			// There is one indicator per slot, and an empty slot is a null entry drawn in the
			// secondary colour. For example, slots [soldier, null] give two indicators, and the
			// second one uses the secondary colour.
			List<UIColorController> slotIndicators = UIUtil.EnsureActiveComponentsInContainer(UserSlotsContainer, UserSlotsPrefab, characters.Count()).ToList();
			for (int i = 0; i < slotIndicators.Count; i++)
			{
				UIColorController slotIndicator = slotIndicators[i];
				slotIndicator.UseSecondaryColor = characters.ElementAt(i) == null;
				slotIndicator.UpdateColor();
			}
		}

		private void SetupWorkerSlots(IEnumerable<GeoCharacter> characters)
		{
			WorkerSlotsButton.gameObject.SetActive(characters.Any());
			// Worker slots follow the same one-indicator-per-slot rule, with null slots in the
			// secondary colour.
			List<UIColorController> slotIndicators = UIUtil.EnsureActiveComponentsInContainer(WorkerSlotsContainer, WorkerSlotsPrefab, characters.Count()).ToList();
			for (int i = 0; i < slotIndicators.Count; i++)
			{
				UIColorController slotIndicator = slotIndicators[i];
				slotIndicator.UseSecondaryColor = characters.ElementAt(i) == null;
				slotIndicator.UpdateColor();
			}
		}

		private void TogglePower()
		{
			// Toggling needs a contained facility that can be powered, is functioning and allows
			// toggling; the owner's OnPowerToggle makes the actual change.
			if (!(ContainedFacility == null) && ContainedFacility.CanBePowered && ContainedFacility.State == GeoPhoenixFacility.FacilityState.Functioning && CanTogglePower)
			{
				OnPowerToggle?.Invoke(this);
			}
		}

		private void OnPowerStateChanged(GeoPhoenixFacility facility)
		{
			UpdatePowerState();
		}

		public void UpdatePowerState()
		{
			// The button shows only for facilities with a positive power cost while toggling is
			// allowed.
			bool showPowerButton = ContainedFacility != null && ContainedFacility.Def.PowerCost > 0 && CanTogglePower;
			PowerButton.gameObject.SetActive(showPowerButton);
			if (showPowerButton)
			{
				PowerText.text = ContainedFacility.Def.PowerCost.ToString();
				PowerButton.IsEnabled = true;
				// The selected state mirrors whether the contained facility is currently powered.
				PowerButton.IsSelected = ContainedFacility.IsPowered;
				PowerButton.ResetButtonAnimations();
			}
		}

		/// <summary>
		/// Up to one hour gives truncated minutes, under a day gives rounded-up hours, and anything
		/// longer gives rounded-up days. For example, 45.7 minutes gives "45m", exactly one hour
		/// gives "60m", 5.2 hours gives "6h" and 30 hours gives "2d".
		/// </summary>
		private string GetTimeToUpdate()
		{
			if (Facility == null)
			{
				return "";
			}
			TimeUnit timeLeftToUpdate = Facility.GetTimeLeftToUpdate();
			if (timeLeftToUpdate.TimeSpan.TotalHours <= 1.0)
			{
				return $"{(int)timeLeftToUpdate.TimeSpan.TotalMinutes}m";
			}
			if (timeLeftToUpdate.TimeSpan.TotalHours < 24.0)
			{
				return $"{Math.Ceiling(timeLeftToUpdate.TimeSpan.TotalHours)}h";
			}
			return $"{Math.Ceiling(timeLeftToUpdate.TimeSpan.TotalDays)}d";
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			OnEnterFacility?.Invoke(this, eventData);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			OnExitFacility?.Invoke(this, eventData);
		}
	}
}
