using System;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.HavenDetails
{
    /// <summary>
    /// One trade offer of a haven zone: what the haven wants and offers, and the button that
    /// accepts the trade. The button is usable only while the haven holds enough stock.
    /// </summary>
    public class HavenTradingEntryController : MonoBehaviour
    {
        public Action<HavenTradingEntry> AcceptTrading;

        public Image WantsIcon;

        public Text WantsQuantityText;

        public Image OffersIcon;

        public Text OffersQuantityText;

        public PhoenixGeneralButton TradeButton;

        public UITooltipText ErrorTooltip;

        private HavenTradingEntry _entry;

        private void Awake()
        {
            TradeButton.PointerClicked += OnTradeButtonClicked;
        }

        public void SetTradingEntry(ResourceViewElementDef wants, ResourceViewElementDef offers, GeoHaven haven, HavenTradingEntry entry)
        {
            _entry = entry;
            WantsIcon.sprite = wants.Visual;
            WantsQuantityText.text = entry.WantsQuantity.ToString();
            OffersIcon.sprite = offers.Visual;
            OffersQuantityText.text = entry.OfferQuantity.ToString();
            TradeButton.SetInteractable(entry.ResourceStock >= entry.OfferQuantity);
        }

        private void OnTradeButtonClicked()
        {
            AcceptTrading?.Invoke(_entry);
        }
    }
}
