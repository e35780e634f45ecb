/*
 * Acts as the outer scrap dialog around a single GeoInventoryItemScrap line. Show hands the slot
 * and wallet to that line, then activates this object.
 */
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using Base;
using Base.Defs;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Serialization;
using Base.Serialization.General;
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Inventory
{
    public class GeoInventoryScrap : MonoBehaviour
    {
        /// <summary>
        /// The signature of the line's OnItemScraped event. It carries the slot and the amount the
        /// player selected.
        /// </summary>
        public delegate void ItemScrapHandler(UIInventorySlot slot, int scrapAmount);
        [LinkableUIAsset]
        public GeoInventoryItemScrap ItemScrapLine;

        [LinkableUIAsset]
        public Button CancelButton;

        public void Show(UIInventorySlot slot, Wallet wallet)
        {
            ItemScrapLine.Show(slot, wallet);
            gameObject.SetActive(value: true);
        }

        public void Hide()
        {
            // Only this object is deactivated here, and the line's own active flag is left as Show
            // set it.
            gameObject.SetActive(value: false);
        }
    }
}
