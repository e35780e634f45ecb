/*
 * Provides a hover overlay that follows whichever inventory slot the pointer is over. On Awake it
 * finds the parent UIModuleSoldierEquip and subscribes to every list's slot-count event. As slots
 * are added or removed, it attaches or detaches its pointer enter and exit handlers on them.
 * Entering a compatible slot records it, shows the canvas and moves the overlay onto it. Update
 * keeps the overlay on that slot, and exiting clears it and hides the canvas.
 */
using PhoenixPoint.Common.View.ViewModules;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
    public class UIInventoryRollover : MonoBehaviour
    {
        private Canvas _canvas;
        public UIModuleSoldierEquip SoldierEquipModule { get; private set; }

        public void Awake()
        {
            SoldierEquipModule = GetComponentInParent<UIModuleSoldierEquip>();
            _canvas = GetComponent<Canvas>();

            // Awake needs SoldierEquipModule and its lists to exist, so this object must be placed
            // under a UIModuleSoldierEquip.
            foreach (UIInventoryList list in SoldierEquipModule.AllLists)
            {
                list.OnSlotCountChanged += ListSlotCountChanged;
            }
        }

        private void OnEnable()
        {
            // The canvas starts hidden each time the object is enabled, so it only becomes visible
            // after a slot-entered callback.
            _canvas.enabled = false;
        }

        private UIInventorySlot _hoveredSlot = null;

        private void Update()
        {
            if (_hoveredSlot != null)
            {
                this.transform.position = _hoveredSlot.transform.position;
            }
        }

        /// <summary>
        /// The added flag decides the direction: true hooks the hover handlers on every slot in
        /// delta, false unhooks them.
        /// </summary>
        private void ListSlotCountChanged(IEnumerable<UIInventorySlot> delta, bool added)
        {
            foreach (UIInventorySlot slot in delta)
            {
                if (added)
                {
                    slot.OnPointerEnteredHandlers.AddUnique(SlotEnteredHandler, 0);
                    slot.OnPointerExitedHandlers.AddUnique(SlotExitedHandler, 0);
                }
                else
                {
                    slot.OnPointerEnteredHandlers.Remove(SlotEnteredHandler);
                    slot.OnPointerExitedHandlers.Remove(SlotExitedHandler);
                }
            }
        }

        private void SlotEnteredHandler(UIInventorySlot slot)
        {
            // Incompatible slots, including slots whose event handlers are turned off, never show
            // the overlay, and the previously hovered slot is left unchanged.
            if (slot.Incompatible)
            {
                return;
            }

            _hoveredSlot = slot;
            _canvas.enabled = true;
            this.transform.position = _hoveredSlot.transform.position;
        }

        private void SlotExitedHandler(UIInventorySlot slot)
        {
            // The overlay is cleared on any exit, without checking that the exited slot is the one
            // recorded.
            _hoveredSlot = null;
            _canvas.enabled = false;
        }

        private bool _hasSelected => (SoldierEquipModule.SelectedSlot != null);
    }
}
