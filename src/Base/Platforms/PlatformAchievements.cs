/*
 * Tracks achievement progress locally and sends it to the platform. Init builds progress data for
 * every achievement definition, keyed by platform id, with one counter per unlock requirement.
 * SetAchievements then links the platform's achievement list to that data and spreads each
 * reported percentage across the counters. NotifyGameEvent and the two progress-update methods
 * queue updates. The UpdateAchievements coroutine sends these one at a time through the abstract
 * SetAchievementProgress, and saves the whole progress record after each one when UseLocalStorage
 * is true. LoadAchievementProgress restores counters from that record by matching definitions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Serialization;
using Base.Serialization.General;
using Base.UI.MessageBox;
using Base.Utils;
using Base.Utils.Dbg;
using I2.Loc;
using UnityEngine;
using Dbg = Base.Utils.Dbg;

namespace Base.Platforms
{
    /// <summary>
    ///     NOTE: In order to be able to handle having multiple simultaneous users for some platforms
    ///     (eg. XBox One), the caller should update the achievements any time a new controller is
    ///     assigned or removed from the Joystick referred to in the given UserData instance.
    ///     Same goes for all the other entities (eg. entitlements) tied to a user.
    /// 
    /// </summary>
    public abstract class PlatformAchievements
    {
        public delegate void AchievementsLoadedHandler(IList<Achievement> achievements);
        public delegate void AchievementUpdatedHandler(Achievement achievement, bool achieved);

        /// <summary>
        ///     Mapping of platform-specific achievementId -> AchievementData
        /// </summary>
        public Dictionary<string, AchievementProgressData> PlatformId2AchievementData;

        /// <summary>
        /// Set by SetAchievements; this is the user passed to every platform SetAchievementProgress
        /// call that UpdateAchievements makes.
        /// </summary>
        public UserData User;
        /// <summary>
        /// Platform-reported achievements; while this is null, NotifyGameEvent and both
        /// progress-update methods return without doing anything.
        /// </summary>
        public List<Achievement> Achievements;

        /// <summary>
        ///     Return the platform-specific achievementId for the specified achievement definition.
        /// </summary>
        public abstract string GetPlatformId(AchievementDef achievementDef);

        /// <summary>
        ///     Retrieve all the achievements for the currently logged-in user.
        /// </summary>
        public abstract void GetAllAchievements(UserData user, Action<List<Achievement>> achievementsAvailable);

        /// <summary>
        /// Raised once at the end of SetAchievements with the whole list, after the per-achievement
        /// update events; it is not raised when the list is null.
        /// </summary>
        public event AchievementsLoadedHandler AchievementsLoadedEvent;
        /// <summary>
        /// SetAchievements raises this for each achievement that has progress data, with achieved
        /// true only at exactly 100 percent. NotifyGameEvent raises it with true for each
        /// achievement that a notification completes.
        /// </summary>
        public event AchievementUpdatedHandler AchievementUpdatedEvent;

        /// <summary>
        /// Init must have run first, because the platform ids are looked up in
        /// PlatformId2AchievementData.
        /// </summary>
        public void SetAchievements(UserData user, List<Achievement> achievements)
        {
            User = user;
            Achievements = achievements;

            if (Achievements == null)
                return;

            foreach (var ach in Achievements)
            {
                AchievementProgressData achData;
                PlatformId2AchievementData.TryGetValue(ach.PlatformId, out achData);
                // Achievements that no definition covers keep a null AchievementData, so the
                // notify and progress-update methods skip them or fail to match them.
                if (achData == null)
                {
                    Dbg.Diag.LogError(
                        "SetAchievements() received data for achievement " + ach.Name + " with platform Id " +
                        ach.PlatformId + " that has no associated achievement def!");
                    continue;
                }

                ach.AchievementData = achData;

                // Counters are brought up to the platform's percentage before the event fires, so
                // handlers see local data that agrees with it.
                UpdateAchievementProgressCounts(achData, ach.ProgressPercent);
                AchievementUpdatedEvent?.Invoke(ach, ach.ProgressPercent == 100);
            }

            AchievementsLoadedEvent?.Invoke(Achievements);
        }

        private void UpdateAchievementProgressCounts(AchievementProgressData achievementData, uint progressPercent)
        {
            var cumulativeTargetCounts = achievementData.CimulativeTargetCounts;
            var cumulativeCounts = (int)achievementData.CumulativeCounts;
            // Counter units still missing to reach the reported percentage. For example, targets
            // 10 and 20 with counts 0 and 0 at 50 percent give 30*50/100 - 0 = 15. A zero or
            // negative result leaves every counter unchanged, so this path never lowers local
            // progress.
            var increments = (int)((int)cumulativeTargetCounts * (long)progressPercent / 100) - cumulativeCounts;

            // Each pass walks the counters in order; the outer loop repeats while units remain and
            // some counter still has room.
            while (increments > 0 && achievementData.ProgressCounts.Any(p => !p.IsFull))
            {
                for (var i = 0; i < achievementData.ProgressCounts.Count; i++)
                {
                    // we basically progress by a step that's : 
                    // stepSize = remaining notify count / remaining # of notifications to make
                    var numNonFullCounts = Enumerable.Range(i, achievementData.ProgressCounts.Count - i)
                                                     .Sum(j => achievementData.ProgressCounts[j].IsFull ? 0 : 1);
                    // Every counter from i onward is full, so no later counter can take units.
                    if (numNonFullCounts == 0)
                        break;

                    // this is how much we have remaining to notify until we reach target
                    var remaining = (int)(achievementData.ProgressCounts[i].NotifyTarget.TargetCount -
                                          achievementData.ProgressCounts[i].Count);
                    // Continuing the example: at i=0 there are 2 non-full counters, so the step is
                    // min(ceil(15/2), 10) = 8, leaving 7; at i=1 there is 1, so the step is min(7,
                    // 20) = 7, ending at counts 8 and 7.
                    var stepSize = Mathf.Min(Mathf.CeilToInt((float)increments / numNonFullCounts), remaining);

                    // The step is capped by the counter's remaining room, so a counter never
                    // passes its target; a full counter gets a step of 0.
                    achievementData.ProgressCounts[i].Count += (uint)stepSize;
                    increments -= stepSize;
                }
            }
        }

        /// <summary>
        /// Adds count to the first requirement of each achievement that listens for notifyDef,
        /// capped at that requirement's target; requirements that are already full are skipped and
        /// produce no update.
        /// </summary>
        public void NotifyGameEvent(AchievementNotifyDef notifyDef, uint count = 1)
        {
            if (Achievements == null)
                return;

            var achievementUpdates = new List<AchievementUpdateData>();
            var achievementsCompleted = new List<AchievementUpdateData>();

            foreach (var ach in Achievements)
            {
                var progressCount = ach.AchievementData?.ProgressCounts.FirstOrDefault(p => p.NotifyTarget.AchievementNotifyDef == notifyDef);
                if (progressCount != null && !progressCount.IsFull)
                {
                    progressCount.Count = (uint)Mathf.Min((int)(progressCount.Count + count), (int)progressCount.NotifyTarget.TargetCount);
                    // The progress sent to the platform is the achievement's overall percentage
                    // across all its requirements, not just this counter's share.
                    var achUpdateData = new AchievementUpdateData { Achievement = ach, Progress = ach.AchievementData.PercentCompleted() };
                    achievementUpdates.Add(achUpdateData);

                    // Completion is reported only on the notification that fills the last counter;
                    // an already completed achievement is skipped earlier because its counter is
                    // full.
                    if (progressCount.IsFull && ach.AchievementData.IsCompleted())
                        achievementsCompleted.Add(achUpdateData);
                }
            }

            // Completion events fire at once, before the platform writes started below have
            // finished.
            if (AchievementUpdatedEvent != null)
                achievementsCompleted.ForEach(data => AchievementUpdatedEvent.Invoke(data.Achievement, true));

            if (achievementUpdates.Count > 0)
                Timing.Start(UpdateAchievements(achievementUpdates));
        }

        /// <summary>
        /// Sends progressPerc straight to the platform without changing the local counters; First
        /// throws InvalidOperationException when no achievement has data for def.
        /// </summary>
        public void UpdateAchievementProgress(AchievementDef def, uint progressPerc)
        {
            if (Achievements == null)
                return;

            var ach = Achievements.First(a => a.AchievementData?.AchievementDef == def);
            var updates = new List<AchievementUpdateData>
            {
                new AchievementUpdateData
                {
                    Achievement = ach,
                    Progress = progressPerc
                }
            };

            Timing.Start(UpdateAchievements(updates));
        }

        /// <summary>
        /// Works like UpdateAchievementProgress for several definitions, sent by one coroutine in
        /// list order; a single unmatched definition throws before anything is sent.
        /// </summary>
        public void UpdateAchievementsProgress(IList<AchievementProgress> achievementsProgress)
        {
            if (Achievements == null)
                return;

            var updates = new List<AchievementUpdateData>();

            foreach (var progress in achievementsProgress)
            {
                var ach = Achievements.First(a => a.AchievementData?.AchievementDef == progress.Def);
                updates.Add(new AchievementUpdateData
                {
                    Achievement = ach,
                    Progress = progress.ProgressPerc,
                });
            }

            Timing.Start(UpdateAchievements(updates));
        }

        /// <summary>
        /// Runs the writes strictly one after another and marks a critical operation on the
        /// platform for their whole duration; any failed platform write or save shows one error box
        /// at the end.
        /// </summary>
        private IEnumerator<NextUpdate> UpdateAchievements(List<AchievementUpdateData> updatedAchievements)
        {
            var hasErrors = false;

            Platform.CriticalOperation(true);

            foreach (var update in updatedAchievements)
            {
                var success = new ByRef<bool>();
                yield return Timing.Current.Call(SetAchievementProgress(User, update.Achievement, update.Progress, success));

                if (!success.Value)
                    hasErrors = true;

                // With local storage, the whole progress record is rewritten after every single
                // update, not once per batch.
                if (UseLocalStorage())
                {
                    var progressSaved = new ByRef<bool>();
                    yield return Timing.Current.Call(SaveAchievementProgress(progressSaved));
                    if (!progressSaved.Value)
                        hasErrors = true;
                }
            }

            Platform.CriticalOperation(false);

            if (hasErrors)
            {
                var ukChar = I2.Loc.LocalizationManager.GetTranslation("KEY_OPTIONS_ERROR_ACHIEVEMENTS_WRITE");
                GameUtl.GetMessageBox().ShowModal(
                    ukChar, MessageBoxIcon.Error, MessageBoxButtons.OK, null, this, MessageBox.DialogMode.DialogBox);
            }
        }

        /// <summary>
        /// Subclasses return false to skip writing the local progress record after platform
        /// updates.
        /// </summary>
        public virtual bool UseLocalStorage() { return true; }

        /// <summary>
        /// The record's extension is passed to Serializer.Write and Serializer.Read along with the
        /// stream.
        /// </summary>
        private string AchievementRecordName = "Achievements.jach";

        protected IEnumerator<NextUpdate> SaveAchievementProgress(ByRef<bool> success)
        {
            var dataWritten = new ByRef<bool>();
            // Write errors get no popup from WithRecord (last argument false), so the only message
            // shown is the one from UpdateAchievements.
            yield return Timing.Current.Call(PlatformData.WithRecord(AchievementRecordName, PlatformData.OpenMode.Write,
                stream => SaveAchievementProgress(stream, dataWritten), success, false));

            // Success needs both the record's close step, reported through success, and the
            // serializer's own result.
            success.Value &= dataWritten.Value;
        }

        private IEnumerator<NextUpdate> SaveAchievementProgress(Stream stream, ByRef<bool> success)
        {
            // A snapshot of every achievement's progress, in dictionary order.
            var data = PlatformId2AchievementData.Values.ToList();
            var timeSlice = new TimeSlice(SerializationComponent.SerializeTimeSlice);
            return Serializer.Write(data.AsEnumerable(), Path.GetExtension(AchievementRecordName), stream, false,
                success, timeSlice);
        }

        public Serializer Serializer
        {
            get { return SerializationComponent.Serializer; }
        }

        /// <summary>
        /// Set by Init; the Serializer property and both the save and load paths depend on it.
        /// </summary>
        public Base.Serialization.SerializationComponent SerializationComponent { get; protected set; }

        protected IEnumerator<NextUpdate> LoadAchievementProgress(ByRef<bool> success)
        {
            // Counters are zeroed first, so a missing or unreadable record leaves every
            // achievement with no progress.
            ResetProgressCounts();

            var dataRead = new ByRef<bool>();
            yield return Timing.Current.Call(PlatformData.WithRecord(AchievementRecordName, PlatformData.OpenMode.Read,
                stream => LoadAchievementProgress(stream, dataRead), success, true));
            success.Value &= dataRead.Value;
        }

        private IEnumerator<NextUpdate> LoadAchievementProgress(Stream stream, ByRef<bool> success)
        {
            var data = new ByRef<IEnumerable<object>>();

            var timeSlice = new TimeSlice(SerializationComponent.SerializeTimeSlice);
            yield return
                Timing.Current.Call(Serializer.Read(data, timeSlice, Path.GetExtension(AchievementRecordName), stream, false));

            // If the first read object is anything other than a list of progress entries, the load
            // counts as failed and the counters stay at zero.
            var achievementProgress = data.Value?.FirstOrDefault() as List<AchievementProgressData>;
            if (achievementProgress == null)
            {
                success.Value = false;
                yield break;
            }

            foreach (var progress in achievementProgress)
            {
                // Saved entries are matched by definition and then by requirement. Entries for
                // removed definitions or requirements are ignored, new ones stay at zero, and
                // counts above a lowered target are cut back to it.
                var curAchProgress = PlatformId2AchievementData.Values.FirstOrDefault(a => a.AchievementDef == progress.AchievementDef);
                if(curAchProgress != null)
                { 
                    foreach (var count in progress.ProgressCounts)
                    {
                        var curCount = curAchProgress.ProgressCounts.FirstOrDefault(c => c.NotifyTarget.AchievementNotifyDef == count.NotifyTarget.AchievementNotifyDef);
                        if (curCount != null)
                            curCount.Count = (uint)Mathf.Min((int)count.Count, (int)curCount.NotifyTarget.TargetCount);
                    }
                }
            }

            success.Value = true;
        }

        /// <summary>
        /// Zeroes the local counters only; platform-side progress and the Achievement objects are
        /// untouched.
        /// </summary>
        public void ResetProgressCounts()
        {
            foreach (var count in PlatformId2AchievementData.Values.SelectMany(a => a.ProgressCounts))
            {
                count.Count = 0;
            }
        }

        [SerializeType(Embedded = true)]
        public class AchievementProgressData
        {
            [SerializeMember]
            public AchievementDef AchievementDef;
            [SerializeMember]
            public List<ProgressCount> ProgressCounts;

            /// <summary>
            /// Sum of the counters across requirements; PercentCompleted compares it with
            /// CimulativeTargetCounts.
            /// </summary>
            public uint CumulativeCounts { get { return (uint)ProgressCounts.Sum(p => p.Count); } }
            public uint CimulativeTargetCounts { get { return (uint)ProgressCounts.Sum(p => p.NotifyTarget.TargetCount); } }

            [SerializeType(Embedded = true)]
            public class ProgressCount
            {
                [SerializeMember]
                public AchievementNotifyTarget NotifyTarget;
                [SerializeMember]
                public uint Count;
                /// <summary>
                /// A requirement with a target of 0 is full from the start.
                /// </summary>
                public bool IsFull { get { return Count >= NotifyTarget.TargetCount; } }
            }

            /// <summary>
            /// Integer percentage rounded down: counts 8 and 7 against targets 10 and 20 give
            /// 15*100/30 = 50, and 29 of 30 gives 96. An achievement with no requirements, or with
            /// all-zero targets, gives 0.
            /// </summary>
            public uint PercentCompleted()
            {
                if (CimulativeTargetCounts == 0)
                    return 0;

                return CumulativeCounts * 100 / CimulativeTargetCounts;
            }

            /// <summary>
            /// True only at exactly 100, which, with counters kept at or below their targets, means
            /// every requirement is full.
            /// </summary>
            public bool IsCompleted()
            {
                return PercentCompleted() == 100;
            }
        }


        public IEnumerator<NextUpdate> GetAllAchievements(UserData user, ByRef<List<Achievement>> result)
        {
            // Coroutine form of the callback-based GetAllAchievements; the list reaches result
            // through Platform.WaitCallbackCrt.
            return Platform.WaitCallbackCrt(cb => GetAllAchievements(user, cb), result);
        }

        /// <summary>
        ///     Set achievement progress for the currently logged-in user.
        ///     Use this function to specify how much progress has been made towards completion of the given achievement,
        ///     and also to notify if achievement is complete.
        /// </summary>
        /// <param name="percentProgress">
        ///     Percentage of achievement progress (0-100).
        /// </param>
        /// <param name="setComplete">
        ///     Called with whether the progress was set successfully.
        /// </param>
        public abstract void SetAchievementProgress(UserData user, Achievement achievement, uint percentProgress,
            Action<bool> setComplete);

        /// <summary>
        /// Coroutine form used by UpdateAchievements; the platform's callback result reaches
        /// success through Platform.WaitCallbackCrt.
        /// </summary>
        public IEnumerator<NextUpdate> SetAchievementProgress(UserData user, Achievement achievement, uint percentProgress, ByRef<bool> success)
        {
            return Platform.WaitCallbackCrt(cb => SetAchievementProgress(user, achievement, percentProgress, cb), success);
        }

        public abstract class Achievement
        {
            /// <summary>
            /// Attached by SetAchievements; it stays null for achievements without a matching
            /// definition.
            /// </summary>
            public AchievementProgressData AchievementData;
            public abstract string PlatformId { get; }
            public abstract string Name { get; }
            public abstract string LockedDescription { get; }
            public abstract string UnlockedDescription { get; }
            public abstract uint ProgressPercent { get; }
            public abstract bool IsSecret { get; }
        }

        public class AchievementProgress
        {
            public AchievementDef Def;
            public uint ProgressPerc;
        }

        private class AchievementUpdateData
        {
            public Achievement Achievement;
            public uint Progress;
        };

        public Platform Platform { get; protected set; }
        /// <summary>
        /// Fetched from Platform on each access, so Init must have set Platform before any save or
        /// load.
        /// </summary>
        public PlatformData PlatformData => Platform.GetPlatformData();
        public Timing Timing => Platform.Timing;

        /// <summary>
        /// Must run before SetAchievements or any load or save. Each definition becomes one entry
        /// keyed by GetPlatformId, with one zeroed counter per unlock requirement in list order.
        /// Two definitions with the same platform id make ToDictionary throw ArgumentException.
        /// </summary>
        public virtual void Init()
        {
            var platComp = GameUtl.GameComponent<PlatformComponent>();
            Platform = platComp.Platform;
            SerializationComponent = platComp.GetComponent<SerializationComponent>();
            PlatformId2AchievementData = platComp.PlatformComponentDef.Achievements.ToDictionary(
                GetPlatformId,
                def => new AchievementProgressData
                {
                    AchievementDef = def,
                    ProgressCounts = def.UnlockRequirements.Select(notify => new AchievementProgressData.ProgressCount
                    {
                        NotifyTarget = notify,
                        Count = 0
                    }).ToList()
                });
        }
    }
}
