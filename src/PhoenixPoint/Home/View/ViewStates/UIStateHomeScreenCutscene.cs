/*
 * Plays a video cutscene over the home screen. EnterState sets the playback source, subscribes to
 * the stopped and loaded events and calls Setup, and playback starts once the clip finishes
 * loading. Cancel or Submit while the video is interruptible, and any playback stop, all lead to
 * OnCancel. OnCancel resets to the initial state when there is no callback; otherwise it detaches,
 * releases the clip and calls the callback. ExitState always detaches, releases and turns object
 * rendering back on. It also marks the intro as played when the source is the view's intro def.
 */
using System;
using Base.Input;
using Base.UI;
using Base.UI.VideoPlayback;
using PhoenixPoint.Common.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Home.View.ViewStates;

public class UIStateHomeScreenCutscene : HomeScreenViewState
{
    private VideoPlaybackSourceDef _sourcePlaybackDef;

    private Action _endOfCutsceneCallback;

    /// <summary>
    /// Turns off the base cancel-to-back handling; cancel reaches OnCancel through OnInputEvent
    /// instead.
    /// </summary>
    protected override bool ProcessBackToPreviousState => false;

    private UIModuleCutscenesPlayer _cutscenePlayer => _commonModules.CutscenesPlayer;

    public UIStateHomeScreenCutscene(VideoPlaybackSourceDef sourceDef, Action endOfCutsceneCallback = null)
    {
        _sourcePlaybackDef = sourceDef;
        _endOfCutsceneCallback = endOfCutsceneCallback;
    }

    protected override void EnterState()
    {
        Context.View.MainUILayer.SetActiveState("HomeScreenCutscene");
        Context.View.SetInputState("Cutscene");
        if (_sourcePlaybackDef == null)
        {
            Debug.LogError("HomeScreenCutscene UI State: VideoPlaybackSourceDef is null. HomeScreenCutscene can't and won't play cutscene.");
        }
        _cutscenePlayer.VideoPlayer.PlaybackSource = _sourcePlaybackDef;
        _cutscenePlayer.VideoPlayer.VideoPlaybackStopped += OnVideoPlaybackStopped;
        _cutscenePlayer.VideoPlayer.VideoPlaybackClipFinishedLoading += PlayCutsceneOnFinishedLoad;
        _cutscenePlayer.VideoPlayer.Setup();
        // Scene object rendering stays paused during the cutscene until ExitState turns it back
        // on.
        Context.CameraManager.PauseObjectRendering = true;
        Debug.Log("HomeScreen UI Enter State: HomeScreenCutscene");
    }

    protected override void ExitState()
    {
        ForcePlayerDetaching();
        SecureVideoRefRelease();
        Context.CameraManager.PauseObjectRendering = false;
        // Compares references with the view's intro def; skipping the intro also sets
        // PlayedGameIntro.
        if (_sourcePlaybackDef == Context.View.IntroCinematicDef)
        {
            Base.Core.GameUtl.GameComponent<Base.Core.OptionsComponent>().PlayedGameIntro = true;
        }
        Debug.Log("HomeScreen UI Exit State: HomeScreenCutscene");
    }

    /// <summary>
    /// Empty override, so select does nothing during a cutscene.
    /// </summary>
    protected override void OnSelect()
    {
    }

    protected override void OnCancel()
    {
        // With no callback, the reset exits this state, and ExitState does the detaching and
        // release.
        if (_endOfCutsceneCallback == null)
        {
            Context.View.ResetViewState();
            return;
        }
        ForcePlayerDetaching();
        SecureVideoRefRelease();
        _endOfCutsceneCallback();
    }

    protected override void UpdateState()
    {
    }

    protected override bool OnInputEvent(InputEvent ev)
    {
        // Matches by event name for any event type, and does nothing while the video cannot be
        // interrupted.
        if ((ev.Name == "Cancel" || ev.Name == "Submit") && _cutscenePlayer.VideoPlayer.IsInterruptible)
        {
            OnCancel();
        }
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

    /// <summary>
    /// Called from both OnCancel and ExitState; it releases only while an asset is present.
    /// </summary>
    private void SecureVideoRefRelease()
    {
        if (_cutscenePlayer.VideoPlayer.PlaybackSource.VideoClipSource.Asset != null)
        {
            _cutscenePlayer.VideoPlayer.PlaybackSource.VideoClipSource.ReleaseAsset();
        }
    }

    private void ForcePlayerDetaching()
    {
        // The handlers are removed before Stop, so this state is no longer subscribed when
        // playback stops.
        _cutscenePlayer.VideoPlayer.VideoPlaybackStopped -= OnVideoPlaybackStopped;
        _cutscenePlayer.VideoPlayer.VideoPlaybackClipFinishedLoading -= PlayCutsceneOnFinishedLoad;
        _cutscenePlayer.VideoPlayer.Stop();
    }
}
