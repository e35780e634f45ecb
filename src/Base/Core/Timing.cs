/*
 * Keeps a local clock that is derived from a parent Timing, or from Unity's Time at the root. At
 * each scale, pause, parent or reset change it records an anchor pair of its own time and its
 * parent's time. Its own time is then that anchor plus the scaled parent time elapsed since. Scale
 * and pause changes ask the nearest TimingScheduler in the parent chain to reschedule. Children
 * subscribe to their parent's events so that changes ripple down. Coroutines and callbacks started
 * here run on that scheduler with this Timing attached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

using Base.Utils;

using UnityEngine;


namespace Base.Core
{
    /// <summary>
    /// Encapsulation of time, with current values retrievable via Timing.Current
    /// inside a running IUpdateable.
    /// 
    /// Timing can be in a hierarchy with a parent Timing, where it can reference its parent's time and scale.
    /// </summary>
    public class Timing : IDebugInfoWriter
    {
        /// <summary>
        /// May be null. Starting, monitoring and rescheduling then use the nearest ancestor's
        /// scheduler.
        /// </summary>
        public TimingScheduler Scheduler;

        private bool _paused;

        /// <summary>
        /// These four fields are the anchors: the parent's own time and this clock's own time at
        /// the last change. OwnNow and OwnFixedNow extrapolate from them.
        /// </summary>
        private TimeUnit _parentSetTime;
        private TimeUnit _parentSetFixedTime;
        private TimeUnit _ownSetTime;
        private TimeUnit _ownSetFixedTime;
        private Timing _parentTiming;
        private GameObject _timeSource;
        /// <summary>
        /// Defaults to 1, so a new clock runs at its parent's rate.
        /// </summary>
        private float _scale = 1.0f;

        public static Timing Current
        {
            get
            {
                IUpdateable iur = CurrentUpdateable;
                // Throws when no updateable is running on the current scheduler.
                if (iur == null)
                {
                    throw new InvalidOperationException("Timing.Current should be called from inside a running IUpdateable");
                }

                return iur.Timing;
            }
        }
        
        public static IUpdateable CurrentUpdateable => TimingScheduler.CurrentScheduler?.CurrentUpdateable;

        public static object LastResult => CurrentUpdateable.Result;

        public static Exception LastException => CurrentUpdateable.Exception;
        
        
        public TimeUnit StartTime { get; set; }
        public TimeUnit StartFixedTime { get; set; }
        /// <summary>
        /// StartTime is an offset added to own time. For example, StartTime 10 s and own time 3 s
        /// give Now 13 s.
        /// </summary>
        public TimeUnit Now => StartTime + OwnNow;
        public TimeUnit FixedNow => StartTime + OwnFixedNow;
        /// <summary>
        /// Multiplies scales down the chain from Unity's Time.deltaTime. For example, a parent
        /// delta of 0.02 s at Scale 0.5 gives 0.01 s.
        /// </summary>
        public TimeUnit Delta => ParentDelta * Scale;
        public TimeUnit FixedDelta => ParentFixedDelta * Scale;
        public float CumulativeScale => ParentCumulativeScale * Scale;
        /// <summary>
        /// Returns 0 when this clock or any ancestor is paused. Otherwise it is the product of all
        /// scales up to Time.timeScale, e.g. 1 × 2 × 0.5 = 1.
        /// </summary>
        public float EffectiveScale => Paused ? 0 : CumulativeScale;

        public float Scale
        {
            get => _scale;
            set
            {
                // Setting the same value returns early, with no rescheduling and no event.
                if (value == _scale)
                {
                    return;
                }

                // Re-anchors before the scale changes, so time already accrued keeps the old rate
                // and Now does not jump. For example, at own 4 s and parent 10 s, setting scale 2
                // gives own 6 s when the parent reaches 11 s.
                _ownSetTime = OwnNow;
                _ownSetFixedTime = OwnFixedNow;
                _parentSetTime = ParentOwnNow;
                _parentSetFixedTime = ParentOwnFixedNow;

                _scale = value;

                // Needs a scheduler somewhere in the chain, or GetSchedulerInHierarchy throws.
                RescheduleUpdateables(this);
                EffectiveScaleChangedEvent?.Invoke(this);
            }
        }

        public bool Paused
        {
            // True if this clock's own flag or any ancestor's is set. The setter changes only the
            // own flag.
            get => (ParentTime != null && ParentTime.Paused) || _paused;
            set
            {
                if (value == _paused)
                {
                    return;
                }

                // Pausing stores the current own time, which OwnNow then returns unchanged.
                // Resuming re-anchors the parent time, so the paused span is skipped. For example,
                // paused at own 5 s and resumed at parent 30 s, own time continues from 5 s.
                if (value)
                {
                    _ownSetTime = OwnNow;
                    _ownSetFixedTime = OwnFixedNow;
                }
                else
                {
                    _parentSetTime = ParentOwnNow;
                    _parentSetFixedTime = ParentOwnFixedNow;
                }

                _paused = value;
                RescheduleUpdateables(this);
                
                EffectiveScaleChangedEvent?.Invoke(this);
                // Fires for this clock's own flag only. Children see a parent's pause through
                // EffectiveScaleChangedEvent and through the parent's frozen own time.
                OnPausedEvent?.Invoke(this, _paused);
            }
        }

        public Timing ParentTime
        {
            get => _parentTiming;
            set
            {
                if (_parentTiming != null)
                {
                    _parentTiming.EffectiveScaleChangedEvent -= OnParentScaleChanged;
                    _parentTiming.OnResetEvent -= OnParentReset;
                }
                
                // Own time must be read under the old parent before the switch. The new parent's
                // current time then becomes the anchor, so Now continues across the change without
                // a jump.
                _ownSetTime = OwnNow;
                _ownSetFixedTime = OwnFixedNow;
                _parentTiming = value;
                _parentSetTime = ParentOwnNow;
                _parentSetFixedTime = ParentOwnFixedNow;

                if (_parentTiming != null)
                {
                    _parentTiming.EffectiveScaleChangedEvent += OnParentScaleChanged;
                    _parentTiming.OnResetEvent += OnParentReset;
                }
                
                EffectiveScaleChangedEvent?.Invoke(this);
            }
        }

        public Timing RootTime
        {
            get
            {
                var it = this;
                while (it.ParentTime != null)
                {
                    it = it.ParentTime;
                }

                return it;
            }
        }

        /// <summary>
        /// Uses the own flag only. An ancestor's pause propagates because the parent's own time
        /// stops, which makes the elapsed term zero.
        /// </summary>
        private TimeUnit OwnNow => _ownSetTime + (_paused ? TimeUnit.Zero : (ParentOwnNow - _parentSetTime) * Scale);
        private TimeUnit OwnFixedNow => _ownSetFixedTime + (_paused ? TimeUnit.Zero : (ParentOwnFixedNow - _parentSetFixedTime) * Scale);


        /// <summary>
        /// A root clock reads Unity's Time.time and Time.fixedTime directly.
        /// </summary>
        private TimeUnit ParentOwnNow => ParentTime?.OwnNow ?? TimeUnit.FromSeconds(Time.time);
        private TimeUnit ParentOwnFixedNow => ParentTime?.OwnFixedNow ?? TimeUnit.FromSeconds(Time.fixedTime);
        private TimeUnit ParentDelta => ParentTime?.Delta ?? TimeUnit.FromSeconds(Time.deltaTime);
        private TimeUnit ParentFixedDelta => ParentTime?.FixedDelta ?? TimeUnit.FromSeconds(Time.fixedDeltaTime);
        private float ParentCumulativeScale => ParentTime?.CumulativeScale ?? Time.timeScale;

        public delegate void EffectiveScaleChangedHandler(Timing timing);

        public delegate void OnPausedHandler(Timing timing, bool paused);

        public delegate void OnResetHandler(Timing timing);

        public event EffectiveScaleChangedHandler EffectiveScaleChangedEvent;
        public event OnPausedHandler OnPausedEvent;
        public event OnResetHandler OnResetEvent;


        /// <summary>
        /// All anchors start at zero. A new root's own time therefore equals Time.time until Reset,
        /// and a child's own time equals its parent's own time times Scale.
        /// </summary>
        public Timing()
        {
        }

        public Timing(GameObject timeSource)
        {
            _timeSource = timeSource;
        }

        /// <summary>
        /// Reset the local time clock to Now = 0.
        /// </summary>
        public void Reset()
        {
            // Sets own time to zero and anchors to the parent's current time, so Now becomes
            // StartTime. Subscribed children reset through OnParentReset, recursively.
            _ownSetTime = _ownSetFixedTime = TimeUnit.Zero;
            _parentSetTime = ParentOwnNow;
            _parentSetFixedTime = ParentOwnFixedNow;

            OnResetEvent?.Invoke(this);
        }

        /// <summary>
        /// Record all data necessary for serialization
        /// </summary>
        public TimingInstanceData RecordInstanceData()
        {
            // Stores own times rather than anchors, because the parent's time after loading will
            // differ.
            return new TimingInstanceData()
            {
                Paused = _paused,
                Scale = _scale,
                StartTime = StartTime,
                StartFixedTime = StartFixedTime,
                OwnNow = OwnNow,
                OwnFixedNow = OwnFixedNow
            };
        }

        /// <summary>
        /// Apply data after deserialization
        /// </summary>
        public void ProcessInstanceData(TimingInstanceData data)
        {
            _paused = data.Paused;
            _scale = data.Scale;
            StartTime = data.StartTime;
            StartFixedTime = data.StartFixedTime;
            _ownSetTime = data.OwnNow;
            _ownSetFixedTime = data.OwnFixedNow;
            // Anchors to whatever parent is set at call time, so own time resumes from the saved
            // value. No events fire and nothing is rescheduled.
            _parentSetTime = ParentOwnNow;
            _parentSetFixedTime = ParentOwnFixedNow;
        }

        public float GetScaleTowards(Timing other)
        {
            // For example, a cumulative scale of 2 against 0.5 gives 4. A zero divisor yields
            // infinity or NaN under float division.
            return CumulativeScale / other.CumulativeScale;
        }

        [DebuggerHidden]
        public IUpdateable Start(TimingScheduler.UpdateCallback cb, NextUpdate nextUpdate, Func<IUpdateable, Exception, UpdateableExceptionAction> catchException = null)
        {
            var scheduler = GetSchedulerInHierarchy();
            // Passes this Timing to the scheduler so the callback runs against it.
            var updateable = scheduler.Start(cb, nextUpdate, this, catchException);
            return updateable;
        }


        [DebuggerHidden]
        public IUpdateable Start(IEnumerator<NextUpdate> coroutine, Func<IUpdateable, Exception, UpdateableExceptionAction> catchException = null)
        {
            return Start(coroutine, NextUpdate.Now, false, catchException);
        }

        [DebuggerHidden]
        public IUpdateable Start(IEnumerator<NextUpdate> coroutine, NextUpdate nextUpdate, bool setCaller = false, Func<IUpdateable, Exception, UpdateableExceptionAction> catchException = null)
        {
            var scheduler = GetSchedulerInHierarchy();
            var updateable = scheduler.Start(coroutine, nextUpdate, this, setCaller, catchException);
            return updateable;
        }

        [DebuggerHidden]
        public NextUpdate Call(IEnumerator<NextUpdate> coroutine, Func<IUpdateable, Exception, UpdateableExceptionAction> catchException = null)
        {
            // Passes setCaller true and returns the updateable's WaitFor, which the calling
            // coroutine yields.
            var updateable = Start(coroutine, NextUpdate.Now, true, catchException);
            var ret = updateable.WaitFor();
            return ret;
        }

        [DebuggerHidden]
        public NextUpdate CallSafe(IEnumerator<NextUpdate> coroutine, Func<IUpdateable, Exception, UpdateableExceptionAction> catchException = null)
        {
            // Uses SafeExceptionHandler, which answers CatchException for every exception.
            var updateable = Start(coroutine, NextUpdate.Now, true, SafeExceptionHandler);
            var ret = updateable.WaitFor();
            return ret;
        }

        private static UpdateableExceptionAction SafeExceptionHandler(IUpdateable upd, Exception ex)
        {
            return UpdateableExceptionAction.CatchException;
        }

        public static void RunUntilComplete(IEnumerator<NextUpdate> coroutine)
        {
            // Builds a private root Timing with its own scheduler. The loop then pumps the Regular
            // and Fixed phases on the calling thread until the coroutine stops.
            var timing = new Timing();
            timing.Scheduler = new TimingScheduler(timing);

            var scheduler = timing.Scheduler;
            // Passes a null timing here, unlike the instance Start methods.
            var updatable = scheduler.Start(coroutine, NextUpdate.Now, null, false, null);

            while (!updatable.Stopped)
            {
                scheduler.Update(TimingScheduler.UpdatePhase.Regular);
                scheduler.Update(TimingScheduler.UpdatePhase.Fixed);
            }
        }

        public IUpdateableMonitor CreateMonitor()
        {
            var scheduler = GetSchedulerInHierarchy();
            var monitor = scheduler.CreateMonitor();
            return monitor;
        }

        public NextUpdate WaitFor(AsyncOperation op)
        {
            var monitor = CreateMonitor();
            // The AsyncOperation's completed callback wakes every updateable waiting on the
            // monitor.
            op.completed += o => monitor.PulseAll();
            return monitor.WaitFor();
        }

        public NextUpdate StartAndWaitFor(params IEnumerator<NextUpdate>[] coroutines)
        {
            return StartAndWaitFor(NextUpdate.Now, coroutines);
        }

        public NextUpdate StartAndWaitFor(NextUpdate nextUpdate, params IEnumerator<NextUpdate>[] coroutines)
        {
            // Each coroutine is started immediately, and then Call runs a coroutine that waits on
            // all of them. The returned wait ends once every one has stopped.
            return Call(
                WaitFor(
                    coroutines
                        .Select(c =>
                            Start(c))
                        .ToArray()), null);
        }

        public IEnumerator<NextUpdate> WaitFor(params IUpdateable[] updatables)
        {
            foreach (var updatable in updatables)
            {
                // Waits in array order. Because all are already running, the total wait lasts
                // until the slowest finishes.
                yield return updatable.WaitFor();
            }
        }

        private TimingScheduler GetSchedulerInHierarchy()
        {
            var scheduler = Scheduler;
            if (scheduler == null)
            {
                // Walks upward and takes the first ancestor that has a scheduler.
                for (var timingCursor = ParentTime; timingCursor != null; timingCursor = timingCursor.ParentTime)
                {
                    if (timingCursor.Scheduler != null)
                    {
                        scheduler = timingCursor.Scheduler;
                        break;
                    }
                }
            }

            if (scheduler == null)
            {
                throw new InvalidOperationException("Cannot find scheduler in Timing hierarchy");
            }

            return scheduler;
        }

        private void RescheduleUpdateables(Timing timing)
        {
            var scheduler = GetSchedulerInHierarchy();
            scheduler.RescheduleForTiming(timing);
        }


        private void OnParentScaleChanged(Timing parent)
        {
            // Forwards the event so that grandchildren are notified too.
            EffectiveScaleChangedEvent?.Invoke(this);
        }

        private void OnParentReset(Timing parent)
        {
            // Mirrors Reset: own time goes to zero against the parent's new time, and then this
            // clock's own children are notified.
            _ownSetTime = _ownSetFixedTime = TimeUnit.Zero;
            _parentSetTime = ParentOwnNow;
            _parentSetFixedTime = ParentOwnFixedNow;
            
            OnResetEvent?.Invoke(this);
        }

        public void WriteDebugInfo(TextWriter writer, string prefix)
        {
            writer.WriteLine(prefix + "[Timing]");
            writer.WriteLine(prefix + "  StartTime: " + StartTime);
            writer.WriteLine(prefix + "  StartFixedTime: " + StartFixedTime);
            writer.WriteLine(prefix + "  Now: " + Now);
            writer.WriteLine(prefix + "  FixedNow: " + FixedNow);
            writer.WriteLine(prefix + "  Delta: " + Delta);
            writer.WriteLine(prefix + "  FixedDelta: " + FixedDelta);
            writer.WriteLine(prefix + "  Scale: " + Scale);
            writer.WriteLine(prefix + "  CumulativeScale: " + CumulativeScale);
            writer.WriteLine(prefix + "  EffectiveScale: " + EffectiveScale);
            if (Scheduler == null)
            {
                writer.WriteLine(prefix + "  Scheduler: none");
            }
            else
            {
                writer.WriteLine(prefix + "  Scheduler:");
                Scheduler.WriteDebugInfo(writer, prefix + "    ");
            }

            if (ParentTime == null)
            {
                writer.WriteLine(prefix + "  ParentTime: none");
            }
            else
            {
                writer.WriteLine(prefix + "  ParentTime:");
                // Recurses up the parent chain, indenting each level by four more spaces.
                ParentTime.WriteDebugInfo(writer, prefix + "    ");
            }
        }
    }
}
