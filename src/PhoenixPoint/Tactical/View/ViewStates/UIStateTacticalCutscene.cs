/*
 * Plays a video cutscene during tactical play and cleans up when it stops or is skipped.
 * EnterState gives the source definition to the shared cutscene player, subscribes to its
 * load-finished and stopped events, calls Setup and pauses object rendering. Playback starts only
 * once the clip has finished loading. When the video stops, or Cancel or Submit is pressed on an
 * interruptible video, OnCancel runs. It either resets the view state or detaches the player,
 * releases the clip asset and invokes the callback. ExitState repeats the detach and release and
 * resumes rendering.
 */
using Base.Core;
using Base.Input;
using Base.Levels;
using Base.UI;
using Base.UI.VideoPlayback;
using PhoenixPoint.Common.View.ViewModules;
using System;
using UnityEngine;

namespace PhoenixPoint.Tactical.View.ViewStates
{
    public class UIStateTacticalCutscene
        : TacticalViewState
    {
        private VideoPlaybackSourceDef _sourcePlaybackDef;
        private Action _endOfCutsceneCallback;

        protected override bool ProcessBackToPreviousState { get { return false; } }

        /// <summary>
        /// Looked up through the common modules on every access rather than stored.
        /// </summary>
        private UIModuleCutscenesPlayer _cutscenePlayer { get { return _commonModules.CutscenesPlayer; } }

        /// <summary>
        /// With no callback, ending or skipping the cutscene resets the whole view state instead.
        /// </summary>
        public UIStateTacticalCutscene(VideoPlaybackSourceDef sourceDef, Action endOfCutsceneCallback = null)
        {
            _sourcePlaybackDef = sourceDef;
            _endOfCutsceneCallback = endOfCutsceneCallback;
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("TacticalCutscene");
            Context.View.SetInputState("Cutscene");
            if (_sourcePlaybackDef == null)
            {
                Debug.LogError("TacticalCutscene UI State: VideoPlaybackSourceDef is null. TacticalCutscene can't and won't play cutscene.");
            }

            _cutscenePlayer.VideoPlayer.PlaybackSource = _sourcePlaybackDef;
            _cutscenePlayer.VideoPlayer.VideoPlaybackStopped += OnVideoPlaybackStopped;
            _cutscenePlayer.VideoPlayer.VideoPlaybackClipFinishedLoading += PlayCutsceneOnFinishedLoad;
            // Setup runs after both subscriptions, so a load that completes during setup still
            // reaches PlayCutsceneOnFinishedLoad.
            _cutscenePlayer.VideoPlayer.Setup();
            // Turned back off in ExitState.
            Context.CameraDirector.Manager.PauseObjectRendering = true;
            Debug.Log("Tactical UI Enter State: TacticalCutscene");
        }

        protected override void ExitState()
        {
            ForcePlayerDetaching();
            SecureVideoRefRelease();
            Context.CameraDirector.Manager.PauseObjectRendering = false;
            Debug.Log("Tactical UI Exit State: TacticalCutscene");
        }

        protected override void OnSelect()
        {
        }

        protected override void OnCancel()
        {
            if (_endOfCutsceneCallback is null)
            {
                Context.View.ResetViewState();
                return;
            }

            // The handlers are removed before Stop is called, so a stopped event raised by Stop
            // cannot call OnCancel again.
            ForcePlayerDetaching();
            SecureVideoRefRelease();
            _endOfCutsceneCallback();
        }

        protected override void UpdateState()
        {
        }

        protected override bool OnInputEvent(InputEvent ev)
        {
            if (ev.Name == "Cancel" || ev.Name == "Submit")
            {
                if (_cutscenePlayer.VideoPlayer.IsInterruptible)
                {
                    OnCancel();
                }
            }

            // Always returns false, leaving the input event unconsumed even when it skipped the
            // cutscene.
            return false;
        }

        private void PlayCutsceneOnFinishedLoad()
        {
            _cutscenePlayer.VideoPlayer.Play();
        }

        private void OnVideoPlaybackStopped()
        {
            OnCancel();
        }

        private void SecureVideoRefRelease()
        {
            // The clip asset is released only when one is actually loaded.
            if (_cutscenePlayer.VideoPlayer.PlaybackSource.VideoClipSource.Asset != null)
            {
                _cutscenePlayer.VideoPlayer.PlaybackSource.VideoClipSource.ReleaseAsset();
            }
        }

        private void ForcePlayerDetaching()
        {
            _cutscenePlayer.VideoPlayer.VideoPlaybackStopped -= OnVideoPlaybackStopped;
            _cutscenePlayer.VideoPlayer.VideoPlaybackClipFinishedLoading -= PlayCutsceneOnFinishedLoad;
            _cutscenePlayer.VideoPlayer.Stop();
        }
    }
}
