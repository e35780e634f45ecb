/*
 * Shows the details of the one haven site given at construction. Entering switches the UI layer
 * and input, fills the module from the context and the site, and gives it SwitchToPreviousState as
 * its close callback. Exiting clears that callback before deinitialising the module, so the module
 * keeps no link back to a state that has left.
 */
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    /// <summary>
    /// The details of one haven; the close button goes back to the previous state.
    /// </summary>
    public class UIStateHavenDetailsScreen : GeoscapeViewState
    {
        private readonly GeoSite _site;

        private UIModuleHavenDetailsScreen _havenDetailsModule => _geoscapeModules.HavenDetailsScreenModule;

        public UIStateHavenDetailsScreen(GeoSite site)
        {
            _site = site;
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("HavenDetails");
            Context.View.SetInputState("HavenDetails");
            Debug.Log("Geoscape UI State: UIStateHavenDetailsScreen");
            _havenDetailsModule.SetHavenDetails(Context, _site);
            _havenDetailsModule.CloseHavenDetails = SwitchToPreviousState;
        }

        protected override void ExitState()
        {
            base.ExitState();
            _havenDetailsModule.CloseHavenDetails = null;
            _havenDetailsModule.Deinit();
        }
    }
}
