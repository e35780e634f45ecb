/*
 * Decides which tactical view state should follow and switches to it. EnterState shows the idle
 * UI, disables input, refreshes squad action and will points, and starts a coroutine on the
 * level's timing. Each frame the coroutine tests its conditions in priority order: a running
 * sequence that hides the UI, then game over, then a busy camera or pending ability/map updates,
 * then a non-player faction's turn, then a player faction with living actors. The first match
 * wins. If nothing matches, for example a player faction with no living actors, it retries on the
 * next frame. ExitState stops the coroutine through the stored handle.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.UI;
using Base.Cameras;
using Base.Input;
using Base.Utils;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Sequencer;
using Tactical.View.ViewStates;
using UnityEngine;

namespace PhoenixPoint.Tactical.View.ViewStates
{
    internal class UIStateInitial : TacticalViewState
    {
        /// <summary>
        /// Forwarded unchanged to UIStateCharacterSelected.
        /// </summary>
        private readonly bool _initForNewTurn;
        /// <summary>
        /// Handle to the running coroutine; it stays null if EnterState never ran, which is why
        /// ExitState uses a null-conditional call.
        /// </summary>
        private IUpdateable _updateable;

        public UIStateInitial(bool initForNewTurn = false)
        {
            _initForNewTurn = initForNewTurn;
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("Idle");
            Context.View.SetInputState("None");
            _updateable = Context.LevelController.Timing.Start(InitialStateUpdateCrt());
            Context.View.UpdateSquadMembersActionAndWillPoints();
        }

        private IEnumerator<NextUpdate> InitialStateUpdateCrt()
        {
            for (;;)
            {
                // If newState is still this after the checks, no transition is made and the loop
                // waits one frame.
                TacticalViewState newState = this;
                TacticalLevelController tacticalLevelController = Context.LevelController;

                // SequencePlayer.Instance is checked for presence before Running and HideUI are
                // read.
                if ((bool)SequencePlayer.Instance && SequencePlayer.Instance.Running &&
                    SequencePlayer.Instance.HideUI)
                {
                    newState = new UIStateBlank();
                }
                else if (tacticalLevelController.IsGameOver)
                {
                    newState = tacticalLevelController.View.GetLevelFinishedViewState();
                }

                else if (Context.CameraDirector.Busy || Context.View.IsWaitingForActiveAbilitiesAndMapUpdate())
                {
                    newState = new UIStateWaiting();
                }
                else if (!tacticalLevelController.CurrentFaction.IsControlledByPlayer)
                {
                    // While the coroutine waits here for the faction's turn to begin, the earlier
                    // checks, such as game over, are not re-evaluated.
                    while (!Context.LevelController.CurrentFaction.IsPlayingTurn)
                    {
                        yield return NextUpdate.NextFrame;
                    }

                    newState = new global::Tactical.View.ViewStates.UIStateOtherFactionTurn();
                }
                else if (tacticalLevelController.CurrentFaction.HasAliveActors<TacticalActor>())
                {
                    while (!Context.LevelController.CurrentFaction.IsPlayingTurn)
                    {
                        yield return NextUpdate.NextFrame;
                    }

                    // In this mode the level is finished instead of selecting a character, and the
                    // coroutine ends without switching state.
                    if (Context.LevelController.TacticalGameParams.EnumPlotsMode)
                    {
                        GameUtl.GameComponent<PhoenixGame>().FinishLevel();
                        yield break;
                    }

                    var selectableActors = Context.View.GetSelectableActors().ToList();
                    // The second constructor argument records whether any actor was selectable,
                    // and the world cursor snaps to the first one.
                    if (selectableActors.Any())
                    {
                        newState = new UIStateCharacterSelected(_initForNewTurn, true);
                        Context.CameraDirector.Manager.GetCameraOfType<PlanarScrollCamera>()
                            .SnapWorldCursorToPosition(selectableActors[0].Pos);
                    }
                    else
                        newState = new UIStateCharacterSelected(_initForNewTurn, false);
                }

                if (newState != this)
                {
                    // ClearStackAndPush replaces the entire state stack, and the break ends the
                    // coroutine after the switch.
                    SwitchToState(newState, StateStackAction.ClearStackAndPush);
                    break;
                }

                yield return NextUpdate.NextFrame;
            }
        }

        protected override void ExitState()
        {
            _updateable?.Stop();
        }
    }
}
