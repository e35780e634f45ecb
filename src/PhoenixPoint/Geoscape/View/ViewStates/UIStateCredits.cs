/*
 * Plays the credits. Entering switches the UI layer, reuses the Phoenixpedia input state,
 * subscribes to the credits module's scroll-finished event and restarts the scroll. A finished
 * scroll returns to the previous state, and exiting unsubscribes.
 */
using PhoenixPoint.Common.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    public class UIStateCredits : GeoscapeViewState
    {
        private UIModuleCredits _creditsModule => Context.View.CommonModules.CreditsModule;

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("GeoCredits");
            Context.View.SetInputState("Phoenixpedia");
            _creditsModule.OnScrollFinished += CreditsModule_OnScrollFinished;
            _creditsModule.Restart();
        }

        protected override void ExitState()
        {
            // Without this, a later finished scroll would switch states again after this state has
            // exited.
            _creditsModule.OnScrollFinished -= CreditsModule_OnScrollFinished;
        }

        private void CreditsModule_OnScrollFinished()
        {
            SwitchToPreviousState();
        }
    }
}
