/*
 * Fills the research detail tooltip for one research: its title, a state-dependent description,
 * benefits text and resource rewards, the first research cost as a requirement, and an icon. Init
 * runs these pieces in order and finally resets the scroll position. ShowDefault hides the
 * research content and shows the default icon instead. The Localize components for the description
 * and benefits are looked up on first use and kept in fields.
 */
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Research.Cost;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Research
{
    public class ResearchTooltip : MonoBehaviour
    {
        [Header("Linkable objects")]
        [LinkableUIAsset]
        public Text Title;

        [LinkableUIAsset]
        public Image Icon;

        [LinkableUIAsset]
        public Image Foreground;

        [LinkableUIAsset]
        public Text Description;

        [LinkableUIAsset]
        public Text Benefits;

        [LinkableUIAsset]
        public Sprite DefaultIcon;

        [LinkableUIAsset]
        public GameObject Content;

        [LinkableUIAsset]
        public GameObject BenefitsContainer;

        [LinkableUIAsset]
        public Text Requirements;

        [LinkableUIAsset]
        public UIColorController RequirementsTitle;

        [LinkableUIAsset]
        public GameObject RequirementsContainer;

        [LinkableUIAsset]
        public GameObject ResourceContainer;

        [LinkableUIAsset]
        public UIPhoenixpediaItemTooltip ItemTooltip;

        [LinkableUIAsset]
        public ResourceIconContainer TechReward;

        [LinkableUIAsset]
        public ResourceIconContainer MaterialReward;

        [LinkableUIAsset]
        public ResourceIconContainer SuppliesReward;

        [LinkableUIAsset]
        public ResourceIconContainer MutagenReward;

        [LinkableUIAsset]
        public VerticalScrollRectScroller Scroll;

        public Sprite ResearchCompleteDefaultImage;

        public Sprite ResearchDefaultBackgroundImage;

        /// <summary>
        /// Assigned by Init; DisplayBenefits and DisplayRequirements read it, so they only work
        /// after Init has set it.
        /// </summary>
        private ResearchElement _research;

        private Localize _locBenefits;

        private Localize _locDescription;

        public ResearchElement Research => _research;

        private void Awake()
        {
            Foreground.gameObject.SetActive(value: false);
        }

        public void Init(ResearchElement research)
        {
            Content.SetActive(value: true);
            // Clears the item tooltip before DisplayRequirements decides whether to show an item
            // again.
            ItemTooltip.Init(null);
            _research = research;
            ResearchViewElementDef viewElementDef = research.ResearchDef.ViewElementDef;
            Title.text = research.GetLocalizedName();
            if (_locDescription == null)
            {
                _locDescription = Base.Localization.LocalizationsTools.GetLocalizeComponent(Description.gameObject);
            }
            // The description term depends on the research's state; a null or empty key hides the
            // description object, but the term is still set.
            string localizationKey = viewElementDef.GetTextByState(research).LocalizationKey;
            Description.gameObject.SetActive(!string.IsNullOrEmpty(localizationKey));
            _locDescription.SetTerm(localizationKey);
            DisplayBenefits();
            DisplayRequirements();
            Icon.gameObject.SetActive(value: true);
            Foreground.gameObject.SetActive(value: false);
            // The icon is chosen in this order: the ResearchIconHACK asset when present; otherwise
            // the inventory icon drawn in Foreground over the default background; otherwise the
            // completed-research default image.
            if (viewElementDef.ResearchIconHACK.Asset == null)
            {
                if (viewElementDef.InventoryIcon != null)
                {
                    Icon.sprite = ResearchDefaultBackgroundImage;
                    Foreground.gameObject.SetActive(value: true);
                    Foreground.sprite = viewElementDef.InventoryIcon;
                }
                else
                {
                    Icon.sprite = ResearchCompleteDefaultImage;
                }
            }
            else
            {
                Icon.sprite = viewElementDef.ResearchIconHACK.Asset;
            }

            Scroll.ResetPosition();
        }

        private void DisplayBenefits()
        {
            ResearchViewElementDef viewElementDef = _research.ResearchDef.ViewElementDef;
            // Rewards appear only for research that is not yet completed and has a non-empty
            // resource pack.
            bool showRewards = !_research.IsCompleted && !_research.ResearchDef.Resources.IsEmpty;
            if (_locBenefits == null)
            {
                _locBenefits = Base.Localization.LocalizationsTools.GetLocalizeComponent(Benefits.gameObject);
            }
            // With an empty benefits key, the container stays visible only when rewards are shown
            // and the text is hidden. With a key, both the container and the text are shown.
            if (viewElementDef.BenefitsText.LocalizationKey == "")
            {
                BenefitsContainer.SetActive(showRewards);
                _locBenefits.gameObject.SetActive(value: false);
            }
            else
            {
                BenefitsContainer.SetActive(value: true);
                _locBenefits.gameObject.SetActive(value: true);
                _locBenefits.SetTerm(viewElementDef.BenefitsText?.LocalizationKey);
            }
            if (showRewards)
            {
                ResourceContainer.SetActive(value: true);
                // Each resource type has its own container, filled from the amount ByResourceType
                // picks for that type.
                TechReward.SetResource(_research.ResearchDef.Resources.ByResourceType(ResourceType.Tech), true, true);
                MaterialReward.SetResource(_research.ResearchDef.Resources.ByResourceType(ResourceType.Materials), true, true);
                SuppliesReward.SetResource(_research.ResearchDef.Resources.ByResourceType(ResourceType.Supplies), true, true);
                MutagenReward.SetResource(_research.ResearchDef.Resources.ByResourceType(ResourceType.Mutagen), true, true);
            }
            else
            {
                ResourceContainer.SetActive(value: false);
            }
        }

        private void DisplayRequirements()
        {
            ItemTooltip.gameObject.SetActive(value: false);
            // Requirements appear only for unlocked research with at least one cost, and only
            // Costs[0] is displayed. The title switches to its warning state when CanResearch is
            // false.
            if (_research.IsUnlocked && _research.Costs.Length != 0)
            {
                bool meetsRequirements = _research.CanResearch();
                RequirementsTitle.gameObject.SetActive(value: true);
                RequirementsTitle.SetWarningActive(!meetsRequirements, true);
                ResearchCost researchCost = _research.Costs[0];
                RequirementsContainer.SetActive(value: true);
                Requirements.text = researchCost.GetText(_research.Faction);
                // An item cost also shows the required item in the item tooltip.
                if (researchCost is ItemResearchCost itemResearchCost)
                {
                    ItemTooltip.gameObject.SetActive(value: true);
                    ItemTooltip.ShowItem(itemResearchCost.CostDef.ItemDef);
                }
            }
            else
            {
                RequirementsTitle.gameObject.SetActive(value: false);
                RequirementsContainer.SetActive(value: false);
            }
        }

        /// <summary>
        /// Only Content visibility and the icons change; Title, Description and _research keep
        /// their values from the last Init.
        /// </summary>
        public void ShowDefault()
        {
            Content.SetActive(value: false);
            Icon.sprite = DefaultIcon;
            Foreground.gameObject.SetActive(value: false);
        }
    }
}
