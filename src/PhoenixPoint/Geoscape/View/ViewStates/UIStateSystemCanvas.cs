/*
 * Keeps the view in a modal state while a system message box or the in-game loading curtain is up.
 * It returns to the previous state once the dialog is handled or the curtain closes, and Select
 * and Cancel do nothing here.
 */
using Base.Core;
using Base.UI;
using Base.UI.InGameLoadingScreen;
using Base.UI.MessageBox;
using System;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
  public class UIStateSystemCanvas : GeoscapeViewState
  {
    private MessageBox _messageBox;
    private InGameLoadingCurtain _ingameLoadingCurtain;

    protected override bool ProcessBackToPreviousState => false;

    public UIStateSystemCanvas()
    {
      // Both are fetched once, but their events are subscribed only between EnterState and
      // ExitState, so they switch state only while this one is active.
      this._messageBox = GameUtl.GetMessageBox();
      this._ingameLoadingCurtain = GameUtl.GetInGameLoadingCurtain();
    }

    protected override void EnterState()
    {
      this.Context.View.MainUILayer.SetActiveState("SystemCanvas");
      this.Context.View.SetInputState("GeoModal");
      this._messageBox.DialogHandled += new Action(this.OnDialogHandled);
      this._ingameLoadingCurtain.CloseCurtain += new Action(this.OnCurtainClosed);
    }

    protected override void ExitState()
    {
      this._messageBox.DialogHandled -= new Action(this.OnDialogHandled);
      this._ingameLoadingCurtain.CloseCurtain -= new Action(this.OnCurtainClosed);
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

    private void OnDialogHandled() => this.SwitchToPreviousState();

    private void OnCurtainClosed() => this.SwitchToPreviousState();
  }
}
