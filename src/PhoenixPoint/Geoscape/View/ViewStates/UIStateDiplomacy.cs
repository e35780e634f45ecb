/*
 * Shows the diplomacy screen. Entering initializes the module, subscribes to every section's
 * mission-clicked and accept events, sets up the section bar, records whether the game was paused
 * and then pauses it. Exiting unsubscribes and restores that recorded pause state. Clicking a
 * mission leaves the screen and chases its site on the globe. Accepting a request re-initializes
 * the module so its sections redraw.
 */
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    public class UIStateDiplomacy : GeoscapeViewState
    {
        private bool _wasPaused;

        private UIModuleDiplomacy _diplomacyModule => _geoscapeModules.DiplomacyModule;
        private UIModuleGeoSectionBar _sectionBarModule => _geoscapeModules.GeoSectionBarModule;
        
        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("DiplomacyScreen");
            Context.View.SetInputState("Diplomacy");
            Debug.Log("Geoscape UI State: UIStateDiplomacy");

            _diplomacyModule.Init(Context);
            foreach (var module in _diplomacyModule.Sections)
            {
                module.OnMissionClicked += LocateGeoSite;
                module.OnAcceptMissionClicked += AcceptMission;
            }
            
            _sectionBarModule.Init(Context, UIGeoSection.Diplomacy);

            // Recorded so that exit restores the earlier state. For example, a game that was
            // already paused stays paused afterwards.
            _wasPaused = Context.Level.Timing.Paused;
            Context.Level.Timing.Paused = true;
        }

        protected override void ExitState()
        {
            base.ExitState();
            foreach (var module in _diplomacyModule.Sections)
            {
                module.OnMissionClicked -= LocateGeoSite;
                module.OnAcceptMissionClicked -= AcceptMission;
            }
            _sectionBarModule.Deinit();
            Context.Level.Timing.Paused = _wasPaused;
        }

        private void LocateGeoSite(GeoSite site)
        {
            // Leaves the screen first, so the camera chase happens on the globe view.
            SwitchToPreviousState();
            Context.View.ChaseTarget(site, false);
        }

        private void AcceptMission(GeoFaction fromFaction)
        {
            fromFaction.Diplomacy.AcceptAggressionRequest(Context.ViewerFaction);
            // Init runs again so the sections reflect the accepted request.
            _diplomacyModule.Init(Context);
        }
    }
}
