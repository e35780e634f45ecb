/*
 * Geoscape UI state that shows one encounter in the site encounters module and stays until that
 * module reports the encounter finished. Entering switches the UI layer and input to modal ones,
 * gives the module the view context, subscribes FinishEncounter and then shows the event.
 * FinishEncounter unsubscribes and asks the view to finish the queried state, and ExitState
 * unsubscribes as well, so the handler does not stay attached however the state is left.
 */
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    /// <summary>
    /// Shows an encounter. The state is left when the encounter finishes, after a choice has been
    /// made.
    /// </summary>
    public class UIStateGeoscapeEvent : GeoscapeViewState
    {
        public GeoscapeEvent Event { get; private set; }

        /// <summary>
        /// Back input does not leave this state; only a finished encounter does.
        /// </summary>
        protected override bool ProcessBackToPreviousState => false;

        private UIModuleSiteEncounters _siteEncountersModule => _geoscapeModules.SiteEncountersModule;

        public UIStateGeoscapeEvent(GeoscapeEvent geoEvent)
        {
            Event = geoEvent;
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("SiteEncounters");
            Context.View.SetInputState("GeoModal");
            Debug.Log("Geoscape UI State: UIStateGeoscapeEvent");
            _siteEncountersModule.Context = Context;
            _siteEncountersModule.EncounterFinished += FinishEncounter;
            _siteEncountersModule.ShowEncounter(Event);
        }

        protected override void ExitState()
        {
            base.ExitState();
            _siteEncountersModule.EncounterFinished -= FinishEncounter;
        }

        public void FinishEncounter()
        {
            _siteEncountersModule.EncounterFinished -= FinishEncounter;
            Context.View.FinishQueriedState();
        }
    }
}
