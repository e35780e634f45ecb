/*
 * Drives Timing, TimingScheduler and ExecuteOnMainThread through EngineLoop.RunFrame and checks
 * the order of logged steps: nested coroutines hand a result up, a paused child clock skips the
 * pause, one callback started twice resumes twice, and a throwing scheduled action does not stop
 * the next.
 */
using System.Collections.Generic;
using Base.Core;
using UnityEngine;
using Xunit;

namespace Tests.Base
{
    /// <summary>
    /// Time and EngineLoop are static and shared, so tests in this collection must not run in
    /// parallel.
    /// </summary>
    [Collection("EngineLoop")]
    public class TimingTests
    {
        private readonly List<string> _log = new List<string>();

        private IEnumerator<NextUpdate> Child() {
            _log.Add("child starts");
            yield return NextUpdate.NextFrame;
            _log.Add("child after a frame");
            yield return NextUpdate.Seconds(1f);
            _log.Add("child after a second");
            yield return NextUpdate.FinishWithResult(42);
        }

        private IEnumerator<NextUpdate> Parent(Timing timing) {
            _log.Add("parent starts");
            yield return timing.Call(Child());
            _log.Add("parent resumes with " + Timing.LastResult);
        }

        [Fact]
        public void NestedCoroutinesRunInOrderAcrossFramesAndHandBackTheResult() {
            var time = new GameObject("Time").AddComponent<TimeComponent>();
            var timing = time.Timing;

            var parent = timing.Start(Parent(timing));
            // No frame has run yet, so Start and Call must have run both bodies at once, up to the
            // child's first wait.
            Assert.Equal(new[] { "parent starts", "child starts" }, _log);

            EngineLoop.RunFrame(0.1f);
            Assert.Equal("child after a frame", _log[^1]);

            // 0.3 is below Time's one-third cap, so it counts in full: 0.3 seconds into the
            // one-second wait, the child is still waiting.
            EngineLoop.RunFrame(0.3f);
            Assert.Equal(3, _log.Count);
            Assert.False(parent.Stopped);

            // Three more frames make 1.2 seconds since the wait began, enough for the child to end
            // and for its 42 to reach the parent.
            for (int i = 0; i < 3; i++) {
                EngineLoop.RunFrame(0.3f);
            }
            Assert.Equal(new[] { "parent starts", "child starts", "child after a frame", "child after a second", "parent resumes with 42" }, _log);
            Assert.True(parent.Stopped);
            Object.Destroy(time.gameObject);
        }

        private IEnumerator<NextUpdate> WaitASecond() {
            yield return NextUpdate.Seconds(1f);
            _log.Add("woke");
        }

        [Fact]
        public void APausedChildClockHoldsItsWaitsAndDoesNotCountThePause() {
            var time = new GameObject("Time").AddComponent<TimeComponent>();
            var child = new Timing { ParentTime = time.Timing };
            child.Start(WaitASecond(), NextUpdate.Now);

            // 0.6 seconds of the one-second wait pass before the pause; the 0.9 seconds of paused
            // frames must not count.
            EngineLoop.RunFrame(0.3f);
            EngineLoop.RunFrame(0.3f);
            child.Paused = true;
            for (int i = 0; i < 3; i++) {
                EngineLoop.RunFrame(0.3f);
            }
            Assert.Empty(_log);
            child.Paused = false;
            // 0.6 plus 0.3 is 0.9, still short, and the next 0.2 makes 1.1; had the pause counted,
            // it would wake on this frame.
            EngineLoop.RunFrame(0.3f);
            Assert.Empty(_log);
            EngineLoop.RunFrame(0.2f);
            Assert.Equal(new[] { "woke" }, _log);
            Object.Destroy(time.gameObject);
        }

        [Fact]
        public void TwoCallbacksStartedWithOneDelegateBothWaitOnAMonitorAndBothResumeOnPulse() {
            var time = new GameObject("Time").AddComponent<TimeComponent>();
            var monitor = time.Timing.CreateMonitor();
            int calls = 0;
            // Both starts share this delegate and its one counter: calls 1 and 2 wait on the
            // monitor, and calls 3 and 4, after the pulse, return Never and stop both.
            TimingScheduler.UpdateCallback callback = t => ++calls <= 2 ? monitor.WaitFor() : NextUpdate.Never;
            var first = time.Timing.Start(callback, NextUpdate.Now);
            var second = time.Timing.Start(callback, NextUpdate.Now);

            monitor.PulseAll();
            EngineLoop.RunFrame(0.1f);
            Assert.Equal(4, calls);
            Assert.True(first.Stopped && second.Stopped);
            Object.Destroy(time.gameObject);
        }

        [Fact]
        public void AScheduledActionThatThrowsRunsOnceAndTheActionsAfterItStillRun() {
            var main = new GameObject("Main").AddComponent<ExecuteOnMainThread>();
            main.ScheduleAction(() => { _log.Add("throws"); throw new System.InvalidOperationException("scheduled fault"); });
            main.ScheduleAction(() => _log.Add("runs"));

            // Four frames leave room for a retried action to throw again; the log must show it
            // only once.
            for (int i = 0; i < 4; i++) {
                EngineLoop.RunFrame(0.1f);
            }
            Assert.Equal(new[] { "throws", "runs" }, _log);
            Object.Destroy(main.gameObject);
        }
    }
}
