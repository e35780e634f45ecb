/*
 * Holds the tactical view behind an instantly dropped curtain until the level has settled, then
 * saves the game, lifts the curtain and hands control onward. EnterState sets the waiting UI,
 * turns input off and drops the curtain. UpdateState polls each frame and returns early while the
 * camera director is busy, abilities or the map are still updating, or the current faction is
 * neither playing its turn nor the game over. Once settled, it starts SaveAndMarkReady, which
 * saves, lifts the curtain and then either plays the mission-entry cutscene or calls the ready
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Cameras;
using Base.Core;
using Base.Utils;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using Tactical.View.ViewStates;

namespace PhoenixPoint.Tactical.View.ViewStates
{
    public class UIStateInitView : TacticalViewState
    {
        /// <summary>
        /// Called once the view is ready, either directly or by the cutscene state after it
        /// finishes.
        /// </summary>
        private readonly Action _viewReadyCallback;
        /// <summary>
        /// Set as SaveAndMarkReady begins and never cleared, so later updates skip starting the
        /// save coroutine again.
        /// </summary>
        private bool _saving;

        public UIStateInitView(Action viewReadyCallback)
        {
            _viewReadyCallback = viewReadyCallback;
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("Waiting");
            Context.View.SetInputState("None");
            GameUtl.GameComponent<LevelSwitchCurtainController>().DropCurtainInstant();
        }

        protected override void UpdateState()
        {
            if (Context.CameraDirector.Busy)
            {
                return;
            }

            if (Context.View.IsWaitingForActiveAbilitiesAndMapUpdate())
            {
                return;
            }

            // For example, an AI faction that has not yet begun its turn keeps this state waiting
            // unless the game has already ended.
            bool levelSettled = Context.LevelController.CurrentFaction.IsPlayingTurn || Context.LevelController.IsGameOver;
            if (!levelSettled)
            {
                return;
            }

            TacticalActor tacticalActor = Context.View.GetSelectableActors().FirstOrDefault<TacticalActor>();
            if (tacticalActor != null)
            {
                // This runs before the _saving check, so the camera chase and hint repeat on every
                // settled update, including while the save is in progress.
                tacticalActor.TacticalActorViewBase.DoCameraChase(false, false, true, false);
                GameUtl.GameComponent<CameraManager>().Hint(CameraHint.OrientTowardsPosition, tacticalActor.Map.Bounds.center);
            }

            if (this._saving)
            {
                return;
            }

            GameUtl.GameComponent<TimeSource>().Timing.Start(this.SaveAndMarkReady(), null);
        }

        public IEnumerator<NextUpdate> SaveAndMarkReady()
        {
            this._saving = true;
            PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();
            // The curtain stays down until the save coroutine completes.
            yield return Timing.Current.Call(game.SaveManager.SaveCurrentRestartIfNone(), null);
            GameUtl.GameComponent<LevelSwitchCurtainController>().LiftCurtain();
            // The entry cutscene plays only for a freshly started mission, not one loaded from a
            // save; the cutscene state receives the same callback.
            if (Context.LevelController.TacticalGameParams.EnterMissionCutscene != null && !Context.LevelController.IsFromSaveGame)
            {
                Context.View.ToCutsceneState(Context.LevelController.TacticalGameParams.EnterMissionCutscene, _viewReadyCallback);
            }
            else
            {
                _viewReadyCallback();
            }

            yield break;
        }
    }
}
