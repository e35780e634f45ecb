/*
 * Runs work on the Unity main thread for other threads and bridges threads, tasks and jobs into
 * coroutines. Other threads queue actions under a lock. Each Update swaps the queued list for an
 * empty one and runs the swapped actions outside the lock. The very early execution order makes
 * Awake record the main thread before most other scripts run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Base.Utils.Dbg;
using Unity.Jobs;
using UnityEngine;
using Dbg = Base.Utils.Dbg;

namespace Base.Core {
    [DefaultExecutionOrder(-10000000)]
    public class ExecuteOnMainThread : MonoBehaviour {
        private System.Threading.Thread _mainThread;

        /// <summary>
        /// Two lists are swapped instead of copied, so Update holds the lock only for the swap. An
        /// action queued while a batch runs goes into the other list and runs on the next frame.
        /// </summary>
        private List<Action> _actions = new List<Action>();
        private List<Action> _currentActions = new List<Action>();

        private void Awake() {
            _mainThread = System.Threading.Thread.CurrentThread;
            Base.Utils.Dbg.Diag.Init(this);
        }

        public bool IsMainThread() {
            // Gives false until Awake has recorded the main thread.
            return Thread.CurrentThread.Equals(_mainThread);
        }

        public void ScheduleAction(Action action) {
            lock (this) {
                _actions.Add(action);
            }
        }

        private System.Collections.Generic.IEnumerator<NextUpdate> WaitAndSignal(System.Collections.Generic.IEnumerator<NextUpdate> coroutine, Semaphore sem) {
            yield return Timing.Current.Call(coroutine);
            sem.Release();
        }

        public void WaitForCoroutine(Timing timing, System.Collections.Generic.IEnumerator<NextUpdate> coroutine) {
            // The semaphore starts at zero with a maximum of one, so WaitOne blocks until the
            // coroutine's single Release. The caller must not be the main thread: the action only
            // starts in Update, which would never run while the main thread waits here.
            using (var sem = new System.Threading.Semaphore(0, 1)) {
                ScheduleAction(() => {
                    timing.Start(WaitAndSignal(coroutine, sem));
                });
                sem.WaitOne();
            }
        }

        public System.Collections.Generic.IEnumerator<NextUpdate> RunAsTask(System.Action taskAction) {
            // Captures the Timing that is current when the coroutine first runs, so this must be
            // started inside a running Timing.
            var timing = Timing.Current;
            var monitor = timing.CreateMonitor();
            // The action runs on the thread pool. The continuation logs every inner exception of a
            // faulted task and then queues the pulse back to the main thread, so the waiting
            // coroutine always resumes, whether the task failed or not.
            System.Threading.Tasks.Task.Factory.StartNew(taskAction).ContinueWith(task => {
                if (task.Status == TaskStatus.Faulted) {
                    foreach (var ex in task.Exception.InnerExceptions) {
                        Diag.LogException(ex, "Exception while executing task");
                    }
                }
                ScheduleAction(() => {
                    monitor.PulseAll();
                });
            });
            yield return monitor.WaitFor();
        }
        
        public System.Collections.Generic.IEnumerator<NextUpdate> WaitForJob(JobHandle job, bool flushScheduledJobs) {
            // Flushing pushes batched jobs to the workers so they can start before the polling
            // begins.
            if (flushScheduledJobs) JobHandle.ScheduleBatchedJobs();
            while (!job.IsCompleted)
                yield return NextUpdate.NextFrame;
            // The job is checked once per frame; Complete is still called after IsCompleted so the
            // main thread takes back ownership of the job's data.
            job.Complete();
        }

        private void Update() {
            lock (this) {
                Global.Swap(ref _actions, ref _currentActions);
            }
            foreach (var action in _currentActions) {
                try {
                    action();
                } catch (Exception ex) {
                    // A failing action is logged and the rest of the batch still runs.
                    Diag.LogException(ex, "Exception while executing scheduled action");
                }
            }
            // Cleared after running, so the list is empty when it is next swapped in to take new
            // actions.
            _currentActions.Clear();
        }
    }
}
