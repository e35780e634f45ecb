/*
 * Shows a waiting screen with input turned off while a given save or load coroutine runs on the
 * game TimeSource, and returns to the previous state only after a save.
 */
using System.Collections.Generic;
using Base.Core;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
  public class UIStateSaveLoad : GeoscapeViewState
  {
    private IEnumerator<NextUpdate> _operation;
    private bool _saving;

    public UIStateSaveLoad(bool saving, IEnumerator<NextUpdate> operation)
    {
      this._saving = saving;
      this._operation = operation;
    }

    protected override void EnterState()
    {
      this.Context.View.MainUILayer.SetActiveState("Waiting");
      this.Context.View.SetInputState("None");
      GameUtl.GameComponent<TimeSource>().Timing.Start(this.RunOperation(), null);
    }

    protected IEnumerator<NextUpdate> RunOperation()
    {
      // Waits for the whole operation to finish; after a load this state stays active.
      yield return Timing.Current.Call(this._operation, null);
      if (this._saving)
        this.SwitchToPreviousState();
    }
  }
}
