/*
 * Drives the scrap panel for a single inventory item. Show binds it to a slot, takes the stack's
 * count as the upper limit and starts the selection at one. The plus and minus buttons move the
 * selection within that range, and each change redraws the amount and the Materials and Tech
 * refund for it. The scrap button only raises OnItemScraped with the slot and the chosen amount,
 * so removing the items and paying the refund is left to subscribers. Awake has to run before any
 * clicks arrive, because it is where the three button listeners are attached.
 */
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using GameTagsTypes = PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Geoscape.Levels;
using Base.Defs;
using Base.Serialization;
using Base.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Inventory
{
    public class GeoInventoryItemScrap : MonoBehaviour
    {
        [Header("Menu elements")]
        [LinkableUIAsset]
        public Button ScrapButton;

        [LinkableUIAsset]
        public PhoenixGeneralButton IncreaseAmountButton;

        [LinkableUIAsset]
        public PhoenixGeneralButton DecreaseAmountButton;

        [LinkableUIAsset]
        public Image ItemImage;

        [LinkableUIAsset]
        public Image FactionOutlineNode;

        [LinkableUIAsset]
        public Text ItemName;

        [LinkableUIAsset]
        public Text ItemAmount;

        [LinkableUIAsset]
        public Text ItemMaterialsCost;

        [LinkableUIAsset]
        public Text ItemTechCost;

        private Wallet _wallet;

        private UIInventorySlot _slot;

        /// <summary>
        /// The stack count read when Show ran, used as the upper bound for the selection. Only Show
        /// sets it, so it stays unchanged after a scrap until Show is called again.
        /// </summary>
        private int _itemsRemainingAmount;

        /// <summary>
        /// The amount selected for scrapping. Show resets it to 1, the increase handler raises it
        /// only while it is below the stack count, and the decrease handler lowers it only while it
        /// is above 1.
        /// </summary>
        private int _scrappedItemsAmount;

        public event GeoInventoryScrap.ItemScrapHandler OnItemScraped;

        public void Awake()
        {
            ScrapButton.onClick.AddListener(ScrapHandler);
            IncreaseAmountButton.BaseButton.onClick.AddListener(IncreaseAmountHandler);
            DecreaseAmountButton.BaseButton.onClick.AddListener(DecreaseAmountHandler);
        }

        public void Show(UIInventorySlot slot, Wallet wallet)
        {
            gameObject.SetActive(value: true);
            _wallet = wallet;
            _slot = slot;
            ICommonItem item = _slot.Item;
            // A stack of 5 allows selections from 1 to 5. With a count of 0 the selection still
            // shows 1, and the increase button is switched off.
            _itemsRemainingAmount = item.CommonItemData.Count;
            _scrappedItemsAmount = 1;
            ItemImage.sprite = item.ItemDef.ViewElementDef.InventoryIcon;
            ItemName.GetComponent<Localize>().SetTerm(item.ItemDef.ViewElementDef.DisplayName1.LocalizationKey);
            FactionOutlineNode.sprite = item.ItemDef.ViewElementDef.InventoryIcon;
            // Takes the first non-null faction tag on the item definition. Items without one fall
            // back to a white outline on the next line.
            GameTagsTypes.FactionTagDef factionTagDef = item.ItemDef.Tags.OfType<GameTagsTypes.FactionTagDef>().FirstOrDefault((GameTagsTypes.FactionTagDef s) => s != null);
            Color factionOutlineNode = ((!(factionTagDef == null)) ? GeoFactionDef.GetFactionByTag(factionTagDef).GeoFactionViewDef.FactionColor : Color.white);
            FactionOutlineNode.color = factionOutlineNode;
            UpdateScrapInfo();
            gameObject.SetActive(value: true);
        }

        private void ScrapHandler()
        {
            // This only reports the choice. The panel is not hidden here and the selected amount
            // is not reset.
            this.OnItemScraped?.Invoke(_slot, _scrappedItemsAmount);
        }

        private void IncreaseAmountHandler()
        {
            // Uses the same bound that UpdateScrapInfo applies to the increase button, so the
            // count cannot go past the stack size.
            if (_itemsRemainingAmount > _scrappedItemsAmount)
            {
                _scrappedItemsAmount++;
                UpdateScrapInfo();
            }
        }

        private void DecreaseAmountHandler()
        {
            if (_scrappedItemsAmount > 1)
            {
                _scrappedItemsAmount--;
                UpdateScrapInfo();
            }
        }

        public void UpdateScrapInfo()
        {
            ItemAmount.text = _scrappedItemsAmount.ToString();
            // These mirror the handler guards, so each button is switched off at its limit and
            // switched back on once the amount moves away from it.
            IncreaseAmountButton.enabled = _itemsRemainingAmount > _scrappedItemsAmount;
            DecreaseAmountButton.enabled = _scrappedItemsAmount > 1;
            // The per-item price is multiplied before rounding, so the total is not a sum of
            // rounded per-item values. For example, a price of 12.4 times 3 is 37.2, which
            // displays as 37.
            ItemMaterialsCost.text = Mathf.RoundToInt(_slot.Item.ItemDef.ScrapPrice.ByResourceType(ResourceType.Materials).Value * _scrappedItemsAmount).ToString();
            ItemTechCost.text = Mathf.RoundToInt(_slot.Item.ItemDef.ScrapPrice.ByResourceType(ResourceType.Tech).Value * _scrappedItemsAmount).ToString();
        }

        public void Hide()
        {
            gameObject.SetActive(value: false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A right click closes the panel, and only while the panel is active in the hierarchy.
            if (eventData.button == PointerEventData.InputButton.Right && base.gameObject.activeInHierarchy)
            {
                Hide();
            }
        }
    }
}
