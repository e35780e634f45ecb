/*
 * Ties this inventory slot to LinkedSlot, whose item provides the addon slot that this one
 * accepts. When the linked item changes, the handler retargets this slot's filter and provider and
 * enables or disables it; an item already here that no longer fits is taken out and handed to
 * DropContainer on the next Update.
 */
using System.Linq;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using UnityEngine;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
    [RequireComponent(typeof(UIInventorySlot))]
    public class UIInventoryLink : MonoBehaviour
    {
        public UIInventorySlot UIInventorySlot { get; private set; }

        /// <summary>
        /// The first slot provided by the linked slot's item, or null when the linked slot is
        /// empty.
        /// </summary>
        private AddonSlotDef _linkedSlotItemSlot
        {
            get
            {
                ICommonItem item = this.LinkedSlot.Item;
                if (item == null)
                {
                    return null;
                }
                return item.ItemDef.ProvidedSlots.FirstOrDefault<global::PhoenixPoint.Common.Entities.Addons.AddonDef.ProvidedSlotBind>().ProvidedSlot;
            }
        }

        private void Update()
        {
            if (this._drop == null)
            {
                return;
            }
            // The item is added a frame after removal, outside the item-changed callback that
            // removed it; _drop is then cleared so the item is added once.
            this.DropContainer.AddItem(this._drop, null, null);
            this._drop = null;
        }

        private void Awake()
        {
            this.UIInventorySlot = base.GetComponent<UIInventorySlot>();
            if (this.LinkedSlot != null)
            {
                // Registered at priority 0; AddUnique keeps the handler from being added twice.
                this.LinkedSlot.OnItemChangedHandlers.AddUnique(new UIInventorySlot.ItemChangedHandler(this.ItemChangedHandler), 0);
            }
        }

        private void OnEnable()
        {
            // Without a linked slot, or with a linked item that provides no slot, this slot stays
            // disabled.
            this.UIInventorySlot.Disabled = (this.LinkedSlot == null || this._linkedSlotItemSlot == null);
        }

        private void ItemChangedHandler(UIInventorySlot slot, ICommonItem oldItem, ICommonItem newItem)
        {
            AddonSlotDef addonSlotDef = (newItem != null) ? newItem.ItemDef.ProvidedSlots.FirstOrDefault<global::PhoenixPoint.Common.Entities.Addons.AddonDef.ProvidedSlotBind>().ProvidedSlot : null;
            this.UIInventorySlot.Filter = addonSlotDef;
            this.UIInventorySlot.SlotProvider = (newItem != null) ? newItem.ItemDef : null;
            this.UIInventorySlot.Disabled = (addonSlotDef == null);
            // When inactive or empty only the filter and disabled state change. Example: swapping
            // the linked item for one whose provided slot rejects the current addon moves that
            // addon into _drop.
            if (!base.isActiveAndEnabled || this.UIInventorySlot.Empty)
            {
                return;
            }
            if (!this.UIInventorySlot.CanAcceptItem(this.UIInventorySlot.Item.ItemDef))
            {
                this._drop = this.UIInventorySlot.Item;
                this.UIInventorySlot.Item = null;
            }
        }

        public UIInventorySlot LinkedSlot;

        public UIInventoryList DropContainer;

        private ICommonItem _drop;
    }
}
