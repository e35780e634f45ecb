/*
 * Shows the waiting screen with input set to None. It runs the given load coroutine on the
 * game-wide TimeSource timing.
 */
using System.Collections.Generic;
using Base.Core;
using Base.UI;

namespace PhoenixPoint.Home.View.ViewStates;

public class UIStateHomeQuickLoad : HomeScreenViewState
{
    protected IEnumerator<NextUpdate> _operation;

    public UIStateHomeQuickLoad(IEnumerator<NextUpdate> operation)
    {
        _operation = operation;
    }

    protected override void EnterState()
    {
        Context.View.MainUILayer.SetActiveState("Waiting");
        Context.View.SetInputState("None");
        // The coroutine runs on the TimeSource timing, not the level's timing that UIStateInitial
        // uses.
        GameUtl.GameComponent<TimeSource>().Timing.Start(RunOperation());
    }

    protected IEnumerator<NextUpdate> RunOperation()
    {
        yield return Timing.Current.Call(_operation);
    }
}
