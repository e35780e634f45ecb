/*
 * Shows a modal geoscape dialog for choosing the site where an asset is deployed. Entering
 * switches the UI layer and input to modal mode, requests a game pause, routes the module's
 * OnDeployAtSite callback to DeployAtSite, and opens the dialog with the faction's sites.
 * DeployAtSite passes the chosen site, the bind's asset and its aircraft to the view. ExitState
 * undoes none of these steps.
 */
using System.Collections.Generic;
using Base.Cameras;
using Base.Input;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View.ViewControllers;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    public class UIStateAssetDeployment : GeoscapeViewState
    {
        private GeoDeployAssetFactionCharacterBind _deployBind;

        protected override bool ProcessBackToPreviousState => false;

        private UIModuleGeoAssetDeployment _geoAssetDeployment => _geoscapeModules.GeoAssetDeploymentModule;

        public GeoDeployAssetFactionCharacterBind DeployBind => _deployBind;
        /// <summary>
        /// Evaluated on each read, so the list always reflects the faction's current sites.
        /// </summary>
        public IEnumerable<GeoSite> DeploySites => _deployBind.Faction.Sites;

        public UIStateAssetDeployment(GeoDeployAssetFactionCharacterBind bind)
        {
            _deployBind = bind;
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("GeoAssetDeployment");
            Context.View.SetInputState("GeoModal");
            Context.View.RequestGamePause();
            Debug.Log("Geoscape UI State: GeoAssetDeployment");

            // Assignment replaces any handler set earlier, rather than adding to it.
            _geoAssetDeployment.OnDeployAtSite = DeployAtSite;
            
            _geoAssetDeployment.ShowDeployDialog(Context, _deployBind, DeploySites);
        }
        
        protected override void ExitState()
        {
        }

        public void DeployAtSite(GeoSite site)
        {
            Context.View.DeployAsset(site, _deployBind.Asset, _deployBind.Aircraft);
        }

        protected override bool OnInputEvent(InputEvent ev)
        {
            // Every input event is reported as not handled.
            var result = false;
            return result;
        }

        private void ToPreviousScreen()
        {
            SwitchToPreviousState();
        }
    }
}
