/*
 * Shows the geoscape log module: entering switches the UI layer and input, initialises the module
 * with the view context and hands it SwitchToPreviousState as its close handler. Exiting clears
 * that handler, so the module holds no link to a state that has left.
 */
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    /// <summary>
    /// The log of geoscape messages; closing it goes back to the previous state.
    /// </summary>
    public class UIStateGeoscapeLog : GeoscapeViewState
    {
        private UIModuleGeoscapeLog _logModule => _geoscapeModules.GeoscapeLog;

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("GeoscapeLog");
            Context.View.SetInputState("GeoscapeLog");
            Debug.Log("Geoscape UI State: UIStateGeoscapeLog");
            _logModule.Init(Context);
            _logModule.CloseEventHandler = SwitchToPreviousState;
        }

        protected override void ExitState()
        {
            base.ExitState();
            _logModule.CloseEventHandler = null;
        }
    }
}
