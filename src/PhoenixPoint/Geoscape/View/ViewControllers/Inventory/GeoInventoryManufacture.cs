/*
 * Runs a manufacture dialog with one line for an item and an optional second line for its ammo.
 * Both lines report through ManufactureHandler, which re-raises OnItemManufactured and then
 * refreshes every visible line. Show decides whether the ammo line is active, and that state
 * controls whether it gets refreshed.
 */
using System.Linq;
using Base.Defs;
using Base.Serialization;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Items;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Inventory
{
    public class GeoInventoryManufacture : MonoBehaviour
    {
        public delegate void ItemManufacturedHandler(ItemDef item, ItemDef relativeItem);

        [LinkableUIAsset]
        public GeoInventoryItemManufacture ItemManufactureLine;

        [LinkableUIAsset]
        public GeoInventoryItemManufacture AmmoManufactureLine;

        [LinkableUIAsset]
        public Button CancelButton;

        public event ItemManufacturedHandler OnItemManufactured;

        public void Awake()
        {
            ItemManufactureLine.OnItemManufactured += ManufactureHandler;
            AmmoManufactureLine.OnItemManufactured += ManufactureHandler;
            CancelButton.onClick.AddListener(Hide);
        }

        public void Show(ItemDef item, Wallet wallet, ItemDef ammoItem)
        {
            // The main line gets no relative item. The ammo line below gets the main item as its
            // relative item, and that pairing comes back in the event.
            ItemManufactureLine.Show(item, wallet, null);
            if (ammoItem != null)
            {
                AmmoManufactureLine.Show(ammoItem, wallet, item);
            }
            else
            {
                // Hiding the line here makes ManufactureHandler skip refreshing it until a later
                // Show passes ammo.
                AmmoManufactureLine.gameObject.SetActive(value: false);
            }
            gameObject.SetActive(value: true);
        }

        private void ManufactureHandler(ItemDef item, ItemDef relativeItem)
        {
            this.OnItemManufactured?.Invoke(item, relativeItem);
            // The refresh runs after subscribers have handled the event, so whatever they change
            // is picked up in the redrawn lines.
            ItemManufactureLine.UpdateManufactureInfo();
            if (AmmoManufactureLine.gameObject.activeInHierarchy)
            {
                AmmoManufactureLine.UpdateManufactureInfo();
            }
        }

        public void Hide()
        {
            gameObject.SetActive(value: false);
        }

        private static int GetResourceAmount(ResourcePack resourcePack, ResourceType type)
        {
            return resourcePack.Values.FirstOrDefault((ResourceUnit p) => p.Type == type).RoundedValue;
        }
    }
}
