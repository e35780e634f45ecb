/*
 * Shows one ground vehicle, held as a GeoCharacter, as a roster row. A left click on the row
 * assigns the vehicle to a vehicle slot facility component or removes it from that component. Init
 * stores the vehicle and the component, can wire the roster button, and calls UpdateData, which
 * writes the name, the site name of the component's base, the assigned facility if there is one,
 * and health. Clicks call AssignGroundVehicle or UnassignGroundVehicle on the stored component and
 * then redraw. Hover events pass the event data and the game object on to listeners.
 */
using System;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Entities.Sites;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase
{
	public class GroundVehicleRosterSlot : UnityEngine.MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler, UnityEngine.EventSystems.IEventSystemHandler, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
	{
		public event GroundVehicleRosterSlot.InteractHandler OnPointerEntered;

		public event GroundVehicleRosterSlot.InteractHandler OnPointerExited;

		/// <summary>
		/// ToEquipment is optional; the listener reads Vehicle when the button is clicked.
		/// </summary>
		public void Init(GeoCharacter vehicle, VehicleSlotFacilityComponent component, Action<GeoCharacter> ToEquipment = null)
		{
			this.Vehicle = vehicle;
			this._component = component;
			// Clears listeners from earlier use of this row before any new one is added.
			this.ToRosterScreenBtn.onClick.RemoveAllListeners();
			if (ToEquipment != null)
			{
				this.ToRosterScreenBtn.onClick.AddListener(delegate()
				{
					ToEquipment.Invoke(this.Vehicle);
				});
			}
			this.UpdateData(vehicle);
		}

		private void SetAssigned(VehicleSlotFacilityComponent component)
		{
			if (component != null)
			{
				this.SubLocationText.enabled = true;
				this.SubLocationText.GetComponent<I2.Loc.Localize>().SetTerm(component.Facility.ViewElementDef.DisplayName1.LocalizationKey);
				return;
			}
			this.SubLocationText.enabled = false;
		}

		private void UpdateData(GeoCharacter vehicle)
		{
			this.Name.text = vehicle.DisplayName;
			// Always the site of the stored component's base, not where the vehicle is.
			this.LocationText.GetComponent<I2.Loc.Localize>().SetTerm(this._component.Context.Facility.PxBase.Site.SiteName.LocalizationKey);
			// Searches only Phoenix base sites of the owner that are Functioning. It stops at the
			// first base with a facility that reports the vehicle as assigned; otherwise the last
			// SetAssigned call hides the sub-location.
			foreach (GeoPhoenixBase geoPhoenixBase in from s in this._component.Context.Facility.PxBase.Site.Owner.Sites.Where((GeoSite s) => s.Type == GeoSiteType.PhoenixBase && s.State == GeoSiteState.Functioning)
			select s.GetComponent<GeoPhoenixBase>())
			{
				VehicleSlotFacilityComponent assignedSlot = (from p in geoPhoenixBase.Layout.QueryFacilitiesWithComponent<VehicleSlotFacilityComponent>(true)
					where p.IsAssigned(vehicle)
					select p).FirstOrDefault<VehicleSlotFacilityComponent>();
				this.SetAssigned(assignedSlot);
				if (assignedSlot != null)
				{
					break;
				}
			}
			// Health is shown as whole numbers, for example "80/120".
			this.UpdateStatBars(vehicle.Health.IntValue, vehicle.Health.IntMax);
		}

		private void UpdateStatBars(int currentHP, int maxHP)
		{
			this.HPBar.SetValue((float)currentHP, (float)maxHP);
			this.HPValue.text = string.Format("{0}/{1}", currentHP, maxHP);
		}

		/// <summary>
		/// Left clicks only. A failed AssignGroundVehicle leaves the row unchanged; an unassign
		/// always redraws.
		/// </summary>
		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (eventData.button != UnityEngine.EventSystems.PointerEventData.InputButton.Left)
			{
				return;
			}
			if (!this._component.IsAssigned(this.Vehicle))
			{
				if (this._component.AssignGroundVehicle(this.Vehicle))
				{
					this.UpdateData(this.Vehicle);
					return;
				}
			}
			else
			{
				this._component.UnassignGroundVehicle(this.Vehicle);
				this.UpdateData(this.Vehicle);
			}
		}

		public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
		{
			GroundVehicleRosterSlot.InteractHandler onPointerEntered = this.OnPointerEntered;
			if (onPointerEntered == null)
			{
				return;
			}
			onPointerEntered(eventData, base.gameObject);
		}

		public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
		{
			GroundVehicleRosterSlot.InteractHandler onPointerExited = this.OnPointerExited;
			if (onPointerExited == null)
			{
				return;
			}
			onPointerExited(eventData, base.gameObject);
		}

		public bool Selected { get; set; }

		/// <summary>
		/// Holds a GeoCharacter, and it is passed to both the assignment calls and the ToEquipment
		/// callback.
		/// </summary>
		public GeoCharacter Vehicle { get; set; }

		[LinkableUIAsset]
		public Text Name;

		[LinkableUIAsset]
		public Text LocationText;

		[LinkableUIAsset]
		public Text SubLocationText;

		[LinkableUIAsset]
		public Text StatusText;

		[LinkableUIAsset]
		public UIStatBar HPBar;

		[LinkableUIAsset]
		public Text HPValue;

		[LinkableUIAsset]
		public GameObject InBaseIndicator;

		[LinkableUIAsset]
		public GameObject InVehicleBayIndicator;

		[LinkableUIAsset]
		public Button ToRosterScreenBtn;

		public LocalizedTextBind RepairStatusText;

		public LocalizedTextBind ReadyStatusText;

		[LinkableUIAsset]
		public Image Backround;

		[LinkableUIAsset]
		public UIColorController BackgroundColorController;

		[LinkableUIAsset]
		public UIColorController NameColorController;

		[LinkableUIAsset]
		public RectTransform slotTransform;

		[LinkableUIAsset]
		public RectTransform RTransform;

		/// <summary>
		/// Slot component given to Init; all assignment changes go through it.
		/// </summary>
		private VehicleSlotFacilityComponent _component;

		/// <summary>
		/// Listeners receive the pointer data and this slot's game object.
		/// </summary>
		public delegate void InteractHandler(UnityEngine.EventSystems.PointerEventData data, UnityEngine.GameObject container);
	}
}
