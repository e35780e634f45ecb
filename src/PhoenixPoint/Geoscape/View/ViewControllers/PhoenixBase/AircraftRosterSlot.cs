/*
 * Shows one aircraft as a roster row, and a left click on the row assigns the aircraft to one
 * vehicle slot facility component or removes it from that component. Init stores the vehicle and
 * the component. It then calls UpdateData, which fills in the name, the current site, the first
 * facility across the owning faction's bases that reports the aircraft as assigned, a maintenance
 * bar and a repair or ready status. Clicks change the assignment through the stored component and
 * then redraw with UpdateData, so Init must run before any click. Hover enter and exit are passed
 * to listeners together with the slot's game object.
 */
using System.Linq;

namespace PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase
{
	public class AircraftRosterSlot : UnityEngine.MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler, UnityEngine.EventSystems.IEventSystemHandler, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
	{
		public event AircraftRosterSlot.InteractHandler OnPointerEntered;

		public event AircraftRosterSlot.InteractHandler OnPointerExited;

		/// <summary>
		/// Binds the row to an aircraft and to the slot component that clicks will assign it to;
		/// both are needed by OnPointerClick and UpdateData.
		/// </summary>
		public void Init(PhoenixPoint.Geoscape.Entities.GeoVehicle vehicle, PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents.VehicleSlotFacilityComponent component)
		{
			this.Vehicle = vehicle;
			this._component = component;
			// Removes listeners left over from an earlier use of this row; no listener is added
			// here.
			this.ToRosterScreenBtn.onClick.RemoveAllListeners();
			this.UpdateData(vehicle);
		}

		private void UpdateData(PhoenixPoint.Geoscape.Entities.GeoVehicle vehicle)
		{
			this.Name.text = vehicle.Name;
			this.LocationText.GetComponent<I2.Loc.Localize>().SetTerm(vehicle.CurrentSite.SiteName.LocalizationKey);
			// Walks the bases of the faction that owns the component's base. SetAssigned runs for
			// each base searched, so the sub-location ends up showing the first matching facility,
			// or hidden if no base has the aircraft assigned.
			foreach (PhoenixPoint.Geoscape.Entities.Sites.GeoPhoenixBase geoPhoenixBase in (this._component.Context.Facility.PxBase.Site.Owner as PhoenixPoint.Geoscape.Levels.Factions.GeoPhoenixFaction).Bases)
			{
				PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents.VehicleSlotFacilityComponent assignedSlot = (from p in geoPhoenixBase.Layout.QueryFacilitiesWithComponent<PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents.VehicleSlotFacilityComponent>(true)
					where p.IsAssigned(vehicle)
					select p).FirstOrDefault<PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents.VehicleSlotFacilityComponent>();
				this.SetAssigned(assignedSlot);
				if (assignedSlot != null)
				{
					break;
				}
			}
			// The bar is fed the missing points, MaxMaintenancePoints minus MaintenancePoints:
			// with 100 max and 70 current it shows 30/100.
			this.UpdateStatBars(vehicle.Stats.MaxMaintenancePoints - vehicle.Stats.MaintenancePoints, vehicle.Stats.MaxMaintenancePoints);
			this.StatusText.GetComponent<I2.Loc.Localize>().SetTerm(vehicle.IsRepairing ? this.RepairStatusText.LocalizationKey : this.ReadyStatusText.LocalizationKey);
		}

		/// <summary>
		/// Shows the display name of the facility that owns the given slot, or hides the
		/// sub-location text when the argument is null.
		/// </summary>
		private void SetAssigned(PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents.VehicleSlotFacilityComponent component)
		{
			if (component != null)
			{
				this.SubLocationText.enabled = true;
				this.SubLocationText.GetComponent<I2.Loc.Localize>().SetTerm(component.Facility.ViewElementDef.DisplayName1.LocalizationKey);
				return;
			}
			this.SubLocationText.enabled = false;
		}

		private void UpdateStatBars(float currentHP, float maxHP)
		{
			this.HPBar.SetValue(currentHP, maxHP);
			// Both values are rounded for display, so 29.6 out of 100 reads "30/100".
			this.HPValue.text = string.Format("{0}/{1}", UnityEngine.Mathf.RoundToInt(currentHP), UnityEngine.Mathf.RoundToInt(maxHP));
		}

		/// <summary>
		/// Left clicks only. An unassigned aircraft is redrawn only when AssignAircraft returns
		/// true; an assigned one is unassigned and always redrawn.
		/// </summary>
		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (eventData.button != UnityEngine.EventSystems.PointerEventData.InputButton.Left)
			{
				return;
			}
			if (!this._component.IsAssigned(this.Vehicle))
			{
				if (this._component.AssignAircraft(this.Vehicle))
				{
					this.UpdateData(this.Vehicle);
					return;
				}
			}
			else
			{
				this._component.UnassignAircraft(this.Vehicle);
				this.UpdateData(this.Vehicle);
			}
		}

		public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
		{
			// The event is read once into a local, so the null check and the call use the same
			// delegate.
			AircraftRosterSlot.InteractHandler onPointerEntered = this.OnPointerEntered;
			if (onPointerEntered == null)
			{
				return;
			}
			onPointerEntered(eventData, base.gameObject);
		}

		public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
		{
			AircraftRosterSlot.InteractHandler onPointerExited = this.OnPointerExited;
			if (onPointerExited == null)
			{
				return;
			}
			onPointerExited(eventData, base.gameObject);
		}

		public bool Selected { get; set; }

		public PhoenixPoint.Geoscape.Entities.GeoVehicle Vehicle { get; set; }

		[Base.UI.LinkableUIAsset]
		public UnityEngine.UI.Text Name;

		[Base.UI.LinkableUIAsset]
		public UnityEngine.UI.Text LocationText;

		[Base.UI.LinkableUIAsset]
		public UnityEngine.UI.Text SubLocationText;

		[Base.UI.LinkableUIAsset]
		public UnityEngine.UI.Text StatusText;

		[Base.UI.LinkableUIAsset]
		public UIStatBar HPBar;

		[Base.UI.LinkableUIAsset]
		public UnityEngine.UI.Text HPValue;

		[Base.UI.LinkableUIAsset]
		public UnityEngine.GameObject InBaseIndicator;

		[Base.UI.LinkableUIAsset]
		public UnityEngine.GameObject InVehicleBayIndicator;

		[Base.UI.LinkableUIAsset]
		public UnityEngine.UI.Button ToRosterScreenBtn;

		public Base.UI.LocalizedTextBind RepairStatusText;

		public Base.UI.LocalizedTextBind ReadyStatusText;

		[Base.UI.LinkableUIAsset]
		public UnityEngine.UI.Image Backround;

		[Base.UI.LinkableUIAsset]
		public Base.UI.UIColorController BackgroundColorController;

		[Base.UI.LinkableUIAsset]
		public Base.UI.UIColorController NameColorController;

		[Base.UI.LinkableUIAsset]
		public UnityEngine.RectTransform slotTransform;

		/// <summary>
		/// Slot component given to Init; all assign and unassign calls go through it.
		/// </summary>
		private PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents.VehicleSlotFacilityComponent _component;

		/// <summary>
		/// Listeners receive the pointer data and this slot's game object.
		/// </summary>
		public delegate void InteractHandler(UnityEngine.EventSystems.PointerEventData data, UnityEngine.GameObject container);
	}
}
