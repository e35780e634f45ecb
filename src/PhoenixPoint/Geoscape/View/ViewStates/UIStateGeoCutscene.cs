/*
 * Plays a video cutscene as a geoscape view state. Entering points the shared player at the clip,
 * attaches the stop and load handlers, calls Setup and pauses object rendering. Playback starts
 * only when the clip finishes loading. Natural stop and an allowed skip both end through
 * EndCutscene, and ExitState detaches again and resumes rendering.
 */
using System;
using Base.Input;
using Base.UI.VideoPlayback;
using PhoenixPoint.Common.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    /// <summary>
    /// Plays one video cutscene, pausing scene rendering; it can be skipped when the clip allows
    /// it. At its end the callback runs, and the previous state comes back unless told otherwise.
    /// </summary>
    public class UIStateGeoCutscene : GeoscapeViewState
    {
        private readonly VideoPlaybackSourceDef _sourcePlaybackDef;

        private readonly Action _endOfCutsceneCallback;

        private readonly bool _returnToPreviousState;

        /// <summary>
        /// Set to false, as in the modal and tutorial states, which also leave only through
        /// FinishQueriedState.
        /// </summary>
        protected override bool ProcessBackToPreviousState => false;

        private UIModuleCutscenesPlayer _cutscenePlayer => _commonModules.CutscenesPlayer;

        public UIStateGeoCutscene(VideoPlaybackSourceDef sourceDef, Action endOfCutsceneCallback = null, bool returnToPreviousState = true)
        {
            _sourcePlaybackDef = sourceDef;
            _endOfCutsceneCallback = endOfCutsceneCallback;
            _returnToPreviousState = returnToPreviousState;
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("GeoCutscene");
            Context.View.SetInputState("Cutscene");
            Debug.Log("Geoscape UI State: UIStateGeoCutscene");
            _cutscenePlayer.VideoPlayer.PlaybackSource = _sourcePlaybackDef;
            // Both handlers are attached before Setup, so no load or stop event raised once Setup
            // begins is missed.
            _cutscenePlayer.VideoPlayer.VideoPlaybackStopped += OnVideoPlaybackStopped;
            _cutscenePlayer.VideoPlayer.VideoPlaybackClipFinishedLoading += PlayCutsceneOnFinishedLoad;
            _cutscenePlayer.VideoPlayer.Setup();
            Context.CameraDirector.Manager.PauseObjectRendering = true;
        }

        protected override void ExitState()
        {
            // May follow a DetachPlayer already done by EndCutscene, and removing a handler that
            // is no longer attached does nothing to a C# event.
            DetachPlayer();
            Context.CameraDirector.Manager.PauseObjectRendering = false;
        }

        protected override bool OnInputEvent(InputEvent ev)
        {
            if ((ev.Name == "Cancel" || ev.Name == "Submit") && _cutscenePlayer.VideoPlayer.IsInterruptible)
            {
                EndCutscene();
            }
            return false;
        }

        private void PlayCutsceneOnFinishedLoad()
        {
            _cutscenePlayer.VideoPlayer.Play();
        }

        private void OnVideoPlaybackStopped()
        {
            EndCutscene();
        }

        private void EndCutscene()
        {
            DetachPlayer();
            // The cutscene came through the view's switch queue: finishing that switch returns to the
            // previous state and lets the next queued switch run.
            if (_returnToPreviousState)
            {
                Context.View.FinishQueriedState();
            }
            // The callback runs after any state switch, and it runs even when
            // returnToPreviousState is false.
            _endOfCutsceneCallback?.Invoke();
        }

        private void DetachPlayer()
        {
            // Unsubscribing before Stop means Stop cannot reach OnVideoPlaybackStopped and run
            // EndCutscene a second time.
            _cutscenePlayer.VideoPlayer.VideoPlaybackStopped -= OnVideoPlaybackStopped;
            _cutscenePlayer.VideoPlayer.VideoPlaybackClipFinishedLoading -= PlayCutsceneOnFinishedLoad;
            _cutscenePlayer.VideoPlayer.Stop();
        }
    }
}
