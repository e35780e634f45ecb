/*
 * Represents one character container as a selectable entry in an inventory location list.
 * SetContainer fills in the name, the count of non-vehicle characters, the image, the tooltip and,
 * for a GeoVehicle, its ID. It disables the entry when that count is zero. Selected and Disabled
 * mirror their values into Animator bools, and a click raises OnSelected only for an entry that is
 * neither selected nor disabled.
 */
using System.Linq;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Inventory
{
    public class GeoInventoryLocation : MonoBehaviour, IPointerClickHandler
    {
        public Text LocationName;
        public Text LocationCount;
        public Image Image;

        public Text LocationID;
        public UITooltipText Tooltip;

        public Animator Animator { get; private set; }

        public delegate void InteractHandler(GeoInventoryLocation slot);

        public event InteractHandler OnSelected;

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                // Animator is null before Awake or when there is no Animator component. The value
                // stays in the field and OnEnable applies it again.
                Animator?.SetBool("Selected", value);
            }
        }

        private bool _disabled;
        public bool Disabled
        {
            get => _disabled;
            set
            {
                _disabled = value;
                Animator?.SetBool("Disabled", value);
            }
        }

        private void Awake()
        {
            Animator = GetComponent<Animator>();
        }

        public void OnEnable()
        {
            // Pushes the stored flags again on enable, which covers values set before Awake
            // fetched the Animator or while the object was inactive.
            Animator?.SetBool("Selected", _selected);
            Animator?.SetBool("Disabled", _disabled);
        }

        private IGeoCharacterContainer _container;

        public void SetContainer(IGeoCharacterContainer container)
        {
            _container = container;
            // Vehicle-class characters are left out, so a container holding only vehicles shows 0
            // and becomes Disabled.
            var charsCount = _container.GetAllCharacters().Count(p => !p.ClassDef.IsVehicle);
            Disabled = charsCount <= 0;
            // Every UI reference here is optional, and null ones are skipped.
            if (LocationCount != null) LocationCount.text = charsCount.ToString();
            if (LocationName != null) LocationName.text = _container.Name;
            if (Image != null) Image.sprite = _container.Image;
            if (Tooltip != null) Tooltip.TipText = container.Name;

            var vehicle = container as GeoVehicle;
            // The ID label is shown only for vehicles and hidden for any other container, so a
            // reused entry does not keep an old vehicle ID.
            if(vehicle != null && LocationID != null)
            {
                LocationID.gameObject.SetActive(true);
                LocationID.text = vehicle.VehicleID.ToString();
            }
            else if (LocationID != null)
            {
                LocationID.gameObject.SetActive(false);
            }
            
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks on the current or an empty location are ignored. Selected is not set here;
            // whoever handles OnSelected changes it.
            if (Selected || Disabled) return;
            OnSelected?.Invoke(this);
        }
    }
}
