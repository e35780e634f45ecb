/*
 * Opens the Phoenix base vehicle-bay roster for one facility slot component, in ground-vehicle or
 * aircraft mode. EnterState sets up the base resource bar and section bar, closes any open
 * confirmation, and wires the assignment module's back and equipment events. It then initialises
 * that module with the component and the chosen context, and ExitState tears these steps down
 * again. Back returns to the previous state, while equipment pushes the soldier equipment screen
 * on top.
 */
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.View.ViewModules;
using System;


namespace PhoenixPoint.Geoscape.View.ViewStates
{
  public class UIStateVehicleBayAssignment : GeoscapeViewState
  {
    private VehicleSlotFacilityComponent _component;
    private GeoPhoenixBase _base;
    private GeoPhoenixFacility _selected;
    private UIStateVehicleBayAssignment.VehicleAssignmentType _assignmentType;
    private UIModuleBaseLayout _baseLayoutModule => this._geoscapeModules.BaseLayoutModule;

    private UIModuleInfoBar _resourcesModule => this._geoscapeModules.ResourcesModule;

    private UIModuleGeoSectionBar _sectionBarModule => this._geoscapeModules.GeoSectionBarModule;

    private UIModuleConfirmation _confirmationModule => this._geoscapeModules.ConfirmationModule;

    private UIModulePXBaseVehicleAssignment _vehicleAssignmentModule => this._geoscapeModules.VehicleAssignmentModule;

    public UIStateVehicleBayAssignment(
      VehicleSlotFacilityComponent component,
      UIStateVehicleBayAssignment.VehicleAssignmentType assignmentType)
    {
      this._component = component;
      // The selected facility comes from the component's context, and the base comes from the
      // component's own facility.
      this._selected = component.Context.Facility;
      this._base = component.Facility.PxBase;
      this._assignmentType = assignmentType;
    }

    protected override void EnterState()
    {
      base.EnterState();
      GeoPhoenixFacility geoPhoenixFacility = this._component.Context.Facility;
      this.Context.View.MainUILayer.SetActiveState("PXVehicleBayRoster");
      this.Context.View.SetInputState("PXBase");
      this._resourcesModule.Init(this.Context);
      this._resourcesModule.ShowPhoenixBasesOnlyResources();
      this._sectionBarModule.Init(this.Context, UIGeoSection.PhoenixBases);
      // The confirmation module may be absent, so it is closed only when present.
      if ((UnityEngine.Object) this._confirmationModule != (UnityEngine.Object) null)
        this._confirmationModule.Close();
      this._vehicleAssignmentModule.BackToSelectFacilityModule += new Action(this.SwitchToPreviousState);
      this._vehicleAssignmentModule.ToEquipment += new Action<GeoCharacter>(this.ToEquipmentScreen);
      // Only GroundVehicle opens the ground roster; any other value, Aicraft included, opens the
      // aircraft roster.
      if (this._assignmentType == UIStateVehicleBayAssignment.VehicleAssignmentType.GroundVehicle)
        this.OpenVehicleAssignment();
      else
        this.OpenAircraftAssignment();
      this._component.OnSlotChanged += new VehicleSlotFacilityComponent.SlotChanged(this.UpdateRoster);
      UnityEngine.Debug.Log("Geoscape UI State: PhoenixFacilityRosterAssignment");
    }

    public void UpdateRoster(int slotIndex, bool isGroundVehicle)
    {
    }

    public void OpenVehicleAssignment() => this._vehicleAssignmentModule.Init(this._component, UIModulePXBaseVehicleAssignment.VehicleRosterContext.GroundVehicle);

    public void OpenAircraftAssignment() => this._vehicleAssignmentModule.Init(this._component, UIModulePXBaseVehicleAssignment.VehicleRosterContext.Aircraft);

    protected override void ExitState()
    {
      this._resourcesModule.Done();
      this._vehicleAssignmentModule.BackToSelectFacilityModule -= new Action(this.SwitchToPreviousState);
      this._vehicleAssignmentModule.ToEquipment -= new Action<GeoCharacter>(this.ToEquipmentScreen);
      this._sectionBarModule.Deinit();
      if (this._component != null)
        this._component.OnSlotChanged -= new VehicleSlotFacilityComponent.SlotChanged(this.UpdateRoster);
      base.ExitState();
    }

    private void ToEquipmentScreen(GeoCharacter character)
    {
      // Vehicles get no equipment screen; the request is dropped for them.
      if (character.ClassDef.IsVehicle)
        return;
      // PushOnTop keeps this state underneath, so leaving the equipment screen comes back to this
      // roster.
      this.Context.View.ToEquipSoldierState(character, null, StateStackAction.PushOnTop);
    }

    /// <summary>
    /// Set once in the constructor and read only in EnterState.
    /// </summary>
    public enum VehicleAssignmentType
    {
      Aicraft,
      GroundVehicle,
    }
  }
}
