/*
 * Shows one manufacturable item with its material and tech prices, the wallet's current amounts
 * and a count of presses since it was shown. Show binds the item, wallet and related item and
 * resets that count. Each button press raises OnItemManufactured with the item and the related
 * item, increments the count and refreshes the display. UpdateManufactureInfo reads the wallet
 * afresh each time, so the panel reflects resource changes only once it runs.
 */
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Items;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Inventory
{
    public class GeoInventoryItemManufacture : MonoBehaviour
    {
        [LinkableUIAsset]
        public Button ManufactureButton;
        [LinkableUIAsset]
        public Image ItemImage;
        [LinkableUIAsset]
        public Text ItemName;
        [LinkableUIAsset]
        public Text ItemProducedAmount;
        [LinkableUIAsset]
        public Text ItemMaterialsCost;
        [LinkableUIAsset]
        public Text ItemTechCost;

        [LinkableUIAsset]
        public Text AvailableMaterialsCost;
        [LinkableUIAsset]
        public Text AvailabmeTechCost;

        [LinkableUIAsset]
        public Text CannotBuildMessage;

        private Wallet _wallet;
        private ItemDef _item;
        private ItemDef _relativeItem;

        /// <summary>
        /// Counts button presses since the last Show, not items owned; Show resets it to zero.
        /// </summary>
        private int _itemsProducedAmount;

        public event GeoInventoryManufacture.ItemManufacturedHandler OnItemManufactured;

        public void Awake()
        {
            // The listener is added once here, so repeated Show calls do not stack click handlers.
            ManufactureButton.onClick.AddListener(ManufactureHandler);
        }

        public void Show(ItemDef item, Wallet wallet, ItemDef relativeItem)
        {
            gameObject.SetActive(true);
            _itemsProducedAmount = 0;
            _wallet = wallet;
            _item = item;
            _relativeItem = relativeItem;
            ItemImage.sprite = _item.ViewElementDef.InventoryIcon;
            ItemName.GetComponent<I2.Loc.Localize>().SetTerm(item.ViewElementDef.DisplayName1.LocalizationKey);
            ItemMaterialsCost.text = _item.ManufacturePrice.ByResourceType(ResourceType.Materials).RoundedValue
                .ToString();
            ItemTechCost.text = _item.ManufacturePrice.ByResourceType(ResourceType.Tech).RoundedValue.ToString();
            UpdateManufactureInfo();
            gameObject.SetActive(true);
        }

        private void ManufactureHandler()
        {
            // The event fires before the refresh below, so any change a subscriber makes to the
            // wallet shows up in the amounts and the button state.
            OnItemManufactured?.Invoke(_item, _relativeItem);
            _itemsProducedAmount++;
            UpdateManufactureInfo();
        }

        public void UpdateManufactureInfo()
        {
            ItemProducedAmount.text = _itemsProducedAmount.ToString();
            AvailableMaterialsCost.text = _wallet[ResourceType.Materials].RoundedValue.ToString();
            AvailabmeTechCost.text = _wallet[ResourceType.Tech].RoundedValue.ToString();

            // The button follows HasResources on the whole price, while the warnings below compare
            // rounded amounts per resource; these are separate checks.
            bool canManufacture = _wallet.HasResources(_item.ManufacturePrice);

            ManufactureButton.interactable = canManufacture;
            // Example: with 40 materials and a materials price of 50, the materials cost is
            // flagged whatever the tech amount is, and the tech cost is checked on its own.
            if (_wallet[ResourceType.Materials].RoundedValue <
                _item.ManufacturePrice.ByResourceType(ResourceType.Materials).RoundedValue)
            {
                ItemMaterialsCost.GetComponent<UIColorController>().SetWarningActive(true);
            }
            else
            {
                ItemMaterialsCost.GetComponent<UIColorController>().SetWarningActive(false);
            }

            if (_wallet[ResourceType.Tech].RoundedValue <
                _item.ManufacturePrice.ByResourceType(ResourceType.Tech).RoundedValue)
            {
                ItemTechCost.GetComponent<UIColorController>().SetWarningActive(true);
            }
            else
            {
                ItemTechCost.GetComponent<UIColorController>().SetWarningActive(false);
            }

            // The cannot-build message is visible exactly when the button is not interactable.
            CannotBuildMessage.gameObject.SetActive(!canManufacture);
        }
    }
}
