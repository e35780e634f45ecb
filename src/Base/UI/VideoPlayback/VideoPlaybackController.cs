/*
 * Plays one cutscene described by a VideoPlaybackSourceDef onto a RawImage through a temporary
 * render texture, with optional subtitles and separate sound. Start subscribes to the
 * VideoPlayer's prepare and end events. Setup loads the clip through Addressables if needed and
 * configures the player in WarmUpPlayer. Play only requests preparation, and PlayOnPrepare
 * actually starts playback. The end of a non-looping clip, or an explicit call, runs Stop, which
 * hides the plane and overlays and gives back the clip asset and the texture.
 */
using System;
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.UI;
using SubtitltesTool;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using UnityEngine.Video;

#pragma warning disable 0618

namespace Base.UI.VideoPlayback
{
    public class VideoPlaybackController : MonoBehaviour
    {
        /// <summary>
        /// Fired in order: loaded at the end of WarmUpPlayer, started in PlayOnPrepare, end of clip
        /// before any auto-stop, and stopped at the end of a full Stop.
        /// </summary>
        public Action VideoPlaybackStarted;
        public Action VideoPlaybackStopped;
        public Action VideoPlaybackReachedEndOfClip;
        public Action VideoPlaybackClipFinishedLoading;

        public VideoPlaybackSourceDef PlaybackSource = null;

        public VideoPlayer VideoPlayer = null;
        public VideoSound VideoSoundPlayer = null;
        public RawImage PlaybackPlane = null;
        public SubtitlePlayer SubtitlesPlayer = null;
        public GameObject SkipCutsceneTextHint = null;

        /// <summary>
        /// Acquired in WarmUpPlayer and returned in ReleasePlayer; Stop treats a non-null value as
        /// a warmed-up player that still holds resources.
        /// </summary>
        private RenderTexture _videoPlaybackTexture = null;

        public bool IsInterruptible = false;
        public bool IsVideoPlaying = false;
        /// <summary>
        /// Starts true, so a Stop before any playback takes the release-only path.
        /// </summary>
        public bool IsStopped = true;

        // This is here because we need record the setting before play the video. Because the subtitles player needs to be launched before the video.
        public string SubtitlesEnabledSetting = "SubtitlesEnabled";
        private bool _subtitlesEnabledSetting = true;

        private void Start()
        {
            // These handlers must be attached before Play is called, or a completed prepare never
            // starts playback.
            this.VideoPlayer.prepareCompleted += this.PlayOnPrepare;
            this.VideoPlayer.loopPointReached += this.ReachedEndOfPlayback;
        }

        public void Setup()
        {
            if (this.PlaybackSource == null)
            {
                Debug.LogError(gameObject.name + " video player controller has invalid video playback source def.", gameObject);
            }
            if (this.VideoPlayer == null)
            {
                Debug.LogError(gameObject.name + " video player controller has unlinked video player component.", gameObject);
            }
            if (this.PlaybackPlane == null)
            {
                Debug.LogError(gameObject.name + " video player can't play any videos without playback plane.", gameObject);
            }
            // These checks only log, and Setup continues after them.
            if (this.SubtitlesPlayer == null && this.PlaybackSource.Subtitles != null)
            {
                Debug.LogError(gameObject.name + " video player has playback source that has subtitles but the player subs field is not set.", gameObject);
            }
            if (this.VideoSoundPlayer == null && this.PlaybackSource.AudioSource != null)
            {
                Debug.LogError(gameObject.name + " video player has playback source that has audio but the player audio player field is not set.", gameObject);
            }

            // A clip that is already loaded is used at once. Otherwise the player is configured
            // only in the async load callback, and VideoPlaybackClipFinishedLoading fires then.
            if (this.PlaybackSource.VideoClipSource.Asset == null)
            {
                if(!this.PlaybackSource.VideoClipSource.RuntimeKeyIsValid())
                {
                    Debug.LogError(name + " has invalid video clip source.", this);
                }
                this.PlaybackSource.VideoClipSource.LoadAssetAsync<UnityEngine.Video.VideoClip>().Completed += this.OnAssetClipFinishedLoaded;
                Debug.Log(gameObject.name + ": Cutscene clip started loading...", gameObject);
            }
            else
            {
                this.WarmUpPlayer();
            }

            // Read before playback, with true passed as the default, so PlayOnPrepare can decide
            // subtitle visibility without another lookup.
            this._subtitlesEnabledSetting = GameUtl.GameComponent<OptionsManager>().OptionsComponent.Options.Get<bool>(this.SubtitlesEnabledSetting, true);

            if (this.VideoSoundPlayer != null)
            {
                this.VideoSoundPlayer.SoundDef = this.PlaybackSource.AudioSource;
                this.VideoSoundPlayer.Setup();
            }
        }

        public void Play()
        {
            // Prepare is asynchronous; playback begins in PlayOnPrepare once prepareCompleted
            // fires.
            this.VideoPlayer.Prepare();
        }

        public void Pause()
        {
            this.VideoPlayer.Pause();
            if (this.SubtitlesPlayer != null && this.SubtitlesPlayer.SubtitleFile != null)
            {
                this.SubtitlesPlayer.Pause();
            }
        }

        public void Stop()
        {
            // While IsStopped is set, only resources are released: the plane is not hidden and
            // VideoPlaybackStopped does not fire.
            if (this.IsStopped)
            {
                // Warmed up but never started playing: free what WarmUpPlayer acquired.
                if (this._videoPlaybackTexture != null)
                {
                    this.VideoPlayer.Stop();
                    this.ReleasePlayer();
                }
                return;
            }

            this.VideoPlayer.Stop();
            this.PlaybackPlane.gameObject.SetActive(false);
            this.SkipCutsceneTextHint.gameObject.SetActive(false);
            this.IsVideoPlaying = false;

            if (this.SubtitlesPlayer != null)
            {
                this.SubtitlesPlayer.gameObject.SetActive(false);
                this.SubtitlesPlayer.Stop();
            }

            if (this.VideoSoundPlayer != null)
            {
                this.VideoSoundPlayer.Stop();
            }

            // The release comes before IsStopped is set and the event fires, so handlers already
            // see a player without a texture.
            this.ReleasePlayer();
            this.IsStopped = true;
            this.VideoPlaybackStopped?.Invoke();
        }

        private void WarmUpPlayer()
        {
            this.VideoPlayer.renderMode = this.PlaybackSource.RenderSource;
            this.VideoPlayer.source = UnityEngine.Video.VideoSource.VideoClip;
            this.VideoPlayer.clip = (UnityEngine.Video.VideoClip)this.PlaybackSource.VideoClipSource.Asset;
            // The texture matches the clip's pixel size, e.g. a 1920×1080 clip gets a 1920×1080
            // temporary texture.
            this._videoPlaybackTexture = RenderTexture.GetTemporary((int)this.VideoPlayer.clip.width, (int)this.VideoPlayer.clip.height);
            this.PlaybackPlane.texture = this._videoPlaybackTexture;
            this.VideoPlayer.targetTexture = this._videoPlaybackTexture;
            this.VideoPlayer.playOnAwake = this.PlaybackSource.PlayVideoOnAwake;
            this.VideoPlayer.isLooping = this.PlaybackSource.IsLooping;
            this.VideoPlayer.playbackSpeed = this.PlaybackSource.PlaybackSpeed;

            if (this.SubtitlesPlayer != null)
            {
                // Assigned even when null, so a source without subtitles clears any file left from
                // an earlier clip.
                this.SubtitlesPlayer.SubtitleFile = this.PlaybackSource.Subtitles;

                if (this.SubtitlesPlayer.SubtitleFile != null)
                {
                    this.SubtitlesPlayer.ParseFile();
                }
            }
            else if (this.SubtitlesPlayer == null && this.PlaybackSource.Subtitles != null)
            {
                Debug.LogError("Trying to play subtitles on " + this.name + ", but the subtitle player is not set in the video playback controller.", this);
            }

            // Copied from the def so that code holding only this controller can read it.
            this.IsInterruptible = this.PlaybackSource.SkipOnPlayerInput;
            this.VideoPlaybackClipFinishedLoading?.Invoke();
        }

        private void ReleasePlayer()
        {
            // After the asset is released, playing the same def again needs another Setup to
            // reload the clip.
            this.PlaybackSource.VideoClipSource.ReleaseAsset();
            RenderTexture.ReleaseTemporary(this._videoPlaybackTexture);
            this._videoPlaybackTexture = null;
        }

        private void OnAssetClipFinishedLoaded(AsyncOperationHandle<UnityEngine.Video.VideoClip> operationResult)
        {
            // If the reference holds no asset when the callback runs, warm-up is skipped.
            if(this.PlaybackSource.VideoClipSource.Asset == null)
            {
                return;
            }

            if (operationResult.Status == AsyncOperationStatus.Succeeded)
            {
                Debug.Log(gameObject.name + ": Cutscene clip finished loading.");
                this.WarmUpPlayer();
            }
        }

        private void PlayOnPrepare(VideoPlayer player)
        {
            // Both event handlers compare the sender so that only this controller's player
            // triggers them.
            if (player != this.VideoPlayer)
            {
                return;
            }

            if (!this.VideoPlayer.isPrepared)
            {
                Debug.LogError("Something happened and video won't be played.", this.gameObject);
                return;
            }

            this.VideoPlayer.Play();
            this.IsVideoPlaying = true;
            this.IsStopped = false;
            this.SkipCutsceneTextHint.gameObject.SetActive(false);
            this.PlaybackPlane.gameObject.SetActive(true);

            if (this.SubtitlesPlayer != null && this.SubtitlesPlayer.SubtitleFile != null)
            {
                // Subtitles always start at time zero alongside the video; the saved setting only
                // decides whether their object is visible.
                this.SubtitlesPlayer.Play(0);
                this.SubtitlesPlayer.gameObject.SetActive(this._subtitlesEnabledSetting);
            }

            if (this.VideoSoundPlayer != null)
            {
                this.VideoSoundPlayer.Play();
            }

            this.VideoPlaybackStarted?.Invoke();
        }

        private void ReachedEndOfPlayback(VideoPlayer player)
        {
            if (player != this.VideoPlayer)
            {
                return;
            }

            this.VideoPlaybackReachedEndOfClip?.Invoke();

            // Looping clips keep playing and raise the end-of-clip action on every pass.
            if (!this.VideoPlayer.isLooping)
            {
                this.Stop();
            }
        }
    }
}
