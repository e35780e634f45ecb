/*
 * Holds the home screen on the system canvas while a message box or the in-game loading curtain is
 * up, and returns to the previous state as soon as a dialog is handled or the curtain closes.
 */
using Base.UI.InGameLoadingScreen;
using Base.UI.MessageBox;

namespace PhoenixPoint.Home.View.ViewStates
{
    public class UIStateSystemCanvas : HomeScreenViewState
    {
        private MessageBox _messageBox;
        private InGameLoadingCurtain _ingameLoadingCurtain;

        protected override bool ProcessBackToPreviousState => false;

        public UIStateSystemCanvas() : base()
        {
            // Both are fetched once at construction and reused for subscribing and unsubscribing.
            _messageBox = Base.Core.GameUtl.GetMessageBox();
            _ingameLoadingCurtain = Base.Core.GameUtl.GetInGameLoadingCurtain();
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState(HomeScreenMainUILayerStates.SystemCanvas);
            Context.View.SetInputState(HomeScreenInputStates.Menu);

            _messageBox.DialogHandled += OnDialogHandled;

            _ingameLoadingCurtain.CloseCurtain += OnCurtainClosed;
        }

        protected override void ExitState()
        {
            // Unsubscribing stops a later dialog or curtain from switching state after this state
            // has exited.
            _messageBox.DialogHandled -= OnDialogHandled;

            _ingameLoadingCurtain.CloseCurtain -= OnCurtainClosed;
        }

        protected override void OnSelect()
        { }

        protected override void OnCancel()
        { }

        protected override void UpdateState()
        { }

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
