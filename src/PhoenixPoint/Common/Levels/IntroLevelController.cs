/*
 * Runs the intro level. When the level starts playing, it finds the Canvas, activates its tween
 * and starts loading the intro sound banks asynchronously. The video starts only once the tween
 * has finished and every bank callback has arrived, and whichever of the two happens last calls
 * StartVideo. StartVideo renders the clip into a new RenderTexture shown on the VideoPlane and
 * posts the start events. Update then finishes the level once at least two seconds have passed and
 * the video has stopped or a skip input is pressed.
 */
using System;
using AK.Wwise;
using Base;
using Base.Audio;
using Base.Core;
using Base.Levels;
using Base.Platforms;
using Base.UI.Tweens;
using I2.Loc;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace PhoenixPoint.Common.Levels
{
    public class IntroLevelController : MonoBehaviour, ILevelStateListener
    {
        private GameObject _canvasObj;

        private VideoPlayer _videoPlayer;

        /// <summary>
        /// The earliest Time.time at which input or the video ending may finish the level.
        /// StartVideo sets it to its own start time plus 2 seconds.
        /// </summary>
        private float _stopTime;

        /// <summary>
        /// Set when FinishLevel is requested, so later frames do not request it again.
        /// </summary>
        private bool _startedLoadingNextLevel;

        private GamestateSound _introSound;

        /// <summary>
        /// Compared with _soundbanksToLoad. Equal counts mean every requested load has called back,
        /// whatever load result it reported.
        /// </summary>
        private int _soundbanksLoaded;

        private int _soundbanksToLoad;

        private bool _tweenFinished;

        public int LevelListenerPriority
        {
            get
            {
                return 0;
            }
        }

        public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
        {
            if (newState == Level.State.Playing)
            {
                this._canvasObj = GameObject.Find("Canvas");
                BasicTween tween = this._canvasObj.GetComponentInChildren<BasicTween>(true);
                // Appends to the tween's stop delegate, so any handlers already on it are kept.
                tween.TweenStop = (Action)Delegate.Combine(tween.TweenStop, new Action(this.OnTweenFinish));
                tween.gameObject.SetActive(true);
                this._videoPlayer = this._canvasObj.GetComponentInChildren<VideoPlayer>(true);
                this._introSound = this._videoPlayer.GetComponentInChildren<GamestateSound>(true);
                foreach (Bank bank in this._introSound.SoundDef.GamestateSoundsBanks)
                {
                    bank.LoadAsync(new AkCallbackManager.BankCallback(this.OnBankLoaded));
                    // With no banks, both counters stay 0, so OnTweenFinish alone starts the
                    // video.
                    this._soundbanksToLoad++;
                }
            }
        }

        private void OnTweenFinish()
        {
            this._tweenFinished = true;
            // If banks are still loading, OnBankLoaded starts the video when the last one reports.
            if (this._soundbanksLoaded == this._soundbanksToLoad)
            {
                this.StartVideo();
            }
        }

        public void OnBankLoaded(uint in_bankID, IntPtr in_InMemoryBankPtr, AKRESULT in_eLoadResult, uint in_memPoolId, object in_Cookie)
        {
            this._soundbanksLoaded++;
            // Example: 2 banks are requested and the tween is done. The first callback gives 1 of
            // 2 and waits; the second gives 2 of 2 and starts the video.
            if (this._soundbanksLoaded == this._soundbanksToLoad && this._tweenFinished)
            {
                this.StartVideo();
            }
        }

        private void OnDestroy()
        {
            foreach (Bank bank in this._introSound.SoundDef.GamestateSoundsBanks)
            {
                bank.Unload();
            }
        }

        private void StartVideo()
        {
            this._videoPlayer.gameObject.SetActive(true);
            this._stopTime = Time.time + 2f;
            // The texture is sized to the clip's pixel width and height, with a 24-bit depth
            // buffer.
            RenderTexture renderTexture = new RenderTexture((int)this._videoPlayer.clip.width, (int)this._videoPlayer.clip.height, 24);
            this._canvasObj.transform.Find("VideoPlane").GetComponent<RawImage>().texture = renderTexture;
            this._canvasObj.transform.Find("VideoPlane").gameObject.SetActive(true);
            foreach (AK.Wwise.Event @event in this._introSound.SoundDef.StartEvents)
            {
                if (@event.IsValid())
                {
                    // Events are posted on this controller's GameObject, not on the
                    // GamestateSound's.
                    @event.Post(base.gameObject);
                }
            }
            this._videoPlayer.targetTexture = renderTexture;
        }

        private void Update()
        {
            // Update checks the same two conditions that trigger StartVideo before it looks at the
            // stop time.
            if (this._soundbanksLoaded < this._soundbanksToLoad)
            {
                return;
            }
            if (!this._tweenFinished)
            {
                return;
            }
            if (this._startedLoadingNextLevel)
            {
                return;
            }
            if (this._videoPlayer == null)
            {
                return;
            }
            // Before _stopTime nothing ends the level. After it, the level ends when the video is
            // no longer playing or on Escape, either mouse button, or joystick button 0 or 1.
            if (Time.time > this._stopTime && (!this._videoPlayer.isPlaying || Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.JoystickButton1)))
            {
                this._startedLoadingNextLevel = true;
                GameUtl.GameComponent<PhoenixGame>().FinishLevel(null);
            }
        }
    }
}
