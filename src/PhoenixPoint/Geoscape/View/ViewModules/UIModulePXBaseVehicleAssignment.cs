/*
 * Builds and refreshes a base's vehicle roster list, showing aircraft slots, ground vehicle slots
 * or both, depending on the roster context. Init stores the facility component, subscribes to its
 * slot-change event and builds the roster. Every slot change then rebuilds the whole roster.
 * Pointer events from the slots move one shared rollover highlight onto the hovered slot, and
 * scrolling keeps the highlight aligned with it. Uninit detaches from the component and from the
 * slots recorded by the last rebuild.
 */
using System.Linq;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModulePXBaseVehicleAssignment : Base.UI.UIModuleBehavior
    {
        [UnityEngine.HeaderAttribute("Linkable objects")]
        [Base.UI.LinkableUIAsset]
        public UnityEngine.Transform RosterList;
        [Base.UI.LinkableUIAsset]
        public PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase.AircraftRosterSlot AicraftItemPrefab;
        public PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase.GroundVehicleRosterSlot GroundVehicleItemPrefab;
        [Base.UI.LinkableUIAsset]
        public UnityEngine.RectTransform ItemRollOver;
        [Base.UI.LinkableUIAsset]
        public UnityEngine.RectTransform Header;
        [Base.UI.LinkableUIAsset]
        public UnityEngine.Canvas ItemRollOverCanvas;
        /// <summary>
        /// Source of the base data and of slot-change events; null after Uninit.
        /// </summary>
        private PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents.VehicleSlotFacilityComponent _component;
        private UIModulePXBaseVehicleAssignment.VehicleRosterContext _rosterContext;
        public event System.Action BackToSelectFacilityModule;
        public System.Action<PhoenixPoint.Geoscape.Entities.GeoCharacter> ToEquipment;
        public System.Collections.Generic.List<PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase.GroundVehicleRosterSlot> GroundVehicleSlots { get; private set; } = new System.Collections.Generic.List<PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase.GroundVehicleRosterSlot>();
        public System.Collections.Generic.List<PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase.AircraftRosterSlot> AircraftVehicleSlots { get; private set; } = new System.Collections.Generic.List<PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase.AircraftRosterSlot>();
        /// <summary>
        /// Slot currently under the pointer, or null when none is, so that OnScrollChanged knows
        /// what to follow.
        /// </summary>
        private UnityEngine.GameObject _hoverSlot;

        private void Awake()
        {
            // The module starts hidden until something activates it.
            gameObject.SetActive(false);
            // If no canvas was linked, it is taken from ItemRollOver and hidden; a linked canvas
            // keeps its current enabled state.
            if (ItemRollOverCanvas == null)
            {
                ItemRollOverCanvas = ItemRollOver.GetComponent<UnityEngine.Canvas>();
                ItemRollOverCanvas.enabled = false;
            }
        }

        public void Init(PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents.VehicleSlotFacilityComponent component, UIModulePXBaseVehicleAssignment.VehicleRosterContext rosterContext)
        {
            _component = component;
            _component.OnSlotChanged += OnSlotChanged;
            _rosterContext = rosterContext;
            // Builds the roster straight away, so the list is filled before any slot change
            // arrives.
            SetupRoster();
        }

        public void Uninit()
        {
            // Guards against Uninit being called without a prior Init, or being called twice.
            if (_component != null)
            {
                _component.OnSlotChanged -= OnSlotChanged;
            }
            _component = null;
            // Only the slots collected by the most recent SetupRoster are detached here.
            foreach (PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase.GroundVehicleRosterSlot slot in GroundVehicleSlots)
            {
                slot.OnPointerEntered -= OnSlotEntered;
                slot.OnPointerExited -= OnSlotExited;
            }
            foreach (PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase.AircraftRosterSlot slot in AircraftVehicleSlots)
            {
                slot.OnPointerEntered -= OnSlotEntered;
                slot.OnPointerExited -= OnSlotExited;
            }
        }

        public void ToPreviousState()
        {
            BackToSelectFacilityModule?.Invoke();
        }

        private void SetupRoster()
        {
            PhoenixPoint.Geoscape.Entities.Sites.GeoPhoenixBase pxBase = _component.Facility.PxBase;

            // Aircraft and All both show aircraft; GroundVehicle requests zero aircraft slots
            // instead.
            if (_rosterContext == UIModulePXBaseVehicleAssignment.VehicleRosterContext.Aircraft || _rosterContext == UIModulePXBaseVehicleAssignment.VehicleRosterContext.All)
            {
                int aircraftIndex = 0;
                // The slot count comes from VehiclesAtBase, while each callback takes the next
                // entry of pxBase.Site.Vehicles using aircraftIndex, which starts at 0 and
                // advances by one per call.
                Base.UI.UIUtil.EnsureActiveComponentsInContainer<PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase.AircraftRosterSlot>(RosterList, AicraftItemPrefab, pxBase.VehiclesAtBase.Count(), slot =>
                {
                    slot.Init(pxBase.Site.Vehicles.ElementAt(aircraftIndex), _component);
                    slot.OnPointerEntered += OnSlotEntered;
                    slot.OnPointerExited += OnSlotExited;
                    aircraftIndex++;
                });
            }
            else
            {
                Base.UI.UIUtil.EnsureActiveComponentsInContainer<PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase.AircraftRosterSlot>(RosterList, AicraftItemPrefab, 0);
            }

            if (_rosterContext == UIModulePXBaseVehicleAssignment.VehicleRosterContext.GroundVehicle || _rosterContext == UIModulePXBaseVehicleAssignment.VehicleRosterContext.All)
            {
                System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoCharacter> soldiers = pxBase.SoldiersInBase.ToList();
                System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoVehicle> vehiclesAtBase = pxBase.VehiclesAtBase.ToList();
                // Characters in the base whose class is a vehicle come first, followed by
                // vehicle-class characters aboard aircraft at the base. For example, two in the
                // base and one aboard an aircraft give three slots.
                System.Collections.Generic.List<PhoenixPoint.Geoscape.Entities.GeoCharacter> groundVehicles = soldiers.Where(character => character.ClassDef.IsVehicle).ToList();
                groundVehicles = groundVehicles
                    .Concat(vehiclesAtBase.SelectMany(vehicle => vehicle.Characters))
                    .Where(character => character.ClassDef.IsVehicle)
                    .ToList();

                int groundIndex = 0;
                // Each callback binds the next ground vehicle and passes ToEquipmentScreen, so the
                // slot can request the equipment view for its character.
                Base.UI.UIUtil.EnsureActiveComponentsInContainer<PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase.GroundVehicleRosterSlot>(RosterList, GroundVehicleItemPrefab, groundVehicles.Count, slot =>
                {
                    slot.Init(groundVehicles.ElementAt(groundIndex), _component, ToEquipmentScreen);
                    slot.OnPointerEntered += OnSlotEntered;
                    slot.OnPointerExited += OnSlotExited;
                    groundIndex++;
                });
            }
            else
            {
                Base.UI.UIUtil.EnsureActiveComponentsInContainer<PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase.GroundVehicleRosterSlot>(RosterList, GroundVehicleItemPrefab, 0);
            }

            // Refreshed from the child hierarchy after each rebuild, so Uninit detaches the
            // current slots. By Unity's default, only active children are collected.
            GroundVehicleSlots = GetComponentsInChildren<PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase.GroundVehicleRosterSlot>().ToList();
            AircraftVehicleSlots = GetComponentsInChildren<PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase.AircraftRosterSlot>().ToList();
        }

        /// <summary>
        /// Shows the highlight and snaps it to the entered slot's position.
        /// </summary>
        private void OnSlotEntered(UnityEngine.EventSystems.PointerEventData data, UnityEngine.GameObject container)
        {
            ItemRollOverCanvas.enabled = true;
            _hoverSlot = container;
            ItemRollOver.position = _hoverSlot.transform.position;
        }

        /// <summary>
        /// Scroll handler: the highlight is positioned in world space, so it has to be moved again
        /// while the list scrolls. A destroyed or null slot counts as false in Unity.
        /// </summary>
        public void OnScrollChanged(UnityEngine.Vector2 scroll)
        {
            if (_hoverSlot)
            {
                ItemRollOver.position = _hoverSlot.transform.position;
            }
        }

        private void OnSlotExited(UnityEngine.EventSystems.PointerEventData data, UnityEngine.GameObject container)
        {
            // Hides the highlight and clears the slot reference, so scrolling no longer moves it.
            ItemRollOverCanvas.enabled = false;
            _hoverSlot = null;
        }

        /// <summary>
        /// Both arguments are ignored, because the whole roster is rebuilt for any change.
        /// </summary>
        private void OnSlotChanged(int slotIndex, bool ground)
        {
            SetupRoster();
        }

        /// <summary>
        /// Relays a ground slot's request to whoever has set ToEquipment; nothing happens if it is
        /// unset.
        /// </summary>
        private void ToEquipmentScreen(PhoenixPoint.Geoscape.Entities.GeoCharacter character)
        {
            ToEquipment?.Invoke(character);
        }

        /// <summary>
        /// Selects which vehicle kinds SetupRoster shows; All shows both aircraft and ground
        /// vehicles.
        /// </summary>
        public enum VehicleRosterContext
        {
            GroundVehicle = 0,
            Aircraft = 1,
            All = 2
        }
    }
}
