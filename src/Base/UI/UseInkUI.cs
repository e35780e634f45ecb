/*
 * Animates a shader's _Progress float on a private copy of the graphic's material. It follows
 * Curve forward while IsOpen is true and backward while it is false, firing OnHasOpened or
 * OnHasClosed when an end is reached. Awake registers a per-frame callback with the Game's Timing
 * scheduler. Each frame, if progress is not at the end matching IsOpen and nothing is running,
 * that callback starts Open or Close. These step progress by frame time until done, then stop
 * themselves. OpenInstant and CloseInstant jump straight to an end, and OnDestroy stops both
 * scheduled callbacks.
 */
using Base.Core;
using SETUtil;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Base.UI
{
    [RequireComponent(typeof(MaskableGraphic))]
    public class UseInkUI : MonoBehaviour
    {
        private static readonly int ProgressProperty = Shader.PropertyToID("_Progress");
        
        public bool PlayOnEnable = true;
        public bool IsOpen = true;
        public AnimationCurve Curve;
        public UnityEvent OnHasOpened;
        public UnityEvent OnHasClosed;

        private MaskableGraphic m_graphic;
        private Material m_materialInstance;
        private float _progress;
        private IUpdateable _currentCoroutine;
        private IUpdateable _update;

        // Getters..

        public float ProgressInterval => _progress / _endFrame;

        /// <summary>
        /// Finished means progress sits at the end matching the current direction: at or past the
        /// curve's last key time when open, or at or below zero when closed.
        /// </summary>
        public bool AnimationFinished => IsOpen ? OpenAnimationFinished : CloseAnimationFinished;

        public bool OpenAnimationFinished => _progress >= _endFrame;

        public bool CloseAnimationFinished => _progress <= 0;
        /// <summary>
        /// A new animation starts only when none is running, so changing IsOpen mid-animation takes
        /// effect after the current one stops.
        /// </summary>
        private bool _mustPlayAnimation => !AnimationFinished && _currentCoroutine == null;
        MaskableGraphic _graphic
        {
            get
            {
                if (m_graphic == null)
                {
                    m_graphic = GetComponent<MaskableGraphic>();
                }
                
                return m_graphic;
            }
        }

        Material _materialInstance
        {
            get
            {
                if (m_materialInstance == null)
                {
                    try
                    {
                        // The copy confines _Progress changes to this graphic. Any exception here
                        // is rethrown as a NullReferenceException that names the object and the
                        // active scene.
                        m_materialInstance = new Material(_graphic.material);
                        _graphic.material = m_materialInstance;
                    }
                    catch
                    {
                        throw new System.NullReferenceException($"The Maskable Graphic ({_graphic}) " +
                            $"on object {gameObject} in scene {SceneManager.GetActiveScene().name} does not have an assigned material or it is missing!");
                    }
                }

                return m_materialInstance;
            }
        }

        private float _endFrame
        {
            get
            {
                // An empty curve gives an end time of 0, so both the open and closed states count
                // as finished once progress is 0.
                if (Curve.length == 0)
                {
                    return 0;
                }
                return Curve.keys[Curve.length - 1].time;
            }
        }


        private void OnEnable()
        {
            if (PlayOnEnable)
            {
                // Resetting to zero with IsOpen true makes the next scheduler tick replay the open
                // animation from the start.
                _progress = 0f;
                StopCurrentCoroutine();
                IsOpen = true;
            }
        }

        void Awake()
        {
            var game = GameUtl.GameComponent<Game>();
            if (game == null)
            {
                throw new System.Exception("[ERROR UseInkGUI.Awake] Can't schedule Update as no Game was found");
            }

            if (game.Timing == null)
            {
                throw new System.Exception("[ERROR UseInkGUI.Awake] Game.Timing was not found, check previous console errors!");
            }
            // NextUpdate.Now schedules the first tick immediately; Update__ keeps itself running
            // by returning NextFrame.
            _update = game.Timing.Start(Update__, NextUpdate.Now);
        }

        NextUpdate Update__(Timing timing)
        {
            if (_mustPlayAnimation)
            {
                // The cast gives the conditional expression a delegate type, since two method
                // groups alone have none.
                var nextIUpdateable = IsOpen ? (TimingScheduler.UpdateCallback)Open : Close;
                _currentCoroutine = GameUtl.GameComponent<Game>().Timing.Start(nextIUpdateable, NextUpdate.Now);
            }
            return NextUpdate.NextFrame;
        }

        private NextUpdate Open(Timing timing)
        {
            // The body always returns, so each call advances one frame step. Once progress reaches
            // the end, the following call skips it and stops. The last step can overshoot the last
            // key time, and the curve is evaluated at that overshoot.
            while(!OpenAnimationFinished)
            {
                _progress += Time.deltaTime;
                _materialInstance.SetFloat(ProgressProperty, Curve.Evaluate(_progress));
                if (OpenAnimationFinished)
                {
                    OnHasOpened?.Invoke();
                }

                return NextUpdate.NextFrame;
            }
            // Clearing _currentCoroutine lets Update__ start the next animation; returning Never
            // ends this callback.
            StopCurrentCoroutine();

            return NextUpdate.Never;
        }

        private NextUpdate Close(Timing timing)
        {
            while(!CloseAnimationFinished)
            {
                _progress -= Time.deltaTime;
                _materialInstance.SetFloat(ProgressProperty, Curve.Evaluate(_progress));
                if (CloseAnimationFinished)
                {
                    OnHasClosed?.Invoke();
                }

                return NextUpdate.NextFrame;
            }
            StopCurrentCoroutine();

            return NextUpdate.Never;
        }

        private void StopCurrentCoroutine()
        {
            _currentCoroutine?.Stop();
            _currentCoroutine = null;
        }

        public void OpenInstant()
        {
            _progress = _endFrame;
            _materialInstance.SetFloat(ProgressProperty, Curve.Evaluate(_progress));
            IsOpen = true;
            OnHasOpened?.Invoke();
        }

        public void CloseInstant()
        {
            _progress = 0f;
            _materialInstance.SetFloat(ProgressProperty, Curve.Evaluate(_progress));
            IsOpen = false;
            OnHasClosed?.Invoke();
        }

        private void OnDestroy()
        {
            if (_materialInstance != null)
            {
                _materialInstance.SmartDestroy();
            }

            // Both scheduler callbacks are stopped, so Timing no longer calls into a destroyed
            // component.
            _currentCoroutine?.Stop();
            _update?.Stop();
        }
    }
}
