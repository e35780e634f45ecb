/*
 * Shows the pause and options screen over the geoscape. Entering only switches the UI layer and
 * input. PushState hooks the module's Close event and initialises it with the input, the current
 * game date and the camera, and PopState unhooks and deinitialises it. A Cancel press goes to the
 * module first and leaves the state only when the module does not handle it.
 */
using Base.Input;
using PhoenixPoint.Common.View.ViewModules;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    /// <summary>
    /// Pause and options screen; the pause module owns the menu and reports back through Close and
    /// its cancel handler.
    /// </summary>
    public class UIStateGeoscapeOptions : GeoscapeViewState
    {
        protected override bool ProcessBackToPreviousState => false;

        private UIModulePauseScreen _pauseScreenModule => _commonModules.PauseScreenModule;

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("OptionsScreen");
            Context.View.SetInputState("Options");
        }

        protected override void PushState()
        {
            // Removing before adding keeps a single subscription even if the state is pushed again
            // without being popped in between.
            _pauseScreenModule.Close -= SwitchToPreviousState;
            _pauseScreenModule.Close += SwitchToPreviousState;
            _pauseScreenModule.Init(Context.Input, Context.Level.Timing.Now.DateTime, string.Empty, Context.CameraDirector.Camera);
        }

        protected override void PopState()
        {
            base.PopState();
            _pauseScreenModule.Close -= SwitchToPreviousState;
            _pauseScreenModule.DeInit();
        }

        protected override bool OnInputEvent(InputEvent ev)
        {
            if (ev.Type == InputEventType.Pressed && ev.Name == "Cancel")
            {
                if (!_pauseScreenModule.OnCancelInputHandler())
                {
                    SwitchToPreviousState();
                }
                return true;
            }
            return false;
        }
    }
}
