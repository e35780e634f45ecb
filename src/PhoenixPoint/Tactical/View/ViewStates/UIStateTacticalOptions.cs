/*
 * Runs the tactical pause and options screen. PushState links the module's Close event to a return
 * to the previous state. It then initialises the module with the input, the level's global time,
 * the location name and the camera. PopState deinitialises the module. Cancel presses go to the
 * module first, and they leave this state only when the module does not handle them.
 */
using Base.Core;
using Base.Input;
using Base.View;
using PhoenixPoint.Common.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Tactical.View.ViewStates
{
    public class UIStateTacticalOptions
        : TacticalViewState
    {
        protected override bool ProcessBackToPreviousState { get { return false; } }

        private UIModulePauseScreen _pauseScreenModule { get { return _commonModules.PauseScreenModule; } }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("OptionsScreen");
            Context.View.SetInputState("Options");
        }

        protected override void PushState()
        {
            // Removing before adding leaves exactly one subscription even if the state is pushed
            // again.
            _pauseScreenModule.Close -= SwitchToPreviousState;
            _pauseScreenModule.Close += SwitchToPreviousState;

            var lvlParams = GameUtl.CurrentLevel().LevelParams as Common.Levels.Params.TacticalGameParams;
            var gameTime = lvlParams.GlobalTime;
            var locationName = lvlParams.LocationName;

            _pauseScreenModule.Init(Context.Input, gameTime, locationName, Context.CameraDirector.Camera);

        }

        protected override void PopState()
        {
            base.PopState();
            _pauseScreenModule.DeInit();
        }

        protected override bool OnInputEvent(InputEvent ev)
        {
            if (ev.Type == InputEventType.Pressed 
                && ev.Name == "Cancel")
            {
                // False means the module had nothing of its own to close, so the cancel leaves the
                // options screen.
                if (_pauseScreenModule.OnCancelInputHandler() is false)
                {
                    SwitchToPreviousState();
                }

                // Cancel is consumed whether or not the state changed.
                return true;
            }

            return false;
        }
    }
}
