/*
 * Holds an entity's stats and the statuses applied to it, and drives their lifetime. ApplyStatus
 * instantiates a status from its def through the DefRepository and runs OnApply while the status
 * sits on CurrentStatuses. Afterwards it keeps the status in Statuses only if the status is
 * lasting and still applied. Unapply requests made during a status's own callback are parked in
 * _statusesToRemove and settled once OnApply returns. Timed statuses drive a coroutine on Timing
 * that wakes at the earliest timer end and unapplies the expired ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Utils;
using UnityEngine;

namespace Base.Entities.Statuses
{
    public class StatusComponent : DefineableBehavior, IDebugInfoWriter
    {
        /// <summary>
        /// Stats of this entity; StatusComponent.AddStatModification routes status modifications
        /// here by stat name.
        /// </summary>
        public readonly StatsRepo StatsRepo = new StatsRepo();
        /// <summary>
        /// Lasting, applied statuses only; instant statuses are never added here.
        /// </summary>
        public readonly List<Status> Statuses = new List<Status>();
        /// <summary>
        /// Statuses whose unapply was requested while their own callback was running. ApplyStatus
        /// checks and clears this list after OnApply returns.
        /// </summary>
        private readonly List<Status> _statusesToRemove = new List<Status>();
        /// <summary>
        /// Statuses whose OnApply or OnUnapply is running right now; nested applies add more
        /// entries, and CurrentStatus reads the last one.
        /// </summary>
        public readonly List<Status> CurrentStatuses = new List<Status>();

        /// <summary>
        /// Handle of the UpdateStatuses loop. It is restarted for each new timed status and set to
        /// null when no timed status remains.
        /// </summary>
        protected IUpdateable _runningUpdate;
        public DefRepository Repo;

        public StatusComponentDef StatusDef => this.Def<StatusComponentDef>();
        public Status CurrentStatus => CurrentStatuses.LastOrDefault();
        private Timing _timing;
        /// <summary>
        /// Fetched on first use from the TimeSource on the same GameObject, then cached.
        /// </summary>
        public Timing Timing
        {
            get
            {
                if (_timing == null)
                {
                    _timing = GetComponent<TimeSource>().Timing;
                }
                return _timing;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            // ApplyStatus(StatusDef) needs this repository to instantiate statuses.
            Repo = GameUtl.Game().GetComponent<DefRepository>();
        }

        /// <summary>
        /// Calls Done on every status still in Statuses but does not unapply them.
        /// </summary>
        public override void Done()
        {
            foreach (Status status in Statuses)
            {
                status.Done();
            }

            base.Done();
        }

        public void AddStat(BaseStat stat)
        {
            StatsRepo.AddStat(stat);
        }

        public void RemoveStat(BaseStat stat)
        {
            StatsRepo.RemoveStat(stat);
        }

        public void AddStatModification(StatModification statMod)
        {
            if (!StatsRepo.AddStatModification(statMod))
            {
                Debug.LogError("Failed to add stat " + statMod.StatName + " to " + name);
            }
        }

        public void RemoveStatModification(StatModification statMod)
        {
            if (!StatsRepo.RemoveStatModification(statMod))
            {
                Debug.LogError("Failed to remove stat " + statMod.StatName + " to " + name);
            }
        }

        public BaseStat GetStat(string name, StatHolder owner = null)
        {
            return StatsRepo.GetStat(name, owner);
        }

        #region Get Statuses

        public bool HasStatus<T>() where T : Status
        {
            return Statuses.Any(e => e is T);
        }

        /// <summary>
        /// Compares Def, while GetStatus&lt;T&gt;(def) and GetStatuses&lt;T&gt;(def) compare
        /// BaseDef.
        /// </summary>
        public bool HasStatus(StatusDef def)
        {
            return Statuses.Any(e => e.Def == def);
        }
        
        public T GetStatus<T>() where T : Status
        {
            return (T)Statuses.FirstOrDefault(e => e is T);
        }

        public IEnumerable<T> GetStatuses<T>() where T : Status
        {
            return Statuses.Where(e => e is T).Cast<T>();
        }

        public IEnumerable<Status> GetStatusesOfType<T>() where T : StatusDef
        {
            return Statuses.Where(e => e.Def is T);
        }

        /// <summary>
        /// The cast throws InvalidCastException when the first status with that def is not a T.
        /// </summary>
        public T GetStatus<T>(StatusDef def) where T : Status
        {
            return (T)Statuses.FirstOrDefault(e => e.BaseDef == def);
        }

        public IEnumerable<T> GetStatuses<T>(StatusDef def) where T : Status
        {
            return Statuses.Where(e => e.BaseDef == def).Cast<T>();
        }

        public Status GetStatusByName(string statusName)
        {
            return GetStatusesByName(statusName).FirstOrDefault();
        }

        public IEnumerable<Status> GetStatusesByName(string statusName)
        {
            // Case-insensitive, so "Stunned" matches an EffectName of "stunned".
            return Statuses.Where(s => s.Def.EffectName.Equals(statusName, StringComparison.OrdinalIgnoreCase));
        }

        public T GetStatusFromSource<T>(object source) where T : Status
        {
            // Matches on Source alone and then casts to T. Source is compared by reference because
            // both sides are object, so two boxed copies of the same number do not match.
            return (T)Statuses.FirstOrDefault(e => e.Source == source);
        }

        public IEnumerable<T> GetStatusesFromSource<T>(object source) where T : Status
        {
            return Statuses.Where(e => e is T && e.Source == source).Cast<T>();
        }

        #endregion

        #region Apply Statuses

        /// <summary>
        /// Only Statuses is checked, and instant statuses never enter it, so an instant status is
        /// applied every time.
        /// </summary>
        public Status ApplyStatusIfUnique(StatusDef def)
        {
            return !Statuses.Any(s => s.Def == def) ? ApplyStatus(def) : null;
        }

        public Status ApplyStatusIfUnique(StatusDef def, object source)
        {
            return !Statuses.Any(s => s.Def == def && s.Source == source) ? ApplyStatus(def, source) : null;
        }

        public Status ApplyStatusIfUnique(StatusDef def, object source, object target)
        {
            return !Statuses.Any(s => s.Def == def && s.Source == source && s.Target == target) ? ApplyStatus(def, source, target) : null;
        }

        public Status ApplyStatus(StatusDef def, object source = null, object target = null)
        {
            // Source and Target are set before ApplyStatus so that OnApply can read them. The
            // status is returned even when it was instant or was removed during apply.
            Status status = Repo.Instantiate<Status>(def);
            status.Source = source;
            status.Target = target;
            ApplyStatus(status);
            return status;
        }

        public T ApplyStatus<T>(StatusDef def, object source = null) where T : Status
        {
            return (T)ApplyStatus(def, source);
        }

        #endregion

        #region Unapply Statuses
        /// <summary>
        /// A status whose callback is still running is only marked, and ApplyStatus resolves it
        /// afterwards. Otherwise it leaves Statuses and gets OnUnapply at once. That still runs,
        /// and raises OnStatusesChanged, when the status was not in Statuses.
        /// </summary>
        public void UnapplyStatus(Status status)
        {
            if (CurrentStatuses.Contains(status))
            {
                _statusesToRemove.Add(status);
            }
            else
            {
                RemoveStatus(status);
                CallUnapplyStatus(status);
            }
        }

        public void UnapplyAllStatuses()
        {
            // Iterates over a copy because UnapplyStatus removes entries from Statuses during the
            // loop.
            foreach (Status status in Statuses.ToArray())
            {
                if (status.Applied || Statuses.Contains(status))
                {
                    UnapplyStatus(status);
                }
            }
        }
        #endregion

        #region Call Apply/Unapply

        /// <summary>
        /// The status is on CurrentStatuses for the whole of OnApply, so a call to UnapplyStatus
        /// from inside it is deferred rather than run mid-apply. OnStatusApplied fires after that,
        /// for instant statuses too.
        /// </summary>
        private void CallApplyStatus(Status status)
        {
            Debug.Log(status.Def.name + " applied to " + name);
            CurrentStatuses.Add(status);
            status.OnApply(this);
            Global.RemoveLast(CurrentStatuses);
            OnStatusApplied?.Invoke(status);
        }

        private void CallUnapplyStatus(Status status)
        {
            Debug.Log(status.Def.name + " unapplied from " + name);
            CurrentStatuses.Add(status);
            status.OnUnapply();
            Global.RemoveLast(CurrentStatuses);
            OnStatusUnapplied?.Invoke(status);
        }
        #endregion


        #region Add/Remove Statuses
        
        /// <summary>
        /// There are three outcomes after OnApply. A lasting status that is still applied and not
        /// marked is stored. A lasting status that was marked gets OnUnapply at once and is never
        /// stored. An instant status, or one whose OnApply left Applied false, is neither stored
        /// nor unapplied here.
        /// </summary>
        public virtual void ApplyStatus(Status status)
        {
            CallApplyStatus(status);
            // Remove from _statusesToRemove if status was added to remove list while in the OnApply callback.
            bool wasMarkedToRemove = _statusesToRemove.Remove(status);
            if (!wasMarkedToRemove && !status.IsInstant && status.Applied)
            {
                AddStatus(status);
                if (status.IsTimed)
                {
                    // The running loop is replaced so that its next wake-up includes the new
                    // timer's end. For a timed status, Status.OnApply has already read Timing to
                    // build the timer, which fills _timing.
                    _runningUpdate?.Stop();
                    _runningUpdate = _timing.Start(UpdateStatuses());
                }
            }
            else if (wasMarkedToRemove && !status.IsInstant)
            {
                CallUnapplyStatus(status);
            }
        }

        /// <summary>
        /// Each pass unapplies expired timed statuses and sleeps until the earliest remaining end.
        /// For example, with ends at 12 and 15 and Now at 10, it waits 2 seconds, removes the first
        /// status, then waits 3 more.
        /// </summary>
        private IEnumerator<NextUpdate> UpdateStatuses()
        {
            while (true)
            {
                float nextEndTime = float.PositiveInfinity;
                
                // Walks backwards so that RemoveStatus can delete the current entry without
                // skipping the next one.
                for (int i = Statuses.Count() - 1; i >= 0; i--)
                {
                    Status status = Statuses[i];
                    // Statuses without a timer last until unapplied and are skipped here.
                    if (!status.IsTimed)
                    {
                        continue;
                    }
                    if (status.Timer.IsElapsed)
                    {
                        RemoveStatus(status);
                        CallUnapplyStatus(status);
                    }
                    else
                    {
                        nextEndTime = Mathf.Min(nextEndTime, (float)status.Timer.EndTime);
                    }
                }

                // With no timed status left, the loop clears its handle and ends, and a later
                // timed apply starts a new one.
                if (float.IsPositiveInfinity(nextEndTime))
                {
                    _runningUpdate = null;
                    yield break;
                }

                var secondsUntilNextEnd = (float)((TimeUnit)nextEndTime - _timing.Now);
                yield return NextUpdate.Seconds(secondsUntilNextEnd);
            }
        }

        private void AddStatus(Status status)
        {
            // AfterApply runs once the status is in Statuses, before OnStatusesChanged fires.
            Statuses.Add(status);
            status.AfterApply();
            OnStatusChanged();
        }

        private void RemoveStatus(Status status)
        {
            Statuses.Remove(status);
            OnStatusChanged();
        }
        #endregion

        /// <summary>
        /// OnStatusApplied and OnStatusUnapplied fire for each callback; OnStatusesChanged fires
        /// only when the Statuses list itself changes.
        /// </summary>
        public event Action<Status> OnStatusApplied;
        public event Action<Status> OnStatusUnapplied;
        public event Action OnStatusesChanged;

        protected void OnStatusChanged()
        {
            OnStatusesChanged?.Invoke();
        }

        public void WriteDebugInfo(TextWriter writer, string prefix)
        {
            writer.Write(prefix + "  Stats: ");
            foreach (BaseStat stat in StatsRepo.Stats)
            {
                // Null stats are skipped; a null status or def prints an empty name.
                if (stat != null)
                {
                    writer.Write(stat.DebugInfo() + "; ");
                }
            }
            writer.WriteLine();
            writer.Write(prefix + "  Statuses: ");
            foreach (Status status in Statuses)
            {
                writer.Write(status?.BaseDef?.name + ", ");
            }
            writer.WriteLine();
        }
    }
}
