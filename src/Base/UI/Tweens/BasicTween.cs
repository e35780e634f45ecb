/*
 * Drives a per-frame blend between two snapshots of UI and transform properties. Each Update runs
 * Execute, which advances an elapsed time and samples the LerpTime curve at that time to get a
 * weight. TweenState uses the weight to blend StateA toward StateB, and the resulting State writes
 * its color, position, rotation, scale and alpha onto whichever TweenTargets are set. Starting and
 * stopping go through TriggerStart, StartTween, StopTween and ResetTween, and a stop can start the
 * next tween through ChainColorTween. Start must compute LerpDuration from the curve keys before
 * Execute can detect the end of a pass.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0618

namespace Base.UI.Tweens
{
    /// <summary>
    /// Tween manipulting the Alpha and the position of a canvas...
    /// Just create an empty gameobject in the hierarchy and attach this script to it will allow you to change whatever you want in the world thanks to its public properties
    /// Press the TriggerStart exposed property to start an animation.
    /// </summary>
    public class BasicTween : MonoBehaviour
    {
        /// <summary>
        /// StartTween invokes TweenStart and StopTween invokes TweenStop; TweenStop also fires when
        /// a finite loop count runs out, because that path goes through ResetTween(true).
        /// </summary>
        public Action TweenStart;
        public Action TweenStop;

        public string TweenID = "";

        /// <summary>
        /// Both must be assigned before the tween runs, since Execute hands them into every frame's
        /// blend and apply.
        /// </summary>
        public TweenTargets TweenTargets = null;
        public TweenState TweenState = null;

        [Header("Curve for the lerping - Value must be between 0 to 1")]
        public AnimationCurve LerpTime = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [Header("Set if you want to trigger other tween when this one stops")]
        public BasicTween ChainColorTween = null;

        [Header("Set if you want the tween to start when the attached object is enabled.")]
        public bool TriggerOnEnable = false;

        [Header("Set if you want the tween to loop a finite number of times. -1 for infinite loop.")]
        public int Loops = -1;

        [Header("Loop from A -> B / B -> A")]
        public bool PingPong = false;

        [Header("Loop from A -> B / A -> B")]
        public bool ResetOnEnd = false;
        
        [Header("Triggers the tween to do it's magic!")]
        public bool TriggerStart = false;

        /// <summary>
        /// Set true by the first Execute that sees TriggerStart, and set false by StopTween or by
        /// any Execute that runs while TriggerStart is cleared.
        /// </summary>
        public bool Running = false;

        /// <summary>
        /// Length of one pass in curve seconds, computed by SetNewCurveDuration; with the default
        /// ease-in-out curve it is 1.
        /// </summary>
        public float LerpDuration = 0f;

        /// <summary>
        /// Last curve sample, which becomes the blend weight.
        /// </summary>
        private float _delta = 0f;
        private float _currentTime = 0f;
        /// <summary>
        /// +1 while playing forward and -1 while playing backward; only the ping-pong branch reads
        /// it.
        /// </summary>
        private float _multiplier = 1f;

        private Color _currentColor;
        private int _currentLoop = 0;
        /// <summary>
        /// Counts returns to the start in ping-pong mode; Execute turns every two returns into one
        /// completed loop.
        /// </summary>
        private int _bufferRunning = 0;

        void Start()
        {
            // LerpDuration is derived only here, so replacing LerpTime at runtime needs another
            // SetNewCurveDuration call before the end checks match the new curve.
            this.SetNewCurveDuration();
        }

        void OnEnable()
        {
            this.OTriggerOnEnable();
        }

        void OTriggerOnEnable()
        {
            if (this.TriggerOnEnable)
            {
                this.StartTween();
            }
        }

        /// <summary>
        /// Resets values to init states
        /// </summary>
        /// <param name="stopTween">Identifies if a Tween will Start or Stop</param>
        public void ResetTween(bool stopTween)
        {
            this._currentTime = 0;
            this._bufferRunning = 0;
            this._delta = 0;
            // ResetTween(false) rewinds to time 0 and keeps the tween armed, which is how a
            // non-ping-pong loop restarts. _currentLoop is kept, so the loop count accumulates
            // across restarts.
            this.TriggerStart = !stopTween;

            if (stopTween)
            {
                // The time is cleared before StopTween runs, so a later StartTween begins from the
                // first frame of the curve.
                this.StopTween();
            }
        }

        //=========================================
        // Public Interface
        //=========================================

        public void StartTween()
        {
            this.TriggerStart = true;
            // The loop counters are reset here but _currentTime is not, so after a plain StopTween
            // a restart resumes from the time the tween stopped at.
            this._currentLoop = 0;
            this._bufferRunning = 0;
            this.TweenStart?.Invoke();
        }

        public void StopTween()
        {
            this.TriggerStart = false;
            this.Running = false;
            this._currentLoop = 0;
            this._bufferRunning = 0;
            this.TweenStop?.Invoke();

            // The chained tween starts only after this one's TweenStop handlers have run.
            if (this.ChainColorTween != null)
            {
                this.ChainColorTween.StartTween();
            }
        }

        /// <summary>
        /// Trigger Animation process once
        /// </summary>
        public void Execute()
        {
            if (this.TriggerStart)
            {
                if (!this.Running)
                {
                    this.Running = true;
                    this._bufferRunning = 0;
                }

                // Trace with LerpDuration 1 and Loops 2. The first frame finds time 0, sets the
                // direction forward and makes _bufferRunning 1. Time climbs to 1 and the direction
                // flips. On the return to 0, _bufferRunning becomes 2, which is even, so it drops
                // back to 1 and _currentLoop becomes 1. The next return makes _currentLoop 2,
                // which meets Loops, and the tween stops.
                if (this.PingPong)/*pingpong behavion*/
                {
                    // The bounds are checked before the time step. A frame can therefore sample
                    // slightly past LerpDuration or below 0, and the next frame clamps the time
                    // back to the bound.
                    if (this._currentTime >= this.LerpDuration)
                    {
                        this._multiplier = -1;
                        this._currentTime = this.LerpDuration;
                    }
                    else if (this._currentTime <= 0)
                    {
                        this._multiplier = 1;
                        this._currentTime = 0;

                        this._bufferRunning++;
                    }

                    this._currentTime = this._currentTime + (this._multiplier) * Time.deltaTime;
                    this._delta = this.LerpTime.Evaluate(this._currentTime);
                    this.TweenState.CurrentWeight = this._delta;

                    // The state is applied before the loop limit is checked, so the last frame of
                    // the final loop is still shown.
                    this.TweenState.CurrentState.Apply(this.TweenTargets);

                    if (this._bufferRunning % 2 == 0 && this._bufferRunning > 0)
                    {
                        this._bufferRunning = 1;
                        this._currentLoop = this._currentLoop + 1;
                    }

                    if ((this.Loops > 0) && (this._currentLoop >= this.Loops))
                    {
                        this.ResetTween(true);
                        return;
                    }
                }
                else/*Normal behavior*/
                {
                    // The curve is sampled at elapsed seconds rather than at a 0 to 1 fraction, so
                    // the curve's key times set both the shape and the duration.
                    this._currentTime = this._currentTime + Time.deltaTime;
                    this._delta = this.LerpTime.Evaluate(this._currentTime);
                    this.TweenState.CurrentWeight = this._delta;

                    this.TweenState.CurrentState.Apply(this.TweenTargets);

                    // Example with Loops 3 and ResetOnEnd set: the first and second ends call
                    // ResetTween(false) and restart at time 0. The third end brings _currentLoop
                    // to 3 and calls ResetTween(true), which stops the tween and starts any
                    // chained one.
                    if (this._currentTime >= this.LerpDuration)
                    {
                        // Without ResetOnEnd the time keeps advancing, so every later frame also
                        // passes this check and increments _currentLoop, while Loops is never
                        // consulted.
                        this._currentLoop = this._currentLoop + 1;
                        if (this.ResetOnEnd)/*in a normal curve, an animation can be extended pass the keyframes 0 - 1.  Tick ResetOnEnd if it's not your desired behavior*/
                        {
                            if (this.Loops > 0)
                            {
                                if (this._currentLoop >= this.Loops)
                                {
                                    this.ResetTween(true);
                                    return;
                                }
                                else
                                {
                                    this.ResetTween(false);
                                    return;
                                }
                            }
                            else
                            {
                                this.ResetTween(false);
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                this.Running = false;
            }
        }

        public void SetNewCurveDuration()
        {
            // The duration is the span between the first and last keys, e.g. keys at 0.5 and 2
            // give 1.5. Last and First throw on a curve with no keys.
            this.LerpDuration = LerpTime.keys.Last().time - LerpTime.keys.First().time;
        }

        void Update()
        {
            this.Execute();
        }
    }

    /// <summary>
    /// Snapshot of every property a tween can drive; Apply writes each field to the matching
    /// targets that are set and skips the null ones.
    /// </summary>
    [Serializable]
    public struct State
    {
        public Color Color;
        public Vector3 Position;
        public Vector3 Rotate;
        public Vector3 Scale;
        public float FloatValue;

        /// <summary>
        /// Apply this state to the TweenControl
        /// </summary>
        public void Apply(TweenTargets tweenTargets)
        {
            if (tweenTargets.Graphic != null)
            {
                tweenTargets.Graphic.color = this.Color;
            }

            if (tweenTargets.TransformToMove != null)
            {
                // Assigning the Vector3 to anchoredPosition drops its z component.
                tweenTargets.TransformToMove.anchoredPosition = this.Position;
            }

            if (tweenTargets.TransformToScale != null)
            {
                tweenTargets.TransformToScale.localScale = this.Scale;
            }

            if (tweenTargets.TransformToRotate != null)
            {
                // Rotate holds Euler angles in degrees and sets the world rotation, not the local
                // one, on both rotate targets.
                tweenTargets.TransformToRotate.rotation = Quaternion.Euler(this.Rotate);
            }

            if (tweenTargets.WorldTransformToMove != null)
            {
                tweenTargets.WorldTransformToMove.localPosition = Position;
            }

            if (tweenTargets.WorldTransformToScale != null)
            {
                tweenTargets.WorldTransformToScale.localScale = this.Scale;
            }

            if (tweenTargets.WorldTransformToRotate != null)
            {
                tweenTargets.WorldTransformToRotate.rotation = Quaternion.Euler(this.Rotate);
            }

            if (tweenTargets.CanvasGroup != null)
            {
                // FloatValue drives only the CanvasGroup alpha.
                tweenTargets.CanvasGroup.alpha = this.FloatValue;
            }
        }
    }

    /// <summary>
    /// Any subset of these may be set. The same Position, Rotate or Scale value feeds both the UI
    /// target and the world target of that kind.
    /// </summary>
    [Serializable]
    public class TweenTargets
    {
        public Graphic Graphic = null;
        public RectTransform TransformToMove = null;
        public RectTransform TransformToScale = null;
        public RectTransform TransformToRotate = null;
        public Transform WorldTransformToMove = null;
        public Transform WorldTransformToScale = null;
        public Transform WorldTransformToRotate = null;
        public CanvasGroup CanvasGroup = null;
    }

    /// <summary>
    /// Holds the two endpoint States and the current weight, and blends them on demand; BasicTween
    /// writes CurrentWeight and then reads CurrentState each frame.
    /// </summary>
    [Serializable]
    public class TweenState
    {
        private float _currentWeight = 0;
        public float CurrentWeight
        {
            get
            {
                return this._currentWeight;
            }
            set
            {
                // With clamping on, a curve sample of 1.2 is stored as 1, so a curve that
                // overshoots stops at StateB.
                if (this.ClampWeightBetween01)
                {
                    this._currentWeight = Mathf.Clamp01(value);
                }
                else
                {
                    this._currentWeight = value;
                }
            }
        }

        public State StateA;
        public State StateB;
        public bool ClampWeightBetween01 = true;  // Set to false if using hinge curves that potentially go beyond the interpolation limits t < 0 and t > 1

        public State CurrentState
        {
            get
            {
                return this.GetStateForWeight(this.CurrentWeight);
            }
        }

        /// <summary>
        /// Reused buffer that each GetStateForWeight call overwrites; State is a struct, so callers
        /// receive a copy.
        /// </summary>
        private State _currentStateForWeight;

        public State GetStateForWeight(float weight)
        {
            // Color.Lerp clamps its factor to 0 to 1, but the other fields use the unclamped
            // formula. With clamping off, only position, scale, rotation and alpha extrapolate.
            // Example at weight 0.25: Position = 0.75 × A + 0.25 × B.
            this._currentStateForWeight.Color = Color.Lerp(this.StateA.Color, this.StateB.Color, weight);
            this._currentStateForWeight.Position = (1f - weight) * this.StateA.Position + weight * this.StateB.Position;
            this._currentStateForWeight.Scale = (1f - weight) * this.StateA.Scale + weight * this.StateB.Scale;
            // Euler angles are blended one component at a time, so a turn from 0 to 270 degrees
            // passes 135 at the midpoint instead of taking the shorter way round.
            this._currentStateForWeight.Rotate = (1f - weight) * this.StateA.Rotate + weight * this.StateB.Rotate;
            this._currentStateForWeight.FloatValue = (1f - weight) * this.StateA.FloatValue + weight * this.StateB.FloatValue;
            return this._currentStateForWeight;
        }
    }
}
