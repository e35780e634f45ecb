/*
 * Shows the system canvas and returns to the previous state when the shared message box reports a
 * handled dialog or the in-game loading curtain closes. Both handlers are attached in EnterState
 * and removed in ExitState, so only an entered instance reacts to them.
 */
using Base.UI;
using Base.Core;
using Base.UI.InGameLoadingScreen;
using Base.UI.MessageBox;

namespace PhoenixPoint.Tactical.View.ViewStates
{
    public class UIStateSystemCanvas
        : TacticalViewState
    {
        private MessageBox _messageBox;

        protected override bool ProcessBackToPreviousState { get { return false; } }

        private InGameLoadingCurtain _ingameLoadingCurtain;


        public UIStateSystemCanvas() : base()
        {
            // The message box and curtain are fetched once, at construction, and reused on every
            // enter and exit.
            _messageBox = GameUtl.GetMessageBox();
            _ingameLoadingCurtain = GameUtl.GetInGameLoadingCurtain();
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("SystemCanvas");
            Context.View.SetInputState("Options");
            _messageBox.DialogHandled += OnDialogHandled;
            _ingameLoadingCurtain.CloseCurtain += OnCurtainClosed;
        }

        protected override void ExitState()
        {
            // Without this detach, a later dialog or curtain close would still call
            // SwitchToPreviousState on an instance that is no longer active.
            _messageBox.DialogHandled -= OnDialogHandled;
            _ingameLoadingCurtain.CloseCurtain -= OnCurtainClosed;
        }

        protected override void OnSelect()
        {
        }

        protected override void OnCancel()
        {
        }

        protected override void UpdateState()
        {
        }

        private void OnDialogHandled()
        {
            SwitchToPreviousState();
        }

        private void OnCurtainClosed()
        {
            SwitchToPreviousState();
        }
    }
}
