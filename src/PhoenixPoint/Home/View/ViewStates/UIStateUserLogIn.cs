/*
 * Keeps the home screen on a log-in view until a user is signed in and bound to a joystick.
 * PushState starts the WaitForUserSignIn coroutine on the level timing, and PopState stops it if
 * it is still running. Each frame the coroutine polls for a joystick the player used, gets its
 * user directly or through a platform sign-in request, and sets that user as current. A platform
 * user-change callback then sets the flag that ends the loop. A failed sign-in shows a modal
 * message before polling resumes.
 */
using Base.Core;
using Base.Input;
using Base.Platforms;
using Base.UI;
using Base.UI.MessageBox;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Home.View.ViewModules;
using System;
using System.Collections.Generic;
using static Base.Platforms.PlatformInput;
using Dbg = Base.Utils.Dbg;

namespace PhoenixPoint.Home.View.ViewStates
{
    public class UIStateUserLogIn : HomeScreenViewState
    {
        private Platform _platform;
        protected override bool ProcessBackToPreviousState => false;

        public Timing Timing => Context.Level.Timing;

        private UIModuleLoggedUser _loggedUserModule { get { return _homeScreenModules.LoggedUserModule; } }

        public UIStateUserLogIn(Platform platform)
        {
            _platform = platform;
        }

        /// <summary>
        /// Handle of the running sign-in coroutine; it is null when none is running, so PopState
        /// only stops a live one.
        /// </summary>
        IUpdateable _waitingForUserSignIn;

        protected override void PushState()
        {
            base.PushState();

            _waitingForUserSignIn = Timing.Start(WaitForUserSignIn());
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState(HomeScreenMainUILayerStates.UserLogin);
            Context.View.SetInputState(HomeScreenInputStates.None);

            UnityEngine.Debug.Log("HomeScreen UI State: User Log-in");

            _loggedUserModule.Init(_platform.RequireUserManagement(), _platform.GetCurrentUserJoystick()?.User);
        }

        protected override void ExitState()
        {
            _loggedUserModule.Done();
        }

        protected override void PopState()
        {
            if (_waitingForUserSignIn != null)
            {
                _waitingForUserSignIn.Stop();
                _waitingForUserSignIn = null;
            }

            base.PopState();
        }

        /// <summary>
        /// Runs through the handler registered in WaitForUserSignIn. It stores the new user in the
        /// view and writes through the shared ByRef flags, which ends the waiting loop at its next
        /// check.
        /// </summary>
        IEnumerator<NextUpdate> OnCurrentUserChanged(Platform.UserJoystickPair newUserJoystick,
            Platform.UserJoystickPair prevUserJoystick, ByRef<bool> signedIn, ByRef<bool> inRequest)
        {
            Context.View.SetUserData(newUserJoystick.User);

            signedIn.Value = true;
            inRequest.Value = false;
            yield break;
        }

        private IEnumerator<NextUpdate> WaitForUserSignIn()
        {
            _waitingForUserSignIn = Timing.CurrentUpdateable;

            // The ByRef boxes let OnCurrentUserChanged, a separate method, set flags that this
            // loop reads.
            ByRef<bool> signedIn = new ByRef<bool>(false);
            ByRef<bool> inRequest = new ByRef<bool>(false);

            Platform.UserChangingHandler handler = null;

            var signInFailed = false;

            while (!signedIn.Value)
            {
                // sign in failed, notify
                if(signInFailed)
                {
                    signInFailed = false;
                    var errorMessageBody = Context.View.GlobalUIStrings.MustBeSignedToProfile.Localize();
                    var messageBox = GameUtl.GetMessageBox();
                    yield return Timing.Current.Call(messageBox.ShowModalCrt(errorMessageBody, MessageBoxIcon.Information, MessageBoxButtons.OK, null), null);
                }

                PlatformInput.Joystick joystick = _platform.GetPlatformInput().GetJoystickInteracted();
                // Polling is skipped while a sign-in request is outstanding, so only one request
                // runs at a time.
                if (joystick != null && !inRequest.Value)
                {
                    UserData user = joystick.GetAssociatedUser();
                    // The joystick the player used is remapped to index 1 before sign-in.
                    if (joystick.JoystickIndex != 1)
                    {
                        joystick.RemapToJoystickIndex(1);
                    }

                    Action<UserData> onComplete = userData =>
                    {
                        // A null result clears the request flag, so on the next pass the failure
                        // message is shown and polling restarts.
                        if (userData == null)
                        {
                            signInFailed = true;
                            inRequest.Value = false;
                            Dbg.Diag.LogWarning("User RequestSignIn() failed to produce a user");
                        }
                        else
                        {
                            // The handler is created once and reused, so the removal after the
                            // loop gets the same instance.
                            handler = handler ?? new Platform.UserChangingHandler((newUserJoystick, prevUserJoystick) => OnCurrentUserChanged(newUserJoystick, prevUserJoystick, signedIn, inRequest));
                            _platform.AddCurrentUserChangingHandler(handler, 5000);

                            _platform.SetCurrentUserJoystick(userData, joystick);
                        }
                    };
                    inRequest.Value = true;
                    // A sign-in prompt is requested when the joystick has no user or the menu was
                    // entered with ForceUserSignIn; the reason is cleared so it forces only one
                    // prompt. Otherwise the existing user completes the request at once.
                    if (user == null || Context.View.MenuEnterReason == MenuEnterReason.ForceUserSignIn)
                    {
                        Context.View.MenuEnterReason = MenuEnterReason.None;

                        _platform.RequestSignIn(joystick, onComplete);
                    }
                    else
                    {
                        onComplete(user);
                    }
                }

                yield return NextUpdate.NextFrame;
            }

            _platform.RemoveCurrentUserChangingHandler(handler);
            Context.View.ResetViewState();

            // With no current pair the ?. gives null, not false, so no reconnect is requested.
            if (_platform.GetCurrentUserJoystick()?.Joystick.IsValid == false)
            {
                Dbg.Diag.LogMessage($"Joystick {_platform.GetCurrentUserJoystick()?.Joystick.JoystickIndex} is not valid after user sign in, requesting joystick reconnect");
                GameUtl.GameComponent<ResetGameOnUserChanged>().RequestJoystickReconnect();
            }

            _waitingForUserSignIn = null;
        }

        protected override bool OnInputEvent(InputEvent ev)
        {

            return false;
        }

        protected override void OnSelect()
        { }

        protected override void OnCancel()
        { }
    }
}
