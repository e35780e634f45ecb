/*
 * One selectable equipment slot. SetEquipment shows the item's large icon and name when it is the
 * selected one, shows its deselect icon otherwise, and can mark it as unusable. Clicks and pointer
 * enter/exit are passed on through the public delegates. A click passes the stored equipment and
 * the IncrementWeaponWheel flag.
 */
using System;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class EquipmentSelectionElement : MonoBehaviour
    {
        public Action<bool, GameObject> OnEquipmentHighlighted;
        public Action<Equipment, bool> OnEquipmentElementSelected;
        public bool IncrementWeaponWheel;

        public GameObject PassiveAbilitiesRoot;
        public Text WeaponNameText;
        private Equipment _equipment;

        private void Start()
        {
            // The click listener is added once at Start. A click reports the equipment from the
            // last SetEquipment call, which is null until then.
            GetComponent<Button>().onClick.AddListener(delegate { OnEquipmentSelected(); });
        }

        public void SetEquipment(Equipment equipment, bool isSelected, bool setDisabledStatus)
        {
            Image iconImage = GetComponent<Image>();
            // A null item hides the whole element and leaves the previously stored equipment in
            // place.
            if (equipment == null)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            // All child objects are hidden first, so each call re-enables only what applies now.
            // The name text is reactivated only for the selected item.
            if (transform.childCount > 0)
            {
                foreach (Transform item in transform)
                {
                    item.gameObject.SetActive(false);
                }
            }
            if (isSelected)
            {
                if (equipment != null)
                {
                    iconImage.sprite = equipment.EquipmentDef.ViewElementDef.LargeIcon;
                    WeaponNameText.gameObject.SetActive(true);
                    WeaponNameText.text = equipment.DisplayName;
                }
            }
            else
            {
                iconImage.sprite = equipment.EquipmentDef.ViewElementDef.DeselectIcon;
            }
            if (setDisabledStatus && equipment != null)
            {
                Transform child = transform.GetChild(0);
                // The first child serves as the unusable marker. It is shown when
                // HasEnoughHandsToUse fails or the item's health is zero.
                if (!equipment.HasEnoughHandsToUse() || equipment.GetHealth().Value == 0)
                {
                    child.gameObject.SetActive(true);
                }
            }
            _equipment = equipment;
        }

        /// <summary>
        /// Both pointer handlers report the highlight state as true or false, together with this
        /// element's GameObject.
        /// </summary>
        public void OnPointerEnter()
        {
            OnEquipmentHighlighted?.Invoke(arg1: true, gameObject);
        }

        public void OnPointerExit()
        {
            OnEquipmentHighlighted?.Invoke(arg1: false, gameObject);
        }

        private void OnEquipmentSelected()
        {
            OnEquipmentElementSelected?.Invoke(_equipment, arg2: IncrementWeaponWheel);
        }
    }
}
