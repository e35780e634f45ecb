/*
 * Drives the small button beside an inventory slot that either adds another copy of the slot's
 * item or adds ammunition for it. SetSideButtonState must run first: it stores the slot, equip
 * module and wallet, hooks the slot's item-changed event and the button's click and hover events,
 * and syncs with the current item at once. Each item change picks the definition to produce and
 * relabels the button, then UpdateTooltipAndState enables or disables it and writes a tooltip. A
 * click takes a copy from storage or manufactures one, then places it. StorageChanged only marks
 * the state dirty, so Update recomputes it once on the next frame.
 */
using System;
using System.Linq;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
	public class UIInventorySlotSideButton : MonoBehaviour
	{
		/// <summary>
		/// A side button that was never given a slot starts hidden; SetSideButtonState turns it
		/// back on.
		/// </summary>
		public void Awake()
		{
			if (this._owningSlot == null)
			{
				base.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// The enabled path reaches the parent module and wallet through UpdateTooltipAndState, so
		/// both are needed whenever buttonPossible is true.
		/// </summary>
		public void SetSideButtonState(bool buttonPossible, UIInventorySlot owningSlot, UIModuleSoldierEquip parentModule = null, Wallet wallet = null)
		{
			base.gameObject.SetActive(buttonPossible);
			this._parentModule = parentModule;
			this._buttonPossible = buttonPossible;
			this._wallet = wallet;
			this._owningSlot = owningSlot;
			if (this._buttonPossible)
			{
				this._button = base.GetComponent<PhoenixGeneralButton>();
				this._owningSlot.OnItemChangedHandlers.AddUnique(new UIInventorySlot.ItemChangedHandler(this.ItemChangedHandler), 0);
				// Removing the click handler before adding it keeps repeated calls from running
				// OnSideButtonPressed more than once per click.
				this._button.PointerClicked -= this.OnSideButtonPressed;
				this._button.PointerClicked += this.OnSideButtonPressed;
				this._button.PointerHover += this.PointerHover;
				// Syncs the label, target and tooltip with whatever the slot already holds, rather
				// than waiting for the next change event.
				this.ItemChangedHandler(this._owningSlot, null, this._owningSlot.Item);
				return;
			}
			this._owningSlot.OnItemChangedHandlers.Remove(new UIInventorySlot.ItemChangedHandler(this.ItemChangedHandler));
			this._button.PointerClicked -= this.OnSideButtonPressed;
			this._button.PointerHover -= this.PointerHover;
		}

		/// <summary>
		/// Several storage changes within one frame lead to a single refresh in Update.
		/// </summary>
		public void StorageChanged(UIInventorySlot slot)
		{
			this._storageChanged = true;
		}

		private void ItemChangedHandler(UIInventorySlot slot, ICommonItem oldItem, ICommonItem newItem)
		{
			this.UpdateItem(newItem);
		}

		private void UpdateItem(ICommonItem newItem)
		{
			if (!this._buttonPossible)
			{
				return;
			}
			if (newItem == null)
			{
				this._button.gameObject.SetActive(false);
				return;
			}
			this._button.gameObject.SetActive(true);
			this._itemToProduce = newItem.ItemDef;
			// Items with no ammo data produce another copy of themselves. Items with ammo data
			// produce their first compatible ammunition, so a weapon listing two magazine types
			// always gets the first one.
			if (newItem.CommonItemData.Ammo == null)
			{
				this.Label.text = this.Manufacture.Localize(null);
			}
			else
			{
				EquipmentDef equipmentDef = newItem.ItemDef as EquipmentDef;
				this._itemToProduce = equipmentDef.CompatibleAmmunition[0];
				this.Label.text = this.PlusAmmo.Localize(null);
			}
			this.UpdateTooltipAndState(newItem);
		}

		/// <summary>
		/// The checks run in a fixed order and the first match wins. A usable copy in storage
		/// enables the button even when manufacturing would be blocked. After that, the
		/// cannot-manufacture, takes-time and unaffordable cases disable it, and only an instant,
		/// affordable item gets the cost tooltip.
		/// </summary>
		private void UpdateTooltipAndState(ICommonItem newItem = null)
		{
			string tooltipText = null;
			if (this.GetAmmoSlot(newItem) != null)
			{
				this._button.SetEnabled(true);
				tooltipText = this.MoveFromStorageTooltip.Localize(null);
				tooltipText = tooltipText.Replace("{item}", this._itemToProduce.ViewElementDef.DisplayName2.Localize(null));
				this.SetTooltipText(tooltipText);
				return;
			}
			if (!this._parentModule.CanManufacture(this._itemToProduce))
			{
				this._button.SetEnabled(false);
				tooltipText = this.CantMactureTooltip.Localize(null);
				this.SetTooltipText(tooltipText);
				return;
			}
			// Any positive manufacture-points cost disables the button, so only items with zero
			// points cost can be produced from here.
			if (this._itemToProduce.ManufacturePointsCost > 0f)
			{
				this._button.SetEnabled(false);
				tooltipText = this.MactureTakesTimeTooltip.Localize(null);
				tooltipText = tooltipText.Replace("{item}", this._itemToProduce.ViewElementDef.DisplayName2.Localize(null));
				this.SetTooltipText(tooltipText);
				return;
			}
			if (!this._wallet.HasResources(this._itemToProduce.ManufacturePrice))
			{
				this._button.SetEnabled(false);
				tooltipText = this.UnaffordableTooltip.Localize(null);
				tooltipText = tooltipText.Replace("{item}", this._itemToProduce.ViewElementDef.DisplayName2.Localize(null));
				this.SetTooltipText(tooltipText);
				return;
			}
			this._button.SetEnabled(true);
			tooltipText = this.ManufactureCostMaterialsTooltip.Localize(null);
			// A positive tech cost switches to the template carrying both costs. For example, 20
			// materials and 5 tech fill {0} with 20 and {1} with 5, while a tech cost of 0 keeps
			// the materials-only template.
			if (this._itemToProduce.ManufactureTech > 0f)
			{
				tooltipText = this.ManufactureCostBothTooltip.Localize(null);
				tooltipText = tooltipText.Replace("{1}", this._itemToProduce.ManufactureTech.ToString());
			}
			tooltipText = tooltipText.Replace("{item}", this._itemToProduce.ViewElementDef.DisplayName1.Localize(null));
			tooltipText = tooltipText.Replace("{0}", this._itemToProduce.ManufactureMaterials.ToString());
			this.SetTooltipText(tooltipText);
		}

		private void OnSideButtonPressed()
		{
			// Clicks on an empty slot or a disabled button are ignored, so the checks in
			// UpdateTooltipAndState also gate the action.
			if (this._owningSlot.Empty || !this._buttonPossible)
			{
				return;
			}
			if (!this._button.IsEnabled)
			{
				return;
			}
			ICommonItem item = null;
			UIInventorySlot ammoSlot = this.GetAmmoSlot(null);
			if (ammoSlot != null)
			{
				// A stack of several gives up one unit and shrinks by one. A stack of one gives up
				// the whole item, and its storage slot is removed.
				if (ammoSlot.Item.CommonItemData.Count > 1)
				{
					item = ammoSlot.Item.GetSingleItem();
					ammoSlot.Item.CommonItemData.Subtract(item);
				}
				else
				{
					item = ammoSlot.Item;
					this._parentModule.StorageList.RemoveItem(item, ammoSlot);
				}
			}
			else
			{
				// Affordability is checked again here, so a wallet that fell short after the last
				// tooltip update produces nothing.
				if (!this._wallet.HasResources(this._itemToProduce.ManufacturePrice))
				{
					return;
				}
				item = this._parentModule.RequestItemManufacture(this._itemToProduce);
			}
			// When ammo is being produced and the slot's weapon is below its maximum charges, the
			// new unit goes into storage and is loaded straight into that weapon. The first
			// comparison fails for a copied item, so Ammo is not read for items that lack it.
			if (this._itemToProduce != this._owningSlot.Item.ItemDef && this._owningSlot.Item.CommonItemData.Ammo.CurrentCharges < this._owningSlot.Item.ItemDef.ChargesMax)
			{
				this._parentModule.StorageList.AddItem(item, null, null);
				this._parentModule.StorageList.TryLoadAmmo(this._owningSlot.Item, this._owningSlot, this._parentModule.StorageList);
			}
			else
			{
				// Otherwise the item goes to the first compatible soldier slot, stacking onto it
				// if it is occupied, and goes to storage when no such slot exists.
				UIInventorySlot targetSlot = this._parentModule.FindFirstCompatibleSlotOnSoldier(this._itemToProduce);
				if (targetSlot != null)
				{
					if (targetSlot.Empty)
					{
						targetSlot.ParentList.AddItem(item, targetSlot, null);
					}
					else
					{
						targetSlot.Item.CommonItemData.AddItem(item);
					}
				}
				else
				{
					this._parentModule.StorageList.AddItem(item, null, null);
				}
			}
			this.UpdateTooltipAndState(null);
		}

		/// <summary>
		/// Returns a storage slot holding the item to produce only when that item has somewhere to
		/// go, either to reload the slot's weapon or to a compatible soldier slot. Otherwise it
		/// returns null even if storage holds copies, which sends the click down the manufacture
		/// path. With several matching slots, the first in list order is used.
		/// </summary>
		private UIInventorySlot GetAmmoSlot(ICommonItem newItem = null)
		{
			bool hasPlaceForItem = false;
			ICommonItem slotItem = newItem ?? this._owningSlot.Item;
			if (this._itemToProduce != slotItem.ItemDef && slotItem.CommonItemData.Ammo.CurrentCharges < slotItem.ItemDef.ChargesMax)
			{
				hasPlaceForItem = true;
			}
			else if (this._parentModule.FindFirstCompatibleSlotOnSoldier(this._itemToProduce) != null)
			{
				hasPlaceForItem = true;
			}
			if (!hasPlaceForItem)
			{
				return null;
			}
			return this._parentModule.StorageList.Slots.Where((UIInventorySlot slot) => !slot.Empty && slot.Item.ItemDef == this._itemToProduce).FirstOrDefault<UIInventorySlot>();
		}

		private void PointerHover(bool hoverIn)
		{
			if (hoverIn)
			{
				this.Tooltip.OnMouseEnter();
				return;
			}
			this.Tooltip.OnMouseExit();
		}

		private void SetTooltipText(string tooltipText)
		{
			this.Tooltip.TipText = tooltipText;
			this.Tooltip.TipKey = null;
			this.Tooltip.UpdateText(tooltipText);
		}

		/// <summary>
		/// Consumes the flag set by StorageChanged; an empty owning slot clears the flag without
		/// refreshing.
		/// </summary>
		private void Update()
		{
			if (this._storageChanged)
			{
				this._storageChanged = false;
				if (this._owningSlot.Item != null)
				{
					this.UpdateTooltipAndState(this._owningSlot.Item);
				}
			}
		}

		[Base.UI.LinkableUIAsset]
		public Text Label;

		[Base.UI.LinkableUIAsset]
		public UITooltipText Tooltip;

		[HideInInspector]
		public UIInventoryList InventoryList;

		[Header("Button texts")]
		public Base.UI.LocalizedTextBind PlusAmmo;

		public Base.UI.LocalizedTextBind Manufacture;

		[Header("tooltip texts")]
		public Base.UI.LocalizedTextBind ManufactureCostMaterialsTooltip;

		public Base.UI.LocalizedTextBind ManufactureCostBothTooltip;

		public Base.UI.LocalizedTextBind CantMactureTooltip;

		public Base.UI.LocalizedTextBind MactureTakesTimeTooltip;

		public Base.UI.LocalizedTextBind UnaffordableTooltip;

		public Base.UI.LocalizedTextBind MoveFromStorageTooltip;

		private bool _buttonPossible;

		private UIInventorySlot _owningSlot;

		private PhoenixGeneralButton _button;

		private UIModuleSoldierEquip _parentModule;

		private Wallet _wallet;

		/// <summary>
		/// Either the slot item's own definition or the first ammunition definition it accepts, as
		/// set by UpdateItem.
		/// </summary>
		private ItemDef _itemToProduce;

		private bool _storageChanged;
	}
}
