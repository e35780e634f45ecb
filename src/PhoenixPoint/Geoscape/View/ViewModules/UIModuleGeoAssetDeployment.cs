/*
 * Shows a dialog offering to deploy a newly available asset at one of several sites, with one
 * button per site taken from a fixed pool under BasesContainer. ShowDeployDialog builds the button
 * list on first use, sets the title and art from the bind, hides all buttons, then activates and
 * fills one per site in enumeration order. Button clicks come back through two handlers:
 * OnLocateSiteButtonClicked moves the view to the site, and OnDeployInBaseButtonClicked hands the
 * site to OnDeployAtSite.
 */
using System;
using System.Collections.Generic;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
  public class UIModuleGeoAssetDeployment : UIModuleBehavior
  {
    public Text DeployTitleText;
    public LocalizedTextBind NewAircraftAvailableTextKey;
    public LocalizedTextBind NewMutogAvailableTextKey;
    public LocalizedTextBind NewGroundVehicleAvailableTextKey;
    public GameObject BasesContainer;
    public Image Art;
    private GeoDeployAssetFactionCharacterBind _bind;
    private List<GeoDeployAssetBaseElementController> _baseButtons;
    private GeoscapeViewContext _context;

    public Action<GeoSite> OnDeployAtSite;

    /// <summary>
    /// Runs only on the first ShowDeployDialog, while _baseButtons is still null. Only direct
    /// children of BasesContainer that carry the controller become buttons, kept in transform
    /// order. Each one is subscribed here once, so later shows do not add the handlers again.
    /// </summary>
    private void InitDialog()
    {
      this._baseButtons = new List<GeoDeployAssetBaseElementController>();
      foreach (Component child in BasesContainer.transform)
      {
        GeoDeployAssetBaseElementController baseElement = child.GetComponent<GeoDeployAssetBaseElementController>();
        if (baseElement != null)
          _baseButtons.Add(baseElement);
      }
      foreach (GeoDeployAssetBaseElementController baseButton in this._baseButtons)
      {
        baseButton.LocateSiteClicked += OnLocateSiteButtonClicked;
        baseButton.DeployInBaseClicked += OnDeployInBaseButtonClicked;
      }
    }

    public void ShowDeployDialog(GeoscapeViewContext context, GeoDeployAssetFactionCharacterBind bind, IEnumerable<GeoSite> sites)
    {
      if (_baseButtons == null)
        InitDialog();
      _context = context;
      _bind = bind;
      // A null Asset selects the aircraft title. A character asset that is neither mutog nor
      // vehicle leaves the title text as it was from the previous show.
      if (_bind.Asset == null)
        DeployTitleText.text = NewAircraftAvailableTextKey.Localize();
      else if (_bind.Asset.ClassDef.CheckIsMutog())
        DeployTitleText.text = NewMutogAvailableTextKey.Localize();
      else if (_bind.Asset.ClassDef.CheckIsVehicle())
        DeployTitleText.text = NewGroundVehicleAvailableTextKey.Localize();
      Art.enabled = _bind.RelatedItemDef != null;
      if (_bind.RelatedItemDef != null)
        Art.sprite = _bind.RelatedItemDef.ViewElementDef.InventoryIcon;
      // Buttons are hidden first so that a site list shorter than the last one leaves no stale
      // buttons visible. For example, with 3 sites, buttons 0 to 2 are shown and the rest stay
      // hidden.
      foreach (Component baseButton in this._baseButtons)
        baseButton.gameObject.SetActive(false);
      int index = 0;
      foreach (GeoSite site in sites)
      {
        _baseButtons[index].gameObject.SetActive(true);
        SetBaseButtonElement(_baseButtons[index], site, _bind);
        ++index;
      }
    }

    private void SetBaseButtonElement(
      GeoDeployAssetBaseElementController element,
      GeoSite site,
      GeoDeployAssetFactionCharacterBind bind)
    {
      element.Site = site;
      GeoPhoenixBase phoenixBase = site.GetComponent<GeoPhoenixBase>();
      element.BaseLabelText.text = phoenixBase.Site.LocalizedSiteName ?? "";
      element.DeployInBaseButton.SetInteractable(true);
    }

    private void OnLocateSiteButtonClicked(GeoSite site) => _context.View.ChaseTarget(site, false);

    private void OnDeployInBaseButtonClicked(GeoSite site)
    {
      Action<GeoSite> deployAtSite = OnDeployAtSite;
      if (deployAtSite == null)
        return;
      deployAtSite(site);
    }
  }
}
