/*
 * Shows a waiting screen with input turned off while a save or load coroutine runs on the game's
 * timing source. After a save finishes it returns to the previous state; after a load it stays in
 * this state.
 */
using Base.Core;
using System.Collections.Generic;

namespace PhoenixPoint.Tactical.View.ViewStates
{
    public class UIStateSaveLoad : TacticalViewState
    {
        protected IEnumerator<NextUpdate> _operation;

        protected bool _saving;

        public UIStateSaveLoad(bool saving, IEnumerator<NextUpdate> operation)
        {
            _saving = saving;
            _operation = operation;
        }

        protected override void EnterState()
        {
            base.Context.View.MainUILayer.SetActiveState("Waiting");
            base.Context.View.SetInputState("None");
            GameUtl.GameComponent<TimeSource>().Timing.Start(RunOperation());
        }

        protected IEnumerator<NextUpdate> RunOperation()
        {
            yield return Timing.Current.Call(_operation);
            if (_saving)
            {
                SwitchToPreviousState();
            }
        }
    }
}
