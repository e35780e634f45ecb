/*
 * Drives the soldier, vehicle and alien tabs of the roster, enabling each tab from the viewer
 * faction's state and reporting tab clicks through one Action per tab. CheckAvailableTabs reads
 * the Phoenix faction to show or lock the alien tab and writes the containment usage text. It
 * enables the vehicle tab only when some character in a vehicle or a functioning site is a vehicle
 * or mutog. It also records whether alien containment is unlocked, which ShowFilterButtons reads,
 * so it must run first for the alien tab to appear. Selecting a tab, by click or through SetTab,
 * goes through TabbingController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
  public class UIModuleGeoRosterTabs : UIModuleBehavior
  {
    [LinkableUIAsset]
    public PhoenixGeneralButton SoldiersTab;
    [LinkableUIAsset]
    public PhoenixGeneralButton VehiclesTab;
    [LinkableUIAsset]
    public PhoenixGeneralButton AliensTab;
    [LinkableUIAsset]
    public Text AliensSpaceText;
    [LinkableUIAsset]
    public ButtonTabbingController TabbingController;
    [LinkableUIAsset]
    public LocalizedTextBind AlienContainmentTextKey;
    private bool _alienContainmentUnlocked;

    public Action SoldiersTabClicked;

    public Action VehiclesTabClicked;

    public Action AliensTabClicked;

    public Action BackToDeploymentClicked;

    /// <summary>
    /// Each tab's click first marks that tab as selected in TabbingController and then raises the
    /// matching Action, if one is set.
    /// </summary>
    private void Awake()
    {
      this.SoldiersTab.BaseButton.onClick.AddListener(OnSoldiersPointerClicked);
      this.VehiclesTab.BaseButton.onClick.AddListener(OnVehiclesPointerClicked);
      this.AliensTab.BaseButton.onClick.AddListener(OnAliensPointerClicked);
    }

    public void ResetTabs() => TabbingController.SelectedButton = null;

    public void CheckAvailableTabs(GeoscapeViewContext context)
    {
      GeoPhoenixFaction viewerFaction = context.ViewerFaction as GeoPhoenixFaction;
      this._alienContainmentUnlocked = viewerFaction.AlienContainmentUnlocked;
      // The alien tab is visible only once containment is unlocked, and clickable only when there
      // is at least one captured unit.
      this.AliensTab.gameObject.SetActive(this._alienContainmentUnlocked);
      this.AliensTab.SetInteractable(viewerFaction.CapturedUnits.Count > 0);
      // Shows the label followed by usage over capacity; for example, 3 used of 10 gives the label
      // followed by (3/10).
      AliensSpaceText.text = string.Format("{0} ({1}/{2})", AlienContainmentTextKey.Localize(), viewerFaction.ContaimentUsage, viewerFaction.ContaimentCapacity);
      List<IGeoCharacterContainer> characterContainerList = new List<IGeoCharacterContainer>();
      characterContainerList.AddRange(context.ViewerFaction.Vehicles);
      // Only sites in the Functioning state are searched, and they come after all of the faction's
      // vehicles.
      characterContainerList.AddRange(context.ViewerFaction.Sites.Where(s => s.State == PhoenixPoint.Common.Core.GeoSiteState.Functioning));
      bool hasVehicles = false;
      foreach (IGeoCharacterContainer characterContainer in characterContainerList)
      {
        foreach (GeoCharacter character in characterContainer.GetAllCharacters())
        {
          // The break ends only the scan of the current container. Once set, the flag stays true
          // for the rest of the loop.
          if (character.ClassDef.CheckIsVehicle() || character.ClassDef.CheckIsMutog())
          {
            hasVehicles = true;
            break;
          }
        }
      }
      VehiclesTab.SetInteractable(hasVehicles);
    }

    public void SetTab(PhoenixGeneralButton button) => TabbingController.SelectedButton = button;

    /// <summary>
    /// A filter mode with no case here leaves the selected tab unchanged.
    /// </summary>
    public void SetTab(GeoRosterFilterMode filterMode)
    {
      switch (filterMode)
      {
        case GeoRosterFilterMode.Soldiers:
          SetTab(this.SoldiersTab);
          break;
        case GeoRosterFilterMode.Vehicles:
          SetTab(this.VehiclesTab);
          break;
        case GeoRosterFilterMode.Aliens:
          SetTab(this.AliensTab);
          break;
      }
    }

    public void ShowFilterButtons(bool show)
    {
      this.SoldiersTab.gameObject.SetActive(show);
      this.VehiclesTab.gameObject.SetActive(show);
      this.AliensTab.gameObject.SetActive(show && this._alienContainmentUnlocked);
    }

    private void OnSoldiersPointerClicked()
    {
      TabbingController.SelectedButton = this.SoldiersTab;
      Action soldiersTabClicked = SoldiersTabClicked;
      if (soldiersTabClicked == null)
        return;
      soldiersTabClicked();
    }

    private void OnVehiclesPointerClicked()
    {
      TabbingController.SelectedButton = this.VehiclesTab;
      Action vehiclesTabClicked = VehiclesTabClicked;
      if (vehiclesTabClicked == null)
        return;
      vehiclesTabClicked();
    }

    private void OnAliensPointerClicked()
    {
      TabbingController.SelectedButton = this.AliensTab;
      Action aliensTabClicked = AliensTabClicked;
      if (aliensTabClicked == null)
        return;
      aliensTabClicked();
    }
  }
}
