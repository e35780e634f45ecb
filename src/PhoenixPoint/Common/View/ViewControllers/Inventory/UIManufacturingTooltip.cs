/*
 * Fills and shows a tooltip for a hovered manufacturable item, in one of two modes. InitTooltip
 * stores the Geoscape context and must run before ShowItem, because the manufacture mode reads the
 * viewer faction from that context. ShowItem activates the tooltip and fills the item panel and
 * icon from the item definition. It then either shows the item's scrap yield, or asks the faction
 * whether it can build the item and turns any failure reason into a localized warning.
 */
using UnityEngine;
using UnityEngine.UI;
using PhoenixPoint.Geoscape.View;
using PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase;
using PhoenixPoint.Geoscape.View.ViewControllers.Manufacturing;
using Base.UI;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Core;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
  public class UIManufacturingTooltip : UIItemTooltip
  {
    [Header("Hierarchy")]
    public RectTransform RootLayoutGroup;
    public UIInventoryTooltipItemPanel InfoPanel;
    public Image ItemIcon;
    [LinkableUIAsset]
    public Text WarningText;
    [LinkableUIAsset]
    public GameObject Tooltip_ScrapResourceContainer;
    [LinkableUIAsset]
    public GameObject Tooltip_ManufactureMessageContainer;
    [LinkableUIAsset]
    public ResourceIconContainer ScrapMaterials;
    [LinkableUIAsset]
    public ResourceIconContainer ScrapTech;
    /// <summary>
    /// Set by InitTooltip and read only when checking whether the viewer faction can manufacture
    /// the item.
    /// </summary>
    private GeoscapeViewContext _context;

    public void InitTooltip(GeoscapeViewContext context)
    {
      this.Init(context.Input);
      this._context = context;
      this.InfoPanel.Init();
    }

    public override void Uninit() => base.Uninit();

    /// <summary>
    /// When scrapInfo is true, the scrap container is shown and the manufacture message container
    /// is hidden; when false, the reverse. Either container may be unassigned, and is then skipped.
    /// </summary>
    public void ShowItem(IManufacturableUIElement hoveredItem, bool scrapInfo = false)
    {
      this.gameObject.SetActive(true);
      ItemDef itemDef = hoveredItem.ItemDef;
      if ((Object) this.Tooltip_ManufactureMessageContainer != (Object) null)
        this.Tooltip_ManufactureMessageContainer.SetActive(!scrapInfo);
      if ((Object) this.Tooltip_ScrapResourceContainer != (Object) null)
        this.Tooltip_ScrapResourceContainer.SetActive(scrapInfo);
      this.SetupPanel(itemDef, this.InfoPanel, false);
      this.ItemIcon.sprite = itemDef.GetDetailedImage();
      this.InfoPanel.LinkToData(this.GetItemData(itemDef, null), false);
      // Items already in the queue skip the manufacturability check, and their warning is hidden.
      if (scrapInfo)
      {
        // Only the Materials and Tech parts of the scrap price are displayed.
        this.ScrapMaterials.SetResource(itemDef.ScrapPrice.ByResourceType(ResourceType.Materials), true, false);
        this.ScrapTech.SetResource(itemDef.ScrapPrice.ByResourceType(ResourceType.Tech), true, false);
      }
      else if (!hoveredItem.IsInQueue)
        this.SetManufactureTooltipData(itemDef);
      else
        ((Behaviour) this.WarningText).enabled = false;
    }

    private void SetManufactureTooltipData(ItemDef hoveredItem)
    {
      // None means the faction can build the item. Any other value is mapped below to a
      // TooltipSettings localization key, which is set as the term on the warning text's Localize
      // component.
      ItemManufacturing.ManufactureFailureReason manufactureFailureReason = hoveredItem.CanManufacture(this._context.ViewerFaction);
      if (manufactureFailureReason == ItemManufacturing.ManufactureFailureReason.None)
      {
        ((Behaviour) this.WarningText).enabled = false;
      }
      else
      {
        ((Behaviour) this.WarningText).enabled = true;
        string str = "";
        switch (manufactureFailureReason)
        {
          case ItemManufacturing.ManufactureFailureReason.NotEnoughSpace:
            str = this.TooltipSettings.NotEnoughSpaceText.LocalizationKey;
            break;
          case ItemManufacturing.ManufactureFailureReason.NotEnoughResources:
            str = this.TooltipSettings.NotEnoughResourceText.LocalizationKey;
            break;
          case ItemManufacturing.ManufactureFailureReason.NotUnlocked:
            str = this.TooltipSettings.NotUnlockedText.LocalizationKey;
            break;
          case ItemManufacturing.ManufactureFailureReason.NotEnoughSpaceVehicleBay:
            str = this.TooltipSettings.NotEnoughSpaceVehicleText.LocalizationKey;
            break;
          case ItemManufacturing.ManufactureFailureReason.NotManufacturable:
            str = this.TooltipSettings.NotManufacturableText.LocalizationKey;
            break;
          // An unmapped reason is logged as an error, and SetTerm still runs with the initial
          // value of str.
          default:
            Debug.LogError((object) string.Format("Unknown ManufactureFailureReason encountered:{0}", (object) manufactureFailureReason));
            break;
        }
        ((Component) this.WarningText).GetComponent<I2.Loc.Localize>().SetTerm(str);
      }
    }

    public void Hide() => this.gameObject.SetActive(false);
  }
}
