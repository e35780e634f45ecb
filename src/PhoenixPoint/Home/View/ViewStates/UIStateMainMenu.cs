/*
 * Drives the home screen's main menu. On entry it switches the UI layer and input to menu mode,
 * fills in the build version, the main buttons and the logged-in user, and selects the home
 * camera. It also wires the button and new-game callbacks, which ExitState unwires. The load,
 * options and credits buttons clear the state stack and push their screen, while a new game pushes
 * the settings screen on top. A profile-switch input asks for confirmation and then requests a
 * game reset.
 */
using Base.Core;
using Base.Input;
using Base.Platforms;
using Base.UI;
using Base.UI.MessageBox;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Home.View.ViewModules;
using System;

namespace PhoenixPoint.Home.View.ViewStates
{
    public class UIStateMainMenu : HomeScreenViewState
    {
        private UIModuleBuildRevision _buildRevisionModule { get { return _homeScreenModules.BuildRevisionModule; } }
        private UIModuleMainMenuButtons _mainMenuButtonsModule{ get { return _homeScreenModules.MainMenuButtonsModule; } }
        private UIModuleLoggedUser _loggedUserModule { get { return _homeScreenModules.LoggedUserModule; } }
        private UIModuleNavigation _navigationModule { get { return _commonModules.NavigationModule; } }

        protected override bool ProcessBackToPreviousState => false;

        public UIStateMainMenu()
        { }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState(HomeScreenMainUILayerStates.MainMenu);
            Context.View.SetInputState(HomeScreenInputStates.Menu);

            UnityEngine.Debug.Log("HomeScreen UI State: MainMenu");

            _buildRevisionModule.SetRevisionNumber();

            var game = GameUtl.GameComponent<PlatformComponent>();
            Platform platform = game.Platform;

            // The cast assumes the current level was loaded with MenuLevelParams; any other params
            // type throws InvalidCastException.
            MenuLevelParams levelParams = (MenuLevelParams)GameUtl.CurrentLevel().LevelParams;
            _mainMenuButtonsModule.Init(platform, levelParams);

            // The ?. yields a null user when the platform has no current user-joystick pair; the
            // log-in screen passes RequireUserManagement() where this passes false.
            _loggedUserModule.Init(false, platform.GetCurrentUserJoystick()?.User);

            _navigationModule.SetVisibleButtons(NavigationButtons.ShowOptions);

            Context.CameraManager.Hint(Base.Cameras.CameraHint.SwitchCamera, "HomeScreenCamera");

            // Each AddListener has a matching RemoveListener in ExitState; without it, re-entering
            // the menu would stack duplicate listeners and one click would switch state several
            // times.
            _mainMenuButtonsModule.LoadGameButton.onClick.AddListener(OnLoadGameButtonClicked);
            _mainMenuButtonsModule.OptionsButton.onClick.AddListener(OnOptionsButtonClicked);
            _mainMenuButtonsModule.CreditsButton.onClick.AddListener(OnCreditsButtonClicked);

            _mainMenuButtonsModule.OnNewGeoscape += OnNewGeoscape;

            // Sets the initial button style from the current input type; OnInputEvent keeps it in
            // sync after that.
            _navigationModule.SwitchButtonInterfaces(Context.Input.InputType == InputType.Joystick);

        }

        protected override void ExitState()
        {
            _loggedUserModule.Done();

            _mainMenuButtonsModule.LoadGameButton.onClick.RemoveListener(OnLoadGameButtonClicked);
            _mainMenuButtonsModule.OptionsButton.onClick.RemoveListener(OnOptionsButtonClicked);
            _mainMenuButtonsModule.CreditsButton.onClick.RemoveListener(OnCreditsButtonClicked);
            _mainMenuButtonsModule.OnNewGeoscape -= OnNewGeoscape;
        }

        protected override bool OnInputEvent(InputEvent ev)
        {
            if (ev.Type == InputEventType.InputTypeChanged)
            {
                // When the input type changes the navigation buttons follow it, and for a joystick
                // the cursor is placed on the menu buttons holder.
                _navigationModule.SwitchButtonInterfaces(ev.InputType == InputType.Joystick);

                if (ev.InputType == InputType.Joystick)
                {
                    Context.View.ForceJoystickCursorToPosition(_mainMenuButtonsModule.NavigationHolder, true);
                }
            }

            if (ev.Type == InputEventType.Pressed && ev.Name == "HomeScreenSwitchProfile")
            {
                var game = GameUtl.GameComponent<PlatformComponent>();
                Platform platform = game.Platform;

                // Only platforms that require user management offer profile switching; on others
                // this input does nothing.
                if (platform.RequireUserManagement())
                {
                    string signOutMessage = Context.View.GlobalUIStrings.YouWillBeSignedOut.Localize();

                    GameUtl.GetMessageBox().ShowModal(signOutMessage, MessageBoxIcon.Question, MessageBoxButtons.OKCancel, SwitchProfileResultCallback);
                }

            }

            // Always returns false, so no event is reported as consumed.
            return false;
        }

        private void OnNewGeoscape(GeoscapeGameModeDef gameModeDef)
        {
            // Pushes on top rather than clearing the stack like the other buttons; the settings
            // screen's back action calls SwitchToPreviousState.
            SwitchToState(new UIStateNewGeoscapeGameSettings(gameModeDef), StateStackAction.PushOnTop);
        }

        private void SwitchProfileResultCallback(MessageBoxCallbackResult result)
        {
            if (result.DialogResult == MessageBoxResult.OK)
            {
                // Only OK triggers the reset. ForceUserSignIn is the MenuEnterReason that
                // UIStateUserLogIn checks to prompt for sign-in even when the joystick already has
                // a user.
                GameUtl.GameComponent<ResetGameOnUserChanged>().RequestGameReset(MenuEnterReason.ForceUserSignIn);
            }
        }

        protected override void OnSelect()
        {
        }

        protected override void OnCancel()
        { }

        private void OnLoadGameButtonClicked()
        {
            SwitchToState(new UIStateHomeLoadGame(), StateStackAction.ClearStackAndPush);
        }

        private void OnOptionsButtonClicked()
        {
            SwitchToState(new UIStateHomeOptions(), StateStackAction.ClearStackAndPush);
        }

        private void OnCreditsButtonClicked() 
        {
            SwitchToState(new UIStateCreditsHome(), StateStackAction.ClearStackAndPush);
        }

        protected override void UpdateState()
        {
            base.UpdateState();
        }
    }
}
