/*
 * Shows the details of one built base facility and forwards its four buttons to Action fields that
 * the owner assigns. Awake wires each button to read its handler at click time, so handlers can be
 * set or replaced after Awake. Show must run before any click, because it stores the facility that
 * every refresh reads. Show then fills the occupied-slot indicators, decides which buttons are
 * usable, and sets the text, icon and power label. A power click runs its handler and then
 * re-reads the facility's power state to update the label.
 */
using System;
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase
{
	public class UIFacilityInfoPopup : MonoBehaviour
	{
		/// <summary>
		/// Read only inside Show, together with the facility's own CannotDemolish flag, so changing
		/// it affects the button only on the next Show.
		/// </summary>
		public bool CanDemolish { get; set; } = true;

		private void Awake()
		{
			// The label is refreshed even when no handler is set, and always after the handler, so
			// it shows the state the handler left behind.
			this.TogglePowerBtn.BaseButton.onClick.AddListener(delegate()
			{
				Action togglePowerHandler = this.TogglePowerHandler;
				if (togglePowerHandler != null)
				{
					togglePowerHandler();
				}
				this.RefreshPowerText();
			});
			this.RepairFacilityBtn.BaseButton.onClick.AddListener(delegate()
			{
				Action repairFacilityHandler = this.RepairFacilityHandler;
				if (repairFacilityHandler == null)
				{
					return;
				}
				repairFacilityHandler();
			});
			this.DemolishFacilityBtn.BaseButton.onClick.AddListener(delegate()
			{
				Action demolishFacilityHandler = this.DemolishFacilityHandler;
				if (demolishFacilityHandler == null)
				{
					return;
				}
				demolishFacilityHandler();
			});
			this.CloseBtn.BaseButton.onClick.AddListener(delegate()
			{
				Action closeInfoHandler = this.CloseInfoHandler;
				if (closeInfoHandler == null)
				{
					return;
				}
				closeInfoHandler();
			});
		}

		public void Show(GeoPhoenixFacility facility)
		{
			// A null facility leaves the popup in its previous state, whether hidden or showing
			// the last facility.
			if (facility == null)
			{
				return;
			}
			base.gameObject.SetActive(true);
			this._facility = facility;
			this.SetAssignmentSlots();
			// Both flags must allow it: with CanDemolish true and CannotDemolish true, the button
			// is disabled.
			this.DemolishFacilityBtn.SetInteractable(this.CanDemolish && !this._facility.CannotDemolish);
			this.RepairFacilityBtn.SetInteractable(this._facility.IsAvailableForRepair);
			// Toggling power needs a powerable facility that is not Damaged, Repairing, under construction or
			// Destroyed.
			this.TogglePowerBtn.SetInteractable(this._facility.CanBePowered && this._facility.State != GeoPhoenixFacility.FacilityState.Damaged && this._facility.State != GeoPhoenixFacility.FacilityState.Repairing && this._facility.State != GeoPhoenixFacility.FacilityState.UnderContstruction && this._facility.State != GeoPhoenixFacility.FacilityState.Destroyed);
			this.Title.GetComponent<Localize>().SetTerm(this._facility.ViewElementDef.DisplayName1?.LocalizationKey);
			this.Description.GetComponent<Localize>().SetTerm(this._facility.ViewElementDef.Description?.LocalizationKey);
			this.Icon.sprite = facility.Def.ViewElementDef.LargeIcon;
			// The cost comes from the definition, so it is the same figure whether or not the
			// facility is currently powered.
			this.PowerConsumptionText.text = this._facility.Def.PowerCost.ToString();
			this.RefreshPowerText();
		}

		private void RefreshPowerText()
		{
			// The label names the action the button would take: a powered facility gets the off
			// term, while an unpowered facility, or one that cannot be powered at all, gets the on
			// term.
			this.PowerOnOffText.GetComponent<Localize>().SetTerm((this._facility.CanBePowered && this._facility.IsPowered) ? this.PowerOffLocText.LocalizationKey : this.PowerOnLocText.LocalizationKey);
		}

		private void SetAssignmentSlots()
		{
			UseSoldiersFacilityComponent soldiersComponent = this._facility.GetComponent<UseSoldiersFacilityComponent>();
			// Occupied slots are capacity minus free slots, so a definition with 4 user slots and
			// 1 free slot yields 3. A facility with no soldier component yields 0 for both kinds.
			int usedUserSlots = (soldiersComponent == null) ? 0 : (soldiersComponent.Def.UserSlots - soldiersComponent.GetFreeSlots(UseSoldiersFacilityComponent.SlotType.User));
			int usedWorkerSlots = (soldiersComponent == null) ? 0 : (soldiersComponent.Def.WorkerSlots - soldiersComponent.GetFreeSlots(UseSoldiersFacilityComponent.SlotType.Worker));
			// Occupied counts are passed here, unlike the tooltip, which passes full capacity.
			UIUtil.EnsureActiveComponentsInContainer<UIColorController>(this.UserSlotsContainer, this.UserSlotPrefab, usedUserSlots);
			UIUtil.EnsureActiveComponentsInContainer<UIColorController>(this.WorkerContainer, this.WorkerSlotPrefab, usedWorkerSlots);
		}

		public void Hide()
		{
			base.gameObject.SetActive(false);
		}

		[Header("UI elements")]
		[LinkableUIAsset]
		public Text Title;

		[LinkableUIAsset]
		public Text Description;

		[LinkableUIAsset]
		public Image Icon;

		[LinkableUIAsset]
		public Transform UserSlotsContainer;

		[LinkableUIAsset]
		public Transform WorkerContainer;

		[LinkableUIAsset]
		public GameObject PowerConsumptionContainer;

		[Space]
		[LinkableUIAsset]
		public PhoenixGeneralButton TogglePowerBtn;

		[LinkableUIAsset]
		public PhoenixGeneralButton RepairFacilityBtn;

		[LinkableUIAsset]
		public PhoenixGeneralButton DemolishFacilityBtn;

		[LinkableUIAsset]
		public PhoenixGeneralButton CloseBtn;

		[LinkableUIAsset]
		public Text PowerConsumptionText;

		[LinkableUIAsset]
		public Text PowerOnOffText;

		[LinkableUIAsset]
		public LocalizedTextBind PowerOnLocText;

		[LinkableUIAsset]
		public LocalizedTextBind PowerOffLocText;

		[LinkableUIAsset]
		[Header("UI prefabs")]
		public UIColorController UserSlotPrefab;

		[LinkableUIAsset]
		public UIColorController WorkerSlotPrefab;

		/// <summary>
		/// Set by Show and read by RefreshPowerText and SetAssignmentSlots; it stays null until the
		/// first non-null Show.
		/// </summary>
		private GeoPhoenixFacility _facility;

		/// <summary>
		/// Each handler may be left null; a click then does nothing beyond the power-label refresh.
		/// </summary>
		public Action TogglePowerHandler;

		public Action DemolishFacilityHandler;

		public Action RepairFacilityHandler;

		public Action CloseInfoHandler;
	}
}
