/*
 * Blocks input while abilities resolve and the map updates, then picks the next state. Each update
 * does nothing while the camera director is busy. Once waiting ends, a game over switches to the
 * level-finished state. Otherwise the stack is cleared to a fresh initial state, unless the
 * optional handler returns true.
 */
using Base.UI;
using System;

namespace PhoenixPoint.Tactical.View.ViewStates
{
    public class UIStateWaiting : TacticalViewState
    {
        public UIStateWaiting(Func<bool> onFinishedWaitingHandler = null)
        {
            _onFinishedWaitingHandler = onFinishedWaitingHandler;
        }

        public override bool HandlesGameOver { get { return true; } }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("Waiting");
            Context.View.SetInputState("Waiting");
        }

        protected override void UpdateState()
        {
            // A busy camera also postpones the game-over check.
            if (Context.CameraDirector.Busy)
            {
                return;
            }

            if (!Context.View.IsWaitingForActiveAbilitiesAndMapUpdate())
            {
                if (Context.LevelController.IsGameOver)
                {
                    SwitchToState(Context.LevelController.View.GetLevelFinishedViewState(), StateStackAction.ClearStackAndPush);
                    // The stack has already been cleared to the level-finished state before the
                    // camera is force-reset.
                    Context.CameraDirector.ForcedReset(true);
                }
                else
                {
                    // True from the handler skips the default switch; false or no handler falls
                    // back to UIStateInitial.
                    if (_onFinishedWaitingHandler is null || !_onFinishedWaitingHandler())
                    {
                        SwitchToState(new UIStateInitial(false), StateStackAction.ClearStackAndPush);
                    }
                }
            }
        }

        protected override void ExitState()
        {
            base.ExitState();
            // Squad action and will points are refreshed each time waiting ends.
            Context.View.UpdateSquadMembersActionAndWillPoints();
        }

        private Func<bool> _onFinishedWaitingHandler;
    }
}
