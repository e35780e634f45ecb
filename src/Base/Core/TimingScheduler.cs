/*
 * Runs callbacks and coroutines ("updateables") on a schedule driven by a Timing. Start wraps the
 * work in an Updateable and either calls it at once or hands it to ScheduleUpdateable.
 * ScheduleUpdateable files it into the next-frame, next-fixed or this-frame lists, the timed
 * binary heap, or a monitor's waiter list. Update(phase) moves that phase's next-frame list into
 * the this-frame list. In the Regular phase it first runs heap entries whose time has come, then
 * runs every this-frame entry through CallUpdateable, which reads the returned NextUpdate and
 * reschedules or stops the updateable. Caller/Callee links and monitors carry results, wake-ups
 * and exceptions between updateables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Base.Utils;
using Base.Utils.GameConsole;

namespace Base.Core
{
	public class TimingScheduler : IDebugInfoWriter
	{
		/// <summary>
		/// None means no Update is running; ScheduleUpdateable uses that to turn a ThisFrame
		/// request into NextFrame.
		/// </summary>
		public enum UpdatePhase
		{
			None,
			Fixed,
			Regular,
		}

		/// <summary>
		/// Called with the updateable's own Timing; the returned NextUpdate decides when it runs
		/// again, with Never or StopScheduler ending it.
		/// </summary>
		public delegate NextUpdate UpdateCallback(Timing time);

		////

		public UpdateStatus LastUpdateStatus { get; private set; }
		/// <summary>
		/// Set only while CallUpdateable is calling an updateable and restored afterwards, so it is
		/// null outside updates and UpdateableMonitor.WaitFor throws there.
		/// </summary>
		public IUpdateable CurrentUpdateable { get; private set; }
		/// <summary>
		/// Static and shared by all schedulers; CallUpdateable saves and restores the previous
		/// value so nested calls from another scheduler leave the outer one intact.
		/// </summary>
		public static TimingScheduler CurrentScheduler { get; private set; }
		/// <summary>
		/// Bumped by 2 at uint.MaxValue so it wraps to 1 rather than 0, the default
		/// LastUpdateNumber of a new updateable, which would otherwise look already processed.
		/// </summary>
		public uint UpdateNumber { get; private set; }
		public readonly Timing Timing;
		private UpdatePhase _updatePhase;

		/// <summary>
		/// When true, CreateUpdateable records each updateable's creation time and stack trace.
		/// </summary>
		[ConsoleVariable(Description = "Stores some debug info in the update scheduler")]
		public static bool DebugScheduler = false;

		/// <summary>
		/// Raised for exceptions thrown by an update call or by disposing a coroutine, before the
		/// updateable's own exception handling runs.
		/// </summary>
		public event Action<IUpdateable, Exception> OnUpdateableException;

		public TimingScheduler(Timing timing)
		{
			Timing = timing;
		}

		////

		private class Updateable : IUpdateable, IComparable<Updateable>, IEquatable<Updateable>, IIndexed
		{
			/// <summary>
			/// Wraps one callback or coroutine together with its scheduling state and its links to
			/// a calling or called updateable.
			/// </summary>
			public TimingScheduler Scheduler;
			public UpdateCallback Callback;
			public IEnumerator<NextUpdate> Coroutine;
			/// <summary>
			/// OwnNextUpdate converted into the scheduler's Timing; CompareTo orders the heap by it
			/// and UnscheduleUpdateable picks the list to clear from it.
			/// </summary>
			public NextUpdate SchedulerNextUpdate;
			/// <summary>
			/// Expressed in the updateable's own Timing; Stopped is derived from it.
			/// </summary>
			public NextUpdate OwnNextUpdate;
			/// <summary>
			/// Compared with UpdateNumber in CallUpdateable to skip a second call within the same
			/// Update.
			/// </summary>
			public uint LastUpdateNumber;
			private UpdateableMonitor _monitor;

			/// <summary>
			/// Created on first access, so debug output and stopping also create one.
			/// </summary>
			public IUpdateableMonitor Monitor => _monitor ?? (_monitor = new UpdateableMonitor(Scheduler));
			public Timing Timing { get; set; }
			public bool Stopped => OwnNextUpdate == NextUpdate.Never || OwnNextUpdate == NextUpdate.StopScheduler;
			public NextUpdate NextUpdate => OwnNextUpdate;
			public object Result { get; set; }
			public Exception Exception { get; set; }
			/// <summary>
			/// Caller is the coroutine that started this one with setCaller; it receives Result and
			/// Exception when this one stops.
			/// </summary>
			public Updateable Caller { get; set; }
			public Updateable Callee { get; set; }
			public event Action<IUpdateable> OnStop;
			public Func<IUpdateable, Exception, UpdateableExceptionAction> CatchException { get; set; }
			public int Index { get; set; } = -1;
			/// <summary>
			/// Position in the frame list it was last added to, or -1; UnscheduleUpdateable treats
			/// -1 here and in Index as not scheduled.
			/// </summary>
			public int NextFrameIndex { get; set; } = -1;

			public TimeUnit CreatedTime;
			public StackTrace StackTrace;

			/// <summary>
			/// Order matters: unschedule first, wake waiters unless propagating, notify OnStop,
			/// pass the outcome to the caller, stop any callee, dispose the coroutine, mark Never,
			/// and only then propagate the exception.
			/// </summary>
			private void StopInternal(Exception ex, object result, bool propagateException)
			{
				Scheduler.UnscheduleUpdateable(this);

				if (!propagateException)
				{
					// A normal stop restarts every waiter for ThisFrame instead of letting them
					// wait forever.
					Monitor?.PulseAll();
				}

				OnStop?.Invoke(this);

				if (Caller != null)
				{
					// Clearing Caller.Callee keeps the caller from stopping this updateable again.
					Caller.Callee = null;
					Caller.Result = result;
					Caller.Exception = ex;
				}

				// This updateable is taken off the callee's waiters before the callee stops,
				// because OwnNextUpdate is not yet Never here and the callee's PulseAll would
				// otherwise restart it.
				if (Callee != null)
				{
					((UpdateableMonitor)Callee.Monitor).RemoveWaitingUpdateable(this);
					Callee.Stop();
				}

				if (Coroutine != null)
				{
					try
					{
						Coroutine.Dispose();
					}
					catch (Exception e)
					{
						// Dispose failures are only reported through the event; stopping still
						// completes.
						Scheduler.OnUpdateableException?.Invoke(this, e);
					}
				}

				// StopScheduler is kept so CallUpdateable can still return UpdateStatus.Stopped.
				if (OwnNextUpdate != NextUpdate.Never && OwnNextUpdate != NextUpdate.StopScheduler)
				{
					OwnNextUpdate = NextUpdate.Never;
				}

				if (propagateException)
				{
					// Registering the caller as a waiter makes the following
					// Monitor.RaiseException reach it, so the exception climbs the call chain one
					// handler at a time.
					if (Caller != null)
					{
						((UpdateableMonitor)Monitor).AddUpdateableToWaiters(Caller);
					}

					Monitor?.RaiseException(ex);
				}
			}

			public int CompareTo(Updateable other)
			{
				return SchedulerNextUpdate.CompareTo(other.SchedulerNextUpdate);
			}

			/// <summary>
			/// Identity equality, so list Contains and Remove match only this instance.
			/// </summary>
			public bool Equals(Updateable other)
			{
				return ReferenceEquals(this, other);
			}

			public void Stop(object result = null)
			{
				StopInternal(null, result, false);
			}

			/// <summary>
			/// Unschedules first so the updateable never sits in two places, then schedules
			/// relative to its own Timing.Now.
			/// </summary>
			public void Restart(NextUpdate nextUpdate)
			{
				Scheduler.RescheduleUpdateable(this, nextUpdate);
			}

			public NextUpdate WaitFor()
			{
				return NextUpdate.WaitFor(this);
			}

			/// <summary>
			/// Only time-based requests are recomputed; frame and monitor requests keep their
			/// scheduler value.
			/// </summary>
			internal void UpdateSchedulerTime()
			{
				if (OwnNextUpdate.IsTime)
				{
					SchedulerNextUpdate = OwnNextUpdate.ConvertToTiming(Timing, Scheduler.Timing);
				}
			}

			/// <summary>
			/// With no CatchException handler the exception propagates. If the handler itself
			/// throws, action stays PropagateException, the stop and propagation still run, and the
			/// handler's exception is then rethrown wrapped.
			/// </summary>
			public void RaiseException(Exception ex)
			{
				UpdateableExceptionAction action = UpdateableExceptionAction.PropagateException;
				Exception catchEx = null;

				if (CatchException != null)
				{
					try
					{
						action = CatchException(this, ex);
					}
					catch (Exception ceh)
					{
						catchEx = ceh;
					}
				}

				switch (action)
				{
					case UpdateableExceptionAction.CatchException:
					{
						StopInternal(ex, null, false);
						break;
					}

					case UpdateableExceptionAction.PropagateException:
					{
						StopInternal(ex, null, true);
						break;
					}

					default:
					{
						// Any action other than CatchException or PropagateException is rejected.
						throw new InvalidOperationException($"Invalid exception action: {action}");
					}
				}

				if (catchEx != null)
				{
					throw new InvalidOperationException("Updateable exception handler threw an exception", catchEx);
				}
			}

			/// <summary>
			/// Clears the caller's Result and Exception before each step, so values left by an
			/// earlier callee are not read as this one's outcome.
			/// </summary>
			public NextUpdate Call()
			{
				if (Caller != null)
				{
					Caller.Result = null;
					Caller.Exception = null;
				}

				if (Callback != null)
				{
					return Callback(Timing);
				}
				else
				{
					// An exhausted coroutine is treated as returning Never.
					if (!Coroutine.MoveNext())
					{
						return NextUpdate.Never;
					}
					else
					{
						return Coroutine.Current;
					}
				}
			}

			/// <summary>
			/// Prints this updateable, then each waiter indented two more spaces, then the caller
			/// if it was not among the waiters, so a chain reads from callee up to its callers.
			/// </summary>
			public void WriteCallChain(TextWriter writer, string offset = "")
			{
				if (Coroutine != null)
				{
					writer.WriteLine($"{offset}Crt: {Coroutine} ONU: {OwnNextUpdate} SNU: {SchedulerNextUpdate}");
				}
				else
				{
					writer.WriteLine($"{offset}Upd: {Callback.Target.GetType().FullName}.{Callback.Method.Name} ONU: {OwnNextUpdate} SNU: {SchedulerNextUpdate}");
				}

				bool foundCaller = false;

				if (((UpdateableMonitor)Monitor)?.Waiters != null)
				{
					foreach (var waiter in ((UpdateableMonitor)Monitor).Waiters)
					{
						waiter.WriteCallChain(writer, "  " + offset);

						if (waiter == Caller)
						{
							foundCaller = true;
						}
					}
				}

				if (Caller != null && !foundCaller)
				{
					Caller.WriteCallChain(writer, "  " + offset);
				}
			}

			public override string ToString()
			{
				var sw = new StringWriter();
				WriteCallChain(sw);
				return sw.ToString();
			}
		}

		/// <summary>
		/// Keeps waiters in FIFO order and mirrors them into the scheduler's _waitingUpdateables
		/// for the debug dump.
		/// </summary>
		private class UpdateableMonitor : IUpdateableMonitor
		{
			public IList<Updateable> Waiters;
			private readonly TimingScheduler _timingScheduler;

			public UpdateableMonitor(TimingScheduler timingScheduler)
			{
				_timingScheduler = timingScheduler;
			}

			/// <summary>
			/// The returned NextUpdate carries this monitor; when the running updateable returns
			/// it, ScheduleUpdateable adds it to Waiters.
			/// </summary>
			public NextUpdate WaitFor()
			{
				if (_timingScheduler.CurrentUpdateable == null)
				{
					throw new InvalidOperationException("Wait should be called from within an Update method or coroutine");
				}

				return new NextUpdate(this);
			}

			private void RestartWaiter(Updateable waiter)
			{
				// A waiter that already stopped is not restarted, but it is still removed from the
				// scheduler's waiting list.
				if (!waiter.Stopped)
				{
					waiter.Restart(NextUpdate.ThisFrame);
				}

				_timingScheduler.RemoveUpdateableFromMonitor(waiter, this);
			}

			public void Pulse()
			{
				if (Waiters == null || Waiters.Count == 0)
				{
					return;
				}

				// Only the earliest waiter is woken.
				RestartWaiter(Waiters[0]);
				Waiters.RemoveAt(0);
			}

			public void PulseAll()
			{
				if (Waiters == null || Waiters.Count == 0)
				{
					return;
				}

				foreach (var waiter in Waiters)
				{
					RestartWaiter(waiter);
				}

				Waiters.Clear();
			}

			/// <summary>
			/// Iterates over a copy because each waiter's RaiseException runs handlers and stop
			/// logic that can change the scheduler's lists.
			/// </summary>
			public void RaiseException(Exception e)
			{
				if (Waiters == null || Waiters.Count == 0)
				{
					return;
				}

				foreach (var waiter in Waiters.ToList())
				{
					waiter.RaiseException(e);
				}
			}

			public void AddUpdateableToWaiters(Updateable updateable)
			{
				if (Waiters == null)
				{
					Waiters = new List<Updateable>();
				}

				// A second wait on the same monitor by the same updateable is ignored.
				if (!Waiters.Contains(updateable))
				{
					Waiters.Add(updateable);
					_timingScheduler.AddUpdateableToMonitor(updateable, this);
				}
			}

			public void RemoveWaitingUpdateable(Updateable updateable)
			{
				Waiters?.Remove(updateable);
				_timingScheduler.RemoveUpdateableFromMonitor(updateable, this);
			}
		}

		////

		private readonly IList<Updateable> _nextFixedUpdateables = new List<Updateable>();
		/// <summary>
		/// Moved into _thisFrameUpdateables at the start of the Regular phase; entries can be null
		/// holes left by unscheduling.
		/// </summary>
		private readonly IList<Updateable> _nextFrameUpdateables = new List<Updateable>();
		/// <summary>
		/// Cleared at the end of every Update; entries added during the loop still run in the same
		/// pass.
		/// </summary>
		private readonly IList<Updateable> _thisFrameUpdateables = new List<Updateable>();
		/// <summary>
		/// Read by WriteDebugInfo to list updateables blocked on monitors.
		/// </summary>
		private readonly IList<Updateable> _waitingUpdateables = new List<Updateable>();
		/// <summary>
		/// Ordered by SchedulerNextUpdate and drained only in the Regular phase.
		/// </summary>
		private readonly BinaryHeap<Updateable> _timedUpdateables = new BinaryHeap<Updateable>();

		[DebuggerHidden]
		public IUpdateable Start(UpdateCallback cb, NextUpdate nextUpdate, Timing timing = null, Func<IUpdateable, Exception, UpdateableExceptionAction> catchException = null)
		{
			timing = timing ?? Timing;
			var upd = CreateUpdateable(nextUpdate, timing);
			upd.Callback = cb;
			upd.CatchException = catchException;

			if (nextUpdate == NextUpdate.Now)
			{
				LastUpdateStatus = CallUpdateable(timing.Now, upd);
			}
			else
			{
				LastUpdateStatus = UpdateStatus.Added;
			}

			return upd;
		}

		[DebuggerHidden]
		public IUpdateable Start(IEnumerator<NextUpdate> coroutine, NextUpdate nextUpdate, Timing timing = null, bool setCaller = false, Func<IUpdateable, Exception, UpdateableExceptionAction> catchException = null)
		{
			timing = timing ?? Timing;
			var upd = CreateUpdateable(nextUpdate, timing);
			upd.Coroutine = coroutine;
			upd.CatchException = catchException;

			// Links to the running updateable so it gets this coroutine's result or exception;
			// outside an update CurrentUpdateable is null and no link is made.
			Updateable caller = setCaller ? (Updateable)CurrentUpdateable : null;

			if (caller != null)
			{
				upd.Caller = caller;
				caller.Callee = upd;
			}

			if (nextUpdate == NextUpdate.Now)
			{
				LastUpdateStatus = CallUpdateable(timing.Now, upd);
			}
			else
			{
				LastUpdateStatus = UpdateStatus.Added;
			}

			return upd;
		}

		public void Update(UpdatePhase phase)
		{
			using (new UnityProfilerScope(phase == UpdatePhase.Regular ? "TimingScheduler.Update(Regular)" : "TimingScheduler.Update(Fixed)"))
			{
				_updatePhase = phase;
				var isFixedUpdate = phase == UpdatePhase.Fixed;

				// Calculate next update number. Store the number in order to not update
				// the same updateable in nested Update calls.
				UpdateNumber += UpdateNumber == uint.MaxValue ? 2u : 1u;

				// Add all next frame updateables
				var schedulerNextFrameUpdateables = isFixedUpdate ? _nextFixedUpdateables : _nextFrameUpdateables;

				// In the Fixed phase the next-fixed list is moved instead, so each kind runs only
				// in its own phase.
				if (schedulerNextFrameUpdateables.Count > 0)
				{
					_thisFrameUpdateables.AddRange(schedulerNextFrameUpdateables);
					schedulerNextFrameUpdateables.Clear();
				}

				bool wasStopped = false;

				// The time we proocess timed updateables to. Looked up from the updateable heap.
				var lastSchedulerTime = isFixedUpdate ? Timing.FixedNow : Timing.Now;

				// Heap entries are run only in the Regular phase.
				if (!isFixedUpdate)
				{
					// Normal updates handle the heap of scheduled updates
					while (_timedUpdateables.Count > 0)
					{
						var next = _timedUpdateables.Peek(0);
						var nextTime = next.SchedulerNextUpdate.NextTime;

						if (!nextTime.IsValid)
						{
							throw new InvalidOperationException($"Not valid next update time in: {next}");
						}

						// The heap is ordered by time, so the first future entry ends the loop.
						if (nextTime > lastSchedulerTime)
						{
							break;
						}

						_timedUpdateables.Pop();

						if (CallUpdateable(next.Timing.Now, next) == UpdateStatus.Stopped)
						{
							// Lowering the limit stops the loop at this time: with Now 10 and
							// entries at 4, 6 and 8, a StopScheduler at 6 leaves the entry at 8
							// for a later Update.
							lastSchedulerTime = nextTime;
							wasStopped = true;
						}
					}
				}

				// After heap processing, all updateables scheduled for this frame are in _thisFrameUpdateables,
				// and some of them maybe might be added by the heap processing loop.
				// All of those must be processed here.
				for (int i = 0; i < _thisFrameUpdateables.Count; ++i)
				{
					var next = _thisFrameUpdateables[i];

					// _thisFrameUpdateables may have holes
					if (next == null)
					{
						continue;
					}

					// Reset because the list is cleared after the loop and the index would be
					// stale.
					next.NextFrameIndex = -1;
					// The processed scheduler time is converted into the updateable's own Timing
					// before the call.
					var nextTimeInSchedulerTiming = NextUpdate.ConvertToTime(lastSchedulerTime, Timing, next.Timing);

					if (CallUpdateable(nextTimeInSchedulerTiming, next) == UpdateStatus.Stopped)
					{
						wasStopped = true;
					}
				}

				// Cleanup for the next frame
				_thisFrameUpdateables.Clear();
				LastUpdateStatus = wasStopped ? UpdateStatus.Stopped : UpdateStatus.Updated;
				_updatePhase = UpdatePhase.None;
			}
		}


		[DebuggerHidden]
		private UpdateStatus CallUpdateable(TimeUnit updateableNow, Updateable updateable)
		{
			var prevScheduler = CurrentScheduler;
			var prevUpdateable = CurrentUpdateable;
			NextUpdate nextUpdate;

			// First do the updateable call. When updateable Callable NextUpdate is:
			// - Never, the updateable is cleaned up and not scheduled again
			// - Continue, it is directly re-called
			// - Some other, it is rescheduled with nexUpdate as the trigger
			// When updateable throws an exception, the scheduler re-starts and
			// exception is propagated up the call chain.
			do
			{
				nextUpdate = NextUpdate.Never;

				try
				{
					CurrentScheduler = this;
					CurrentUpdateable = updateable;

					// If updateable timing is paused, it only updates on next updates and next frames
					if (updateable.Timing.Paused && (updateable.OwnNextUpdate == NextUpdate.NextFrame || updateable.OwnNextUpdate == NextUpdate.ThisFrame || updateable.OwnNextUpdate == NextUpdate.NextFixed))
					{
						nextUpdate = updateable.OwnNextUpdate;
					}
					else if (updateable.SchedulerNextUpdate.IsTimeOrNextFrame && updateable.LastUpdateNumber == UpdateNumber)
					{
						// Protect against recursion here. Heap can contain duplicate entries when restarting coroutine with NextUpdate.Now while it is still running.
						nextUpdate = updateable.OwnNextUpdate;
					}
					else
					{
						nextUpdate = updateable.Call();
					}

					// If updateable was stopped during the Call, return the NextUpdate it asked but don't reschedule.
					// We have to took at the update.Stopped too, since the Updateable can be Restarted during the update call.
					if (updateable.Stopped)
					{
						// An updateable that stopped or restarted itself during the call keeps its
						// own request, which the early return below uses.
						nextUpdate = updateable.OwnNextUpdate;
					}
				}
				catch (Exception ex)
				{
					// After an exception nextUpdate stays Never, and RaiseException has already
					// stopped the updateable, so the early return below is taken.
					OnUpdateableException?.Invoke(updateable, ex);
					updateable.RaiseException(ex);
				}
				finally
				{
					CurrentScheduler = prevScheduler;
					CurrentUpdateable = prevUpdateable;
				}
			} while (nextUpdate == NextUpdate.Continue);

			// Mark that updateable has been processed
			updateable.LastUpdateNumber = UpdateNumber;

			// Any request that is not a special value, a frame request or a monitor wait must
			// carry a valid time.
			if (nextUpdate != NextUpdate.Never
				&& nextUpdate != NextUpdate.StopScheduler
				&& nextUpdate != NextUpdate.NextFrame
				&& nextUpdate != NextUpdate.NextFixed
				&& nextUpdate != NextUpdate.ThisFrame
				&& !nextUpdate.IsTimeOrNextFrame
				&& nextUpdate.Monitor == null
			)
			{
				if (!nextUpdate.NextTime.IsValid)
				{
					throw new InvalidOperationException("Invalid NextUpdate returned from updateable: " + updateable + " " + nextUpdate);
				}
			}

			// Return from stopped update
			if (updateable.Stopped)
			{
				// Only StopScheduler turns into UpdateStatus.Stopped, which makes Update report a
				// stopped frame.
				return nextUpdate == NextUpdate.StopScheduler ? UpdateStatus.Stopped : UpdateStatus.Updated;
			}

			updateable.OwnNextUpdate = nextUpdate;

			// If coroutine or update wants to be stopped, they return Never or StopScheduler.
			if (nextUpdate == NextUpdate.Never || nextUpdate == NextUpdate.StopScheduler)
			{
				// The request's Result is handed to the caller through Stop.
				updateable.Stop(nextUpdate.Result);

				if (nextUpdate == NextUpdate.StopScheduler)
				{
					return UpdateStatus.Stopped;
				}
			}
			else
			{
				// Relative times are measured from updateableNow, the updateable's own clock at
				// this call.
				ScheduleUpdateable(updateableNow, updateable, nextUpdate);
			}

			return UpdateStatus.Updated;
		}

		public IUpdateableMonitor CreateMonitor()
		{
			return new UpdateableMonitor(this);
		}

		private void AddUpdateableToMonitor(Updateable updateable, UpdateableMonitor monitor)
		{
			_waitingUpdateables.Add(updateable);
		}

		private void RemoveUpdateableFromMonitor(Updateable updateable, UpdateableMonitor monitor)
		{
			_waitingUpdateables.Remove(updateable);
		}

		/// <summary>
		/// Never is rejected; Now is left unscheduled because Start calls the updateable right
		/// away.
		/// </summary>
		private Updateable CreateUpdateable(NextUpdate nextUpdate, Timing timing)
		{
			if (nextUpdate == NextUpdate.Never)
			{
				throw new InvalidOperationException("Trying to schedule for Never");
			}

			var upd = new Updateable() { Scheduler = this,  Timing = timing ?? Timing };

			if (DebugScheduler)
			{
				upd.CreatedTime = Timing.Now;
				upd.StackTrace = new StackTrace();
			}

			if (nextUpdate != NextUpdate.Now)
			{
				ScheduleUpdateable(upd.Timing.Now, upd, nextUpdate);
			}

			return upd;
		}

		/// <summary>
		/// Accepts only frame requests, time requests or monitor waits, and files the updateable
		/// into exactly one place, except time-or-next-frame, which uses two.
		/// </summary>
		private void ScheduleUpdateable(TimeUnit updateableNow, Updateable updateable, NextUpdate nextUpdate)
		{
			if (nextUpdate != NextUpdate.NextFrame
				&& nextUpdate != NextUpdate.NextFixed
				&& nextUpdate != NextUpdate.ThisFrame
				&& !nextUpdate.IsTimeOrNextFrame
				&& !nextUpdate.IsTime
				&& nextUpdate.Monitor == null
			)
			{
				throw new InvalidOperationException(string.Format("Scheduling updateable with invalid NextUpdate: {0} {1}", updateable, nextUpdate));
			}

			if (nextUpdate.Monitor != null)
			{
				((UpdateableMonitor)nextUpdate.Monitor).AddUpdateableToWaiters(updateable);
				return;
			}

			if (nextUpdate.IsTime && nextUpdate.Relative)
			{
				// Relative times are fixed against the updateable's own clock so later frames do
				// not shift them.
				nextUpdate = nextUpdate.ConvertToAbsolute(updateableNow);
			}

			if (nextUpdate == NextUpdate.ThisFrame)
			{
				// NextThisFrame cannot be honored when:
				// - called outside any update (e.g. coroutine started from Main)
				// - updateable is paused (updates when new NextUpdate is returned)

				if (_updatePhase == UpdatePhase.None || updateable.Timing.Paused)
				{
					nextUpdate = NextUpdate.NextFrame;
				}
			}

			updateable.OwnNextUpdate = nextUpdate;
			// If trigger has a timing that causes it to run with a pause in the scheduler (evil!),
			// still schedule according to scheduler time.
			var schedulerTimeNextUpdate = nextUpdate.IsTime ? nextUpdate.ConvertToTiming(updateable.Timing, Timing) : nextUpdate;
			updateable.SchedulerNextUpdate = schedulerTimeNextUpdate;

			// NextFrame and NextFixed entries record their index so UnscheduleUpdateable can blank
			// the slot without searching.
			if (nextUpdate == NextUpdate.NextFrame)
			{
				_nextFrameUpdateables.Add(updateable);
				updateable.NextFrameIndex = _nextFrameUpdateables.Count - 1;
			}
			else if (nextUpdate == NextUpdate.NextFixed)
			{
				_nextFixedUpdateables.Add(updateable);
				updateable.NextFrameIndex = _nextFixedUpdateables.Count - 1;
			}
			else if (nextUpdate == NextUpdate.ThisFrame)
			{
				_thisFrameUpdateables.Add(updateable);
				updateable.NextFrameIndex = _thisFrameUpdateables.Count - 1;
			}
			else if (nextUpdate.IsTimeOrNextFrame)
			{
				// Placed both in the next-frame list and in the heap so either can trigger it; the
				// LastUpdateNumber check keeps a second entry in the same Update from calling it
				// twice.
				_nextFrameUpdateables.Add(updateable);
				updateable.NextFrameIndex = _nextFrameUpdateables.Count - 1;
				_timedUpdateables.Push(updateable);
			}
			else
			{
				_timedUpdateables.Push(updateable);
			}
		}

		private void RescheduleUpdateable(Updateable updateable, NextUpdate nextUpdate)
		{
			UnscheduleUpdateable(updateable);
			ScheduleUpdateable(updateable.Timing.Now, updateable, nextUpdate);
		}

		/// <summary>
		/// Blanks the slot instead of removing it so other entries' NextFrameIndex values stay
		/// valid while Update iterates; the identity check skips stale indexes.
		/// </summary>
		private void RemoveUpdateableFromList(Updateable updateable, IList<Updateable> list)
		{
			if (updateable.NextFrameIndex >= 0 && updateable.NextFrameIndex < list.Count)
			{
				if (list[updateable.NextFrameIndex] == updateable)
				{
					list[updateable.NextFrameIndex] = null;
				}
			}
		}

		private void UnscheduleUpdateable(Updateable updateable)
		{
			if (updateable.Index != -1 || updateable.NextFrameIndex != -1)
			{
				// Frame entries are also looked for in _thisFrameUpdateables, because Update moves
				// them there.
				if (updateable.SchedulerNextUpdate == NextUpdate.NextFrame)
				{
					RemoveUpdateableFromList(updateable, _nextFrameUpdateables);
					RemoveUpdateableFromList(updateable, _thisFrameUpdateables);
					updateable.NextFrameIndex = -1;
				}
				else if (updateable.SchedulerNextUpdate == NextUpdate.NextFixed)
				{
					RemoveUpdateableFromList(updateable, _nextFixedUpdateables);
					RemoveUpdateableFromList(updateable, _thisFrameUpdateables);
					updateable.NextFrameIndex = -1;
				}
				else if (updateable.SchedulerNextUpdate == NextUpdate.ThisFrame)
				{
					RemoveUpdateableFromList(updateable, _thisFrameUpdateables);
					updateable.NextFrameIndex = -1;
				}
				else if (updateable.SchedulerNextUpdate.IsTimeOrNextFrame)
				{
					RemoveUpdateableFromList(updateable, _nextFrameUpdateables);
					RemoveUpdateableFromList(updateable, _thisFrameUpdateables);
					updateable.NextFrameIndex = -1;
					_timedUpdateables.Remove(updateable);
				}
				else
				{
					_timedUpdateables.Remove(updateable);
				}
			}
		}

		/// <summary>
		/// Recomputes the scheduler time of every heap entry and then rebuilds the heap, since
		/// changed keys would otherwise break its order.
		/// </summary>
		public void RescheduleForTiming(Timing timing)
		{
			foreach (var upd in _timedUpdateables)
			{
				upd.UpdateSchedulerTime();
			}

			_timedUpdateables.Heapify();
		}

		[ConsoleCommand(Command = "dmpsch", Description = "- dumps the current state of the update scheduler")]
		public static void DumpScheduler(Base.Utils.GameConsole.IConsole console)
		{
			// Finds the scheduler through the game's TimeSource component; prints nothing when one
			// is not found.
			var scheduler = GameUtl.Game().GetComponent<TimeSource>()?.Timing?.Scheduler;

			if (scheduler != null)
			{
				var sw = new StringWriter();
				scheduler.WriteDebugInfo(sw, "");

				foreach (var line in sw.ToString().Split('\n'))
				{
					console.WriteLine(line);
				}
			}
		}

		/// <summary>
		/// Dumps the clock, the heap, both next-frame lists and the monitor waiters; frame lists
		/// may contain null holes, which are skipped.
		/// </summary>
		public void WriteDebugInfo(TextWriter writer, string prefix)
		{
			writer.WriteLine(prefix + "[Timing scheduler]");

			writer.WriteLine(prefix + $"Timing Now: {Timing.Now} Delta: {Timing.Delta} FixedNow: {Timing.FixedNow} FixedDelta: {Timing.FixedDelta}");

			writer.WriteLine(prefix + "  Heap updateables:");
			_timedUpdateables.ForEach(upd => upd.WriteCallChain(writer, prefix + "    "));

			writer.WriteLine(prefix + "  Next frame updateables:");
			_nextFrameUpdateables.ForEach(upd => upd?.WriteCallChain(writer, prefix + "    "));

			writer.WriteLine(prefix + "  Next frame fixed updateables:");
			_nextFixedUpdateables.ForEach(upd => upd?.WriteCallChain(writer, prefix + "    "));

			writer.WriteLine(prefix + "  Waiting for monitors:");

			for (int i = 0, cnt = _waitingUpdateables.Count; i < cnt; ++i)
			{
				var upd = _waitingUpdateables[i];

				// Waiters with a callee are left out here, since a caller is printed beneath its
				// callee's chain.
				if (upd.Callee == null)
				{
					upd.WriteCallChain(writer, prefix + "    ");
				}
			}
		}
	}
}
