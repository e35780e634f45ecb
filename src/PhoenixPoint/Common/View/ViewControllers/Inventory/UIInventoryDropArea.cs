/*
 * Shows, for one item, what dropping it on this area would cost or return and whether the drop is
 * allowed, and passes left clicks on to subscribers. Callers set IsScrap and CanAcceptItem before
 * InitForItem, because it reads both to pick scrap or manufacture prices and one of three
 * manufacture prompts. Clicks go out through OnSelectedHandlers.
 */
using System;
using Base.Core;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
    public class UIInventoryDropArea : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
    {
        /// <summary>
        /// Both cost fields show RoundedValue of the Materials and Tech entries of the chosen
        /// price, so in scrap mode they show what scrapping returns and otherwise what building
        /// costs.
        /// </summary>
        public void InitForItem(ICommonItem item)
        {
            // In scrap mode ActionString is not written and keeps whatever text it last had.
            if (this.IsScrap)
            {
                this.MaterialsCost.Value.text = item.ItemDef.ScrapPrice.ByResourceType(ResourceType.Materials).RoundedValue.ToString();
                this.TechCost.Value.text = item.ItemDef.ScrapPrice.ByResourceType(ResourceType.Tech).RoundedValue.ToString();
            }
            else
            {
                this.MaterialsCost.Value.text = item.ItemDef.ManufacturePrice.ByResourceType(ResourceType.Materials).RoundedValue.ToString();
                this.TechCost.Value.text = item.ItemDef.ManufacturePrice.ByResourceType(ResourceType.Tech).RoundedValue.ToString();
                if (this.CanAcceptItem)
                {
                    this.ActionString.text = this.DragManufactureText.Localize(null);
                }
                else
                {
                    // When the area refuses the item, the tag tells the two refusal texts apart:
                    // an item without the shared manufacturable tag gets the can't-manufacture
                    // text, while a tagged one gets the research-needed text.
                    GameTagDef manufacturableTag = GameUtl.GameComponent<SharedData>().SharedGameTags.ManufacturableTag;
                    if (!item.ItemDef.Tags.Contains(manufacturableTag))
                    {
                        this.ActionString.text = this.CantManufactureText.Localize(null);
                    }
                    else
                    {
                        this.ActionString.text = this.ResearchNeededText.Localize(null);
                    }
                }
            }
            // The indicator follows CanAcceptItem in both scrap and manufacture mode.
            this.CompatabilityIndicator.SetActive(this.CanAcceptItem);
        }

        /// <summary>
        /// Only left clicks count; each OnSelectedHandlers entry is called with this area, in the
        /// list's order.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            this.OnSelectedHandlers.ForEach(delegate (UIInventoryDropArea.AreaEventHandler h)
            {
                h(this);
            });
        }

        [LinkableUIAsset]
        public ResourceIconContainer MaterialsCost;

        [LinkableUIAsset]
        public ResourceIconContainer TechCost;

        [LinkableUIAsset]
        public GameObject CompatabilityIndicator;

        [LinkableUIAsset]
        public Text ActionString;

        public LocalizedTextBind DragManufactureText;

        public LocalizedTextBind ResearchNeededText;

        public LocalizedTextBind CantManufactureText;

        public PrioritizedList<UIInventoryDropArea.InteractHandler> OnPointerEnteredHandlers = new PrioritizedList<UIInventoryDropArea.InteractHandler>();

        public PrioritizedList<UIInventoryDropArea.InteractHandler> OnPointerExitedHandlers = new PrioritizedList<UIInventoryDropArea.InteractHandler>();

        public PrioritizedList<UIInventoryDropArea.AreaEventHandler> OnSelectedHandlers = new PrioritizedList<UIInventoryDropArea.AreaEventHandler>();

        /// <summary>
        /// Defaults to true, so an area nobody configures treats every item as acceptable.
        /// </summary>
        [HideInInspector]
        public bool CanAcceptItem = true;

        [HideInInspector]
        public bool IsScrap;

        public delegate void InteractHandler(UIInventoryDropArea area);

        public delegate void AreaEventHandler(UIInventoryDropArea area);
    }
}
