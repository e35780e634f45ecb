/*
 * Tracks one faction's research: an array holding every research element the faction can own, and
 * an ordered queue whose head is the research being worked on. The constructor builds the array
 * from research defs. After that, Initialize binds each element to its def and hooks its events,
 * and WireResearchEvents sets up requirements. Update feeds the faction's research production into
 * the queue head. Finished research leaves the queue, the next head is started, and leftover
 * points run down the rest of the queue, optionally shared with allies' copies. Static console
 * commands inspect and change research state for debugging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using Base.UI;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.Research.Cost;
using PhoenixPoint.Geoscape.Entities.Research.Requirement;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research
{
    /// <summary>
    /// Serialized at version 2; OnPostSerialize converts the queue layout of saves older than that.
    /// </summary>
    [SerializeType(Version = 2)]
    public class Research
    {
        /// <summary>
        /// One element per def picked in InitialSetup; Initialize drops entries whose def can no
        /// longer be found. Data saved under the older member name still loads here.
        /// </summary>
        [SerializeMember(PreviousNames = new[] { "AllResearches" })]
        public ResearchElement[] AllResearchesArray { get; private set; }
        /// <summary>
        /// Returns the live list rather than a copy, so callers can change it directly; index 0 is
        /// what Current returns.
        /// </summary>
        public List<ResearchElement> ResearchQueue => _researchQueue;

        public ResearchElement Current => _researchQueue.Count > 0 ? _researchQueue[0] : null;

        public int Count => _researchQueue.Count;

        /// <summary>
        /// Counts only waiting entries: with three items queued the head is excluded and 2 is
        /// returned; an empty queue gives 0.
        /// </summary>
        public int InQueueCount => Current == null ? _researchQueue.Count : _researchQueue.Count - 1;

        /// <summary>
        /// Matches on the faction def rather than on the faction instance.
        /// </summary>
        public IEnumerable<ResearchElement> FactionResearches => UnityUtil.GetEnumerator(AllResearchesArray)
            .Where(r => r.Faction.Def == Faction.Def);

        /// <summary>
        /// Unlocked or revealed entries that are neither waiting in the queue nor at its head.
        /// </summary>
        public IEnumerable<ResearchElement> Visible => UnityUtil.GetEnumerator(AllResearchesArray).Where(r =>
            (r.IsUnlocked || r.IsRevealed) && !IsCurrentlyResearched(r));

        /// <summary>
        /// Own-faction, unlocked, unqueued entries whose CanResearch check passes; see
        /// IsResearchable.
        /// </summary>
        public IEnumerable<ResearchElement> Researchable =>
            UnityUtil.GetEnumerator(AllResearchesArray).Where(r => IsResearchable(r));

        public IEnumerable<ResearchElement> InProgress =>
            UnityUtil.GetEnumerator(AllResearchesArray).Where(r => IsResearchInProgress(r));

        public IEnumerable<ResearchElement> Revealed => UnityUtil.GetEnumerator(AllResearchesArray).Where(r => r.IsRevealed);

        public IEnumerable<ResearchElement> Unlocked => UnityUtil.GetEnumerator(AllResearchesArray).Where(r => r.IsUnlocked);

        public IEnumerable<ResearchElement> Noncompleted => UnityUtil.GetEnumerator(AllResearchesArray).Where(r => !r.IsCompleted);

        public IEnumerable<ResearchElement> Completed => UnityUtil.GetEnumerator(AllResearchesArray).Where(r => r.IsCompleted);

        /// <summary>
        /// Served from a cache that GetHasAnythingToResearch refreshes only after a research event
        /// marks it stale.
        /// </summary>
        public bool HasAnythingToResearch => GetHasAnythingToResearch();

        /// <summary>
        /// Saved so that Initialize can look the faction up again, because Faction itself is not
        /// serialized.
        /// </summary>
        [SerializeMember]
        private readonly PPFactionDef _factionDef;

        public event ResearchElement.ResearchEventHandler OnResearchCompleted;

        public event ResearchElement.ResearchEventHandler OnResearchStarted;

        public event ResearchElement.ResearchEventHandler OnCurrentCanceled;

        public event ResearchElement.ResearchEventHandler OnResearchRevealed;

        public event ResearchElement.ResearchEventHandler OnResearchAvailable;

        public event ResearchElement.ReserachRequirementEventHandler OnResearchRequirementProgress;

        /// <summary>
        /// Fraction of the head's cost already earned, clamped to 0..1; 0 when nothing is queued.
        /// </summary>
        public float Progress
        {
            get
            {
                if (Current != null)
                {
                    // A zero cost returns 0 instead of dividing by zero; for example, 30 of 120
                    // points gives 0.25, and 150 of 120 clamps to 1.
                    return Current.ResearchCost == 0 ? 0f : Mathf.Clamp01(Current.ResearchProgress / Current.ResearchCost);
                }
                return 0f;
            }
        }

        /// <summary>
        /// TimeUnit.Invalid stands for "nothing being researched" in both time properties.
        /// </summary>
        public TimeUnit TotalTime => Current != null ? GetTotalTime(Current) : TimeUnit.Invalid;

        public TimeUnit TimeLeft => Current != null ? GetTotalTimeLeft(Current) : TimeUnit.Invalid;

        /// <summary>
        /// Not serialized and only assigned in Initialize, so it is null between construction and
        /// that call.
        /// </summary>
        public GeoFaction Faction { get; private set; }

        /// <summary>
        /// Read only by the version-1 migration in OnPostSerialize, which moves it to the queue
        /// head and clears it.
        /// </summary>
        [SerializeMember]
        public ResearchElement CurrentResearch { get; private set; }

        [SerializeMember] private List<ResearchElement> _researchQueue = new List<ResearchElement>();

        /// <summary>
        /// Receives the linked-list queue from saves older than version 2, which stored it under
        /// the name _researchQueue now uses; emptied during migration.
        /// </summary>
        [SerializeMember(PreviousNames = new[] { "_researchQueue" })] private LinkedList<ResearchElement> _oldResearchQueue = new LinkedList<ResearchElement>();

        /// <summary>
        /// While true, Update adds no production, but direct calls such as AddResearchPoints still
        /// change progress.
        /// </summary>
        [SerializeMember]
        public bool Paused;

        /// <summary>
        /// Last computed result of Researchable.Any(), valid while _updateHasAnythingToResearch is
        /// false.
        /// </summary>
        private bool _hasAnythingToResearch = false;

        /// <summary>
        /// Set by the constructor and the completed, available and revealed handlers to force the
        /// cache to be recomputed on the next read.
        /// </summary>
        private bool _updateHasAnythingToResearch = false;

        /// <summary>
        /// Raised only by PutInFromOfQueue, and only when the order actually changes.
        /// </summary>
        public Action OnQueueReordered;

        /// <summary>
        /// When enabled from the console, research actions write log lines.
        /// </summary>
        [ConsoleVariable(Alias = "debug_research", Description = "Allow debugging of research")]
        public static bool AllowDebugging = false;

        /// <summary>
        /// Builds the element array for the faction's def but leaves Faction unset; Initialize must
        /// run before anything that needs the faction.
        /// </summary>
        public Research(GeoFaction faction)
        {
            _updateHasAnythingToResearch = true;
            _factionDef = faction.Def.PPFactionDef;
            InitialSetup(_factionDef);
        }

        public Research()
        {
        }

        /// <summary>
        /// Binds the faction and every element to its def, and subscribes to element events.
        /// Elements whose research ID matches no known def are collected and removed from the
        /// array.
        /// </summary>
        public void Initialize()
        {
            Faction = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().GetFaction(_factionDef);
            IEnumerable<ResearchDbDef> allDefs = GameUtl.GameComponent<DefRepository>().GetAllDefs<ResearchDbDef>();
            List<ResearchElement> deletedResearches = new List<ResearchElement>();
            foreach (ResearchElement research in UnityUtil.GetEnumerator(AllResearchesArray))
            {
                // Searches every research in every research database by ID, so this is a linear
                // scan per element.
                ResearchDef researchDef = allDefs.SelectMany(d => d.Researches).FirstOrDefault(r => r.Id == research.ResearchID);
                if (researchDef != null)
                {
                    InitResearchElement(research, researchDef);
                }
                else
                {
                    deletedResearches.Add(research);
                }
            }
            // The array is only rebuilt when something was actually dropped.
            if (deletedResearches.Count > 0)
            {
                AllResearchesArray = UnityUtil.GetEnumerator(AllResearchesArray).Except(deletedResearches).ToArray();
            }
        }

        /// <summary>
        /// Hides each element that has already been invalidated by a completed research and gives
        /// it no requirements; every other element gets its requirements from its def.
        /// </summary>
        public void WireResearchEvents()
        {
            IEnumerable<ResearchDbDef> allResearchDefs = GameUtl.GameComponent<DefRepository>().GetAllDefs<ResearchDbDef>();
            IEnumerable<ResearchElement> completedResearches = Completed;
            foreach (ResearchElement research in UnityUtil.GetEnumerator(AllResearchesArray))
            {
                bool wire = true;
                foreach (ResearchDef invalidate in research.ResearchDef.InvalidatedBy)
                {
                    // Completed is a lazy query, so it is re-evaluated against the current array
                    // on each check.
                    if (completedResearches.Any(r => r.ResearchID == invalidate.Id))
                    {
                        wire = false;
                        research.State = ResearchState.Hidden;
                        break;
                    }
                }
                if (wire)
                {
                    research.InitializeRequirements(research.ResearchDef.RequirementsDefs);
                }
            }
        }

        /// <summary>
        /// Asks each element to apply its faction-specific starting state; the state rules
        /// themselves live in ResearchElement.
        /// </summary>
        public void ApplyInitalFactionResearches()
        {
            foreach (var research in UnityUtil.GetEnumerator(AllResearchesArray))
            {
                research.SetInitialFactionState();
            }
        }

        /// <summary>
        /// Gathers defs from all research databases and keeps those owned by, or listed as valid
        /// for, the given faction def.
        /// </summary>
        private void InitialSetup(PPFactionDef factionDef)
        {
            IEnumerable<ResearchDbDef> allResearchDbDefs = GameUtl.GameComponent<DefRepository>().GetAllDefs<ResearchDbDef>();
            PhoenixGame phoenixGame = GameUtl.GameComponent<PhoenixGame>();
            List<ResearchDef> researchDefs = new List<ResearchDef>();
            foreach (ResearchDef def in allResearchDbDefs.SelectMany(r => r.Researches))
            {
                // Defs tied to a DLC that is not enabled are left out entirely, so no element
                // exists for them.
                if (def.DLC != null && !phoenixGame.IsDlcEnabled(def.DLC))
                {
                    continue;
                }
                if (def.Faction.PPFactionDef == factionDef || def.ValidForFactions.Any(f => f.PPFactionDef == factionDef))
                {
                    researchDefs.Add(def);
                }
            }
            int length = researchDefs.Count();
            AllResearchesArray = new ResearchElement[length];
            for (int i = 0; i < length; i++)
            {
                // Elements follow the order of the filtered defs; they are not yet bound to a
                // faction or events.
                AllResearchesArray[i] = new ResearchElement(researchDefs.ElementAt(i));
            }
        }

        /// <summary>
        /// Each subscription here must be removed again in UninitResearchElement, or handlers would
        /// fire twice after a re-initialize.
        /// </summary>
        private void InitResearchElement(ResearchElement research, ResearchDef def)
        {
            research.Init(Faction, def);
            research.OnCompleted += OnResearchCompletedHandler;
            research.OnRevealed += OnResearchRevealedHandler;
            research.OnAvailableForResearch += OnResearchAvailabeHandler;
            research.OnRequirementProgress += OnResearchRequirementProgressHandler;
        }

        private void UninitResearchElement(ResearchElement research)
        {
            research.Uninitialize();
            research.OnCompleted -= OnResearchCompletedHandler;
            research.OnRevealed -= OnResearchRevealedHandler;
            research.OnAvailableForResearch -= OnResearchAvailabeHandler;
            research.OnRequirementProgress -= OnResearchRequirementProgressHandler;
        }

        /// <summary>
        /// Detaches every element from this object's handlers; the pair to Initialize.
        /// </summary>
        public void Uninitialize()
        {
            foreach (ResearchElement research in UnityUtil.GetEnumerator(AllResearchesArray))
            {
                UninitResearchElement(research);
            }
        }

        /// <summary>
        /// Recomputes only when the stale flag is set. Queue changes alone do not set the flag,
        /// even though Researchable excludes queued items.
        /// </summary>
        public bool GetHasAnythingToResearch()
        {
            if (_updateHasAnythingToResearch)
            {
                _hasAnythingToResearch = Researchable.Any();
                _updateHasAnythingToResearch = false;
            }
            return _hasAnythingToResearch;
        }

        /// <summary>
        /// Checks the faction, the completion state, an Unlocked state and CanAddToQueue, and
        /// throws InvalidOperationException on the first failure. It then starts the research and
        /// appends it to the queue.
        /// </summary>
        public void AddResearchToQueue(ResearchElement research)
        {
            if (research.Faction != Faction)
            {
                throw new InvalidOperationException($"Invalid faction {research.Faction} for {research.ResearchDef.name}. Needs {Faction}");
            }
            if (research.IsCompleted)
            {
                throw new InvalidOperationException("Research is already completed!");
            }
            if (research.State != ResearchState.Unlocked)
            {
                throw new InvalidOperationException($"Invalid state for research {research.ResearchDef.name} - is {research.State}");
            }
            if (!CanAddToQueue(research))
            {
                throw new InvalidOperationException("Research does not meet the requirements to be added to queue!");
            }
            // Progress is compared after BeginResearching, so any progress the element already
            // holds counts toward an immediate completion.
            research.BeginResearching();
            if (research.ResearchProgress >= research.ResearchCost)
            {
                // A research that is already paid for is marked completed without ever entering
                // the queue, so OnResearchStarted is not raised for it.
                CompleteResearch(research);
                return;
            }
            if (AllowDebugging) Debug.Log(Faction.Name.Localize() + " has started researching " + research.ResearchDef.name);
            _researchQueue.Add(research);
            // True only when the queue was empty before the append, because only then is the new
            // entry the head.
            if (research == Current)
            {
                StartedResearch(research);
            }
        }

        public bool CanAddToQueue(ResearchElement research)
        {
            return !IsCurrentlyResearched(research) && research.CanResearch();
        }

        /// <summary>
        /// Moves the element to index 0 without raising OnResearchStarted for it; the old head
        /// becomes second in line.
        /// </summary>
        public void PutInFromOfQueue(ResearchElement element)
        {
            if (element != Current)
            {
                _researchQueue.Remove(element);
                _researchQueue.Insert(0, element);
                OnQueueReordered?.Invoke();
            }
        }

        /// <summary>
        /// Starts the current head, if any. Calls written as SetNext() resolve to this overload
        /// rather than the one with an optional parameter.
        /// </summary>
        private void SetNext()
        {
            if (_researchQueue.Count > 0)
            {
                StartedResearch(_researchQueue[0]);
            }
        }

        /// <summary>
        /// OnCurrentCanceled is raised only when the head is cancelled; removing a waiting entry is
        /// silent.
        /// </summary>
        public void Cancel(ResearchElement research)
        {
            if (research == Current)
            {
                OnCurrentCanceled?.Invoke(research);
            }
            _researchQueue.Remove(research);
            // This also runs when a waiting entry was removed, so OnResearchStarted fires again
            // for the unchanged head.
            SetNext();
        }

        /// <summary>
        /// With instant build on for the viewer faction, the research completes immediately.
        /// CompleteResearch then calls SetNext again, which cascades through the whole queue.
        /// </summary>
        private void StartedResearch(ResearchElement research)
        {
            OnResearchStarted?.Invoke(research);
            if (GameUtl.BuildInstant && Faction.IsViewerFaction)
            {
                CompleteResearch(research);
            }
        }

        /// <summary>
        /// True either when the element reports itself in progress or when it sits in this queue.
        /// </summary>
        public bool IsResearchInProgress(ResearchElement research)
        {
            return research.IsInProgress || IsCurrentlyResearched(research);
        }

        /// <summary>
        /// Gives this faction its own copy of another faction's research and unlocks it. It copies
        /// the source's progress, or zero when copyProgress is false. It neither queues nor
        /// completes the copy.
        /// </summary>
        public void GiveResearch(ResearchElement research, bool copyProgress = true)
        {
            // Skipped when the research is not available to this faction, when this faction
            // already completed that def, or when the element belongs to this faction.
            if (!research.IsAvailableToFaction(Faction) || Faction.Research.Completed.Any(r => r.ResearchDef == research.ResearchDef) || research.Faction == Faction)
            {
                return;
            }
            ResearchElement myResearch = UnityUtil.GetEnumerator(AllResearchesArray).FirstOrDefault(r => r.ResearchDef == research.ResearchDef);
            myResearch.State = ResearchState.Unlocked;
            myResearch.ResearchProgress = Mathf.Clamp(0f, copyProgress ? research.ResearchProgress : 0f, myResearch.ResearchDef.ResearchCost);
            if (AllowDebugging) Debug.Log("RESEARCH: " + research.Faction.Def.name + " gave research " + research.ResearchDef.name + " to " + Faction.Def.name);
        }

        /// <summary>
        /// Unlocks this faction's element for the def and adds the given points; with
        /// completeIfReady it may complete at once.
        /// </summary>
        public void GiveResearch(ResearchDef research, int progress, bool completeIfReady = false)
        {
            if (!research.IsAvailableToFaction(Faction.Def) || Faction.Research.Completed.Any(r => r.ResearchDef == research))
            {
                return;
            }
            ResearchElement myResearch = UnityUtil.GetEnumerator(AllResearchesArray).FirstOrDefault(r => r.ResearchDef == research);
            if (myResearch.IsCompleted)
            {
                return;
            }
            myResearch.State = ResearchState.Unlocked;
            // canContributeResearch stays false here, so gifted points are not passed on to
            // allies.
            AddProgressToResearch(myResearch, progress, completeIfReady);
            if (AllowDebugging) Debug.Log(string.Format("RESEARCH: {0} gave research {1} to {2} with {3} progress", research.Faction.name, research.name, Faction.Def.name, progress));
        }

        /// <summary>
        /// Gives every research of the other faction that is at or beyond minState and available to
        /// this faction, copying progress each time.
        /// </summary>
        public void CopyResearchesFromFaction(GeoFaction faction, ResearchState minState)
        {
            if (faction.Research == null)
            {
                return;
            }
            // The filter relies on the numeric order of ResearchState values.
            foreach (ResearchElement research in UnityUtil.GetEnumerator(faction.Research.AllResearchesArray).Where(t => t.State >= minState && t.IsAvailableToFaction(Faction)))
            {
                GiveResearch(research);
            }
        }

        /// <summary>
        /// The faction check compares instances, unlike FactionResearches, which compares defs.
        /// </summary>
        private bool IsResearchable(ResearchElement research)
        {
            return research.Faction == Faction && research.IsUnlocked && !IsCurrentlyResearched(research) && research.CanResearch();
        }

        /// <summary>
        /// The Current check repeats the queue check, because the head is also a queue member.
        /// </summary>
        private bool IsCurrentlyResearched(ResearchElement research)
        {
            return IsInQueue(research) || Current == research;
        }

        /// <summary>
        /// Hides the element and drops it from the queue; a new head is started only when the
        /// hidden one was the head.
        /// </summary>
        public void HideResearch(ResearchElement research)
        {
            bool isCurrent = research == Current;
            research.State = ResearchState.Hidden;
            if (_researchQueue.Remove(research) && isCurrent)
            {
                SetNext();
            }
        }

        /// <summary>
        /// Marks the element completed and removes it from the queue. When it was the head, the
        /// next entry is started.
        /// </summary>
        private void CompleteResearch(ResearchElement research)
        {
            research.State = ResearchState.Completed;
            // Whether it is the head must be read before removal, because removing index 0 changes
            // Current.
            bool isCurrent = research == Current;
            if (_researchQueue.Contains(research))
            {
                _researchQueue.Remove(research);
            }
            if (isCurrent)
            {
                SetNext();
            }
        }

        /// <summary>
        /// Completion marks the cache stale, notifies listeners, invalidates dependent research,
        /// then sends telemetry, in that order.
        /// </summary>
        private void OnResearchCompletedHandler(ResearchElement research)
        {
            _updateHasAnythingToResearch = true;
            OnResearchCompleted?.Invoke(research);
            CheckInvalidates(research);
            SendOnResearchObtainedTelemetricsEvent(research.ResearchDef, Faction, "Researched");
        }

        /// <summary>
        /// Invalidates every noncompleted element whose def lists the completed def in
        /// InvalidatedBy.
        /// </summary>
        private void CheckInvalidates(ResearchElement research)
        {
            foreach (ResearchElement invalidated in Noncompleted.Where(r => r.ResearchDef.InvalidatedBy.Contains(research.ResearchDef)))
            {
                invalidated.Invalidate();
            }
        }

        /// <summary>
        /// Availability changes what Researchable returns, so the cache is marked stale before
        /// listeners run.
        /// </summary>
        private void OnResearchAvailabeHandler(ResearchElement research)
        {
            _updateHasAnythingToResearch = true;
            OnResearchAvailable?.Invoke(research);
        }

        /// <summary>
        /// Revealing marks the cache stale, just as availability does.
        /// </summary>
        private void OnResearchRevealedHandler(ResearchElement research)
        {
            _updateHasAnythingToResearch = true;
            OnResearchRevealed?.Invoke(research);
        }

        private void OnResearchRequirementProgressHandler(ResearchElement research, ResearchRequirement requirement)
        {
            OnResearchRequirementProgress?.Invoke(research, requirement);
        }

        private bool IsInQueue(LinkedListNode<ResearchElement> node)
        {
            return _researchQueue.Contains(node.Value);
        }

        private bool IsInQueue(ResearchElement research)
        {
            return _researchQueue.Contains(research);
        }

        /// <summary>
        /// Credits leftover points to the new head before starting it; returns false when the queue
        /// is empty.
        /// </summary>
        private bool SetNext(float leftOverResearchPoints = 0f)
        {
            if (_researchQueue.Count > 0)
            {
                ResearchElement research = _researchQueue.First();
                research.ResearchProgress += leftOverResearchPoints;
                StartedResearch(research);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Points per update for the given def: rounded research income times the faction's
        /// modifier for that def, truncated to an int.
        /// </summary>
        private int GetResearchProduction(ResearchDef def)
        {
            ResourceUnit researchIncome = Faction.ResourceIncome.GetTotalResouce(ResourceType.Research);
            float? production;
            
            if (Faction.FactionStatModifiers == null)
            {
                production = null;
            }
            else
            {
                float? researchModifier = Faction.FactionStatModifiers.GetResearchModifier(def);
                // Example: income 12 and modifier 1.25 give 15.0, which becomes 15; income 10 and
                // modifier 1.15 give 11.5, which becomes 11.
                production = researchModifier != null ? researchIncome.RoundedValue * researchModifier.GetValueOrDefault() : (float?)null;
            }

            // Without a modifier object or a modifier for the def, production falls back to 1, not
            // to the raw income.
            return (int)(production ?? 1f);
        }

        /// <summary>
        /// One step of research: the head receives one production amount. Any overflow moves down
        /// the queue, and allies may share it if the faction def allows.
        /// </summary>
        public void Update()
        {
            if (Current == null || Paused)
            {
                return;
            }
            int production = GetResearchProduction(Current.ResearchDef);
            AddProgress(production, true, true, Faction.Def.CanShareResearch);
        }

        /// <summary>
        /// Adds the same number of points to each ally's noncompleted copy of the research, if the
        /// ally has one.
        /// </summary>
        private void ContributeResearchToAllies(ResearchElement current, int production)
        {
            if (!Faction.Def.CanShareResearch)
            {
                return;
            }
            // Allies' copies complete when they reach their cost only when the contributor is the
            // Phoenix faction.
            bool mercy = Faction is GeoPhoenixFaction;
            foreach (GeoFaction ally in Faction.Allies)
            {
                ResearchElement allyResearch = ally.Research?.Noncompleted.FirstOrDefault(r => r.ResearchDef == current.ResearchDef);
                if (allyResearch != null)
                {
                    // Sharing is turned off for the ally's call, so points do not bounce back or
                    // chain further.
                    ally.Research.AddProgressToResearch(allyResearch, production, mercy, false);
                }
            }
        }

        /// <summary>
        /// Hours to finish from zero progress; TimeUnit.Max when production is zero or negative,
        /// e.g. cost 120 at 10 per update gives 12 hours.
        /// </summary>
        public TimeUnit GetTotalTime(ResearchElement research)
        {
            float production = GetResearchProduction(research.ResearchDef);
            if (production <= 0f)
            {
                return TimeUnit.Max;
            }
            return TimeUnit.FromHours(research.ResearchCost / production);
        }

        /// <summary>
        /// Remaining time, scaled by the part not yet done, in days for factions that produce daily
        /// and in hours otherwise.
        /// </summary>
        public TimeUnit GetTotalTimeLeft(ResearchElement research)
        {
            float production = GetResearchProduction(research.ResearchDef);
            if (production <= 0f)
            {
                return TimeUnit.Max;
            }
            // Example: cost 120, production 10 and Progress01 0.25 give 0.75 × 12 = 9 hours, or 9
            // days for a daily producer.
            return !Faction.Def.ProducteDaily ? TimeUnit.FromHours((1f - research.Progress01) * (research.ResearchCost / production)) : TimeUnit.FromDays((1f - research.Progress01) * (research.ResearchCost / production));
        }

        /// <summary>
        /// Sums the production of allies whose head is the same def, converted to this faction's
        /// time unit.
        /// </summary>
        private float GetAlliesContribution(ResearchElement research, bool oursIsHourly)
        {
            // Only allies with a research object are considered, and their head is compared by
            // def.
            IEnumerable<GeoFaction> allies = Faction.Allies.Where((GeoFaction t) => t.Research != null && t.Research.Current.ResearchDef == research.ResearchDef);
            float result = 0f;
            foreach (GeoFaction ally in allies)
            {
                float allyProduction = (float)(ally.Research?.GetResearchProduction(research.ResearchDef) ?? 0);
                if (oursIsHourly)
                {
                    if (ally.Def.ProducteDaily)
                    {
                        // A daily ally feeding an hourly faction is divided by 24, e.g. 48 per day
                        // counts as 2 per hour.
                        result += allyProduction / 24f;
                    }
                    else
                    {
                        result += allyProduction;
                    }
                }
                else if (ally.Def.ProducteDaily)
                {
                    result += allyProduction;
                }
                else
                {
                    // An hourly ally feeding a daily faction is multiplied by 24, e.g. 3 per hour
                    // counts as 72 per day.
                    result += 24f * allyProduction;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds points to the head only, without completing it and without passing anything down
        /// the queue or to allies.
        /// </summary>
        public void AddResearchPoints(int research)
        {
            if (Current != null)
            {
                AddProgressToResearch(Current, research, false, false);
            }
        }

        /// <summary>
        /// Puts points into the head and returns what none of the entries could absorb. With
        /// nothing queued, the full amount is returned unused.
        /// </summary>
        private int AddProgress(int progress, bool propagate = true, bool completeResearchIfReady = true, bool canContributeToAllies = false)
        {
            if (Current == null)
            {
                return progress;
            }
            int remainder = AddProgressToResearch(Current, progress, completeResearchIfReady, canContributeToAllies);
            // The copy is taken after the head may already have completed and left the queue, and
            // the loop works on this copy.
            List<ResearchElement> restOfResearches = new List<ResearchElement>(_researchQueue);
            // A remainder above zero only arises when the head completed, so the old head is never
            // revisited.
            if (propagate && remainder > 0)
            {
                foreach (ResearchElement research in restOfResearches)
                {
                    // Entries that are already paid for are passed over, so they do not swallow
                    // the remainder.
                    if (research.ResearchProgress >= research.ResearchCost)
                    {
                        continue;
                    }
                    // Only the remainder is passed on to each queued research, not the
                    // original per-tick amount.
                    remainder = AddProgressToResearch(research, remainder, completeResearchIfReady, canContributeToAllies);
                    if (remainder == 0)
                    {
                        break;
                    }
                }
            }
            return remainder;
        }

        /// <summary>
        /// Adds points and returns the unabsorbed part. A research that reaches its cost is
        /// completed when completeResearchIfReady is set, and its progress is capped.
        /// </summary>
        public int AddProgressToResearch(ResearchElement research, int progress, bool completeResearchIfReady = true, bool canContributeResearch = false)
        {
            float oldResearch = research.ResearchProgress;
            research.ResearchProgress += progress;
            if (completeResearchIfReady && research.ResearchProgress >= research.ResearchCost)
            {
                if (AllowDebugging) Debug.Log("RESEARCH: completed due to contribution to " + Faction.Def.name + "'s research " + research.ResearchDef.name);
                CompleteResearch(research);
                // The cap uses the def's cost, and it is applied after CompleteResearch has
                // already started the next head.
                research.ResearchProgress = research.ResearchDef.ResearchCost;
            }
            if (canContributeResearch)
            {
                // Allies receive the full amount passed in, not only the part this research
                // absorbed.
                ContributeResearchToAllies(research, progress);
            }
            // Example: 5 of 10 done, plus 8, reaches 13 and is capped to 10; the increase is 5, so
            // 3 is returned. Without completion the increase equals the input and 0 is returned.
            return Mathf.RoundToInt(progress - (research.ResearchProgress - oldResearch));
        }

        /// <summary>
        /// Reports a research gain to the telemetry client, doing nothing when it is disabled.
        /// </summary>
        public static void SendOnResearchObtainedTelemetricsEvent(ResearchDef researchDef, GeoFaction receiver, string reason)
        {
            AmplitudeWebClient amplitudeWebClient = AmplitudeWebClient.Instance;
            if (amplitudeWebClient.Enabled)
            {
                ResourceUnit totalResourceUnit = receiver.ResourceIncome.GetTotalResouce(ResourceType.Research);
                float researchTotal = totalResourceUnit.Value;
                // Production is reported as the faction's total research income with the fraction
                // truncated.
                int researchProduction = (int) researchTotal;
                string researchName = researchDef.name;
                int researchCost = researchDef.ResearchCost;
                string researchHolderName = researchDef.Faction.GetPPName();
                string factionName = receiver.GetPPName();
                amplitudeWebClient.OnResearchObtained(researchName, researchCost, researchProduction, researchHolderName, factionName, reason);
            }
        }

        /// <summary>
        /// With no arguments, lists each viewer-faction research with its state, progress and
        /// requirements. With arguments, selects a faction by short name, and optionally one
        /// research by name fragment.
        /// </summary>
        [ConsoleCommand(Command = "research_stats", Description = "get research stats")]
        public static void GetResearchStats(IConsole console, params string[] args)
        {
            GeoLevelController geoLevel = GeoLevelController._ConsoleGetLevelController();
            if (args.Length == 0)
            {
                foreach (var research in UnityUtil.GetEnumerator(geoLevel.ViewerFaction.Research.AllResearchesArray))
                {
                    console.WriteLine($"{research.ResearchDef.name} - State: {research.State.ToString()} - Progress: {research.ResearchProgress}");
                    foreach (ResearchRequirement researchRequirement in research.GetResearchRequirements())
                    {
                        console.WriteLine($"\t{researchRequirement.RequirementDef.name} - Progress: {researchRequirement.Progress}/{researchRequirement.Total}");
                    }
                    // Costs are printed only for research not yet in progress, together with
                    // whether the viewer faction can afford each one.
                    if (!research.IsInProgress)
                    {
                        foreach (ResearchCost cost in research.Costs)
                        {
                            console.WriteLine($"\t{cost.ResearchCostDef.name} - Can Afford: {cost.CanAfford(geoLevel.ViewerFaction)}");
                        }
                    }
                }
            }
            else
            {
                // The first faction whose short name matches; may be null, which the name lookup
                // below does not check.
                GeoFaction faction = geoLevel.Factions.FirstOrDefault(p => p.Def.PPFactionDef.MatchesShortName(args[0]));
                if (args.Length > 1)
                {
                    // Picks the first research whose name contains the argument, ignoring case.
                    ResearchElement research = UnityUtil.GetEnumerator(faction.Research.AllResearchesArray).FirstOrDefault(t => t.ResearchDef.name.IndexOf(args[1], StringComparison.OrdinalIgnoreCase) >= 0);
                    if (research == null)
                    {
                        throw new ConsoleCommandException("Invalid research name or the faction does not have a copy of this research");
                    }
                    DebugResearch(research, console);
                    return;
                }
                if (faction != null && faction.Research != null)
                {
                    foreach (var research in UnityUtil.GetEnumerator(faction.Research.AllResearchesArray))
                    {
                        DebugResearch(research, console);
                    }
                }
            }
        }

        /// <summary>
        /// Arguments are the faction short name, then a research name fragment. Only completed
        /// research can be locked again.
        /// </summary>
        [ConsoleCommand(Command = "research_remove", Description = "remove research")]
        public static void RemoveResearch(IConsole console, params string[] args)
        {
            GeoLevelController geoLevel = GeoLevelController._ConsoleGetLevelController();
            GeoFaction faction = geoLevel.Factions.FirstOrDefault(p => p.Def.PPFactionDef.MatchesShortName(args[0]));
            if (faction == null)
            {
                throw new ConsoleCommandException("Invalid faction name!");
            }
            ResearchElement research = UnityUtil.GetEnumerator(faction.Research.AllResearchesArray).FirstOrDefault(r => r.ResearchDef.name.IndexOf(args[1], StringComparison.CurrentCultureIgnoreCase) >= 0);
            if (research == null)
            {
                throw new ConsoleCommandException("Invalid research name!");
            }
            if (research.State != ResearchState.Completed)
            {
                throw new ConsoleCommandException("Research is not completed");
            }
            research.Lock();
        }

        /// <summary>
        /// Expects exactly three arguments and silently does nothing otherwise. The order is state
        /// keyword, faction short name, research name fragment.
        /// </summary>
        [ConsoleCommand(Command = "research", Description = "set research state")]
        public static void ChangeResearchState(IConsole console, params string[] args)
        {
            GeoLevelController geoLevel = GeoLevelController._ConsoleGetLevelController();
            if (args.Length == 0 || args.Length != 3)
            {
                return;
            }
            ResearchState newState = ResearchState.Hidden;
            switch (args[0])
            {
                case "hide":
                    newState = ResearchState.Hidden;
                    break;
                case "reveal":
                    newState = ResearchState.Revealed;
                    break;
                case "unlock":
                    newState = ResearchState.Unlocked;
                    break;
                case "complete":
                    newState = ResearchState.Completed;
                    break;
                default:
                    throw new ConsoleCommandException("Invalid functionality for research state. Valid ones are: hide, unlock, reveal or complete");
            }
            GeoFaction faction = geoLevel.Factions.FirstOrDefault(p => p.Def.PPFactionDef.MatchesShortName(args[1]));
            if (faction == null)
            {
                throw new ConsoleCommandException("Invalid faction name!");
            }
            ResearchElement research = UnityUtil.GetEnumerator(faction.Research.AllResearchesArray).FirstOrDefault(r => r.ResearchDef.name.IndexOf(args[2], StringComparison.CurrentCultureIgnoreCase) >= 0);
            if (research == null)
            {
                throw new ConsoleCommandException("Invalid research name!");
            }
            // Sets the state directly and leaves the queue untouched, so a queued item keeps its
            // place whatever its new state.
            research.State = newState;
        }

        /// <summary>
        /// Prints the first match in each faction that has research, or a skip line for factions
        /// without a match.
        /// </summary>
        [ConsoleCommand(Command = "get_research_state", Description = "Gets research state")]
        public static void GetResearchState(IConsole console, string researchName)
        {
            GeoLevelController geoLevel = GeoLevelController._ConsoleGetLevelController();
            foreach (GeoFaction faction in geoLevel.Factions.Where(t => t.Research != null))
            {
                ResearchElement research = UnityUtil.GetEnumerator(faction.Research.AllResearchesArray).FirstOrDefault(r => r.ResearchDef.name.IndexOf(researchName, StringComparison.CurrentCultureIgnoreCase) >= 0);
                if (research != null)
                {
                    DebugResearch(research, console);
                    continue;
                }
                console.WriteLine(faction.Name.Localize() + " does not have a copy  - skipping");
            }
        }

        /// <summary>
        /// Prints the queue head by name for every faction, or for one named faction; "?" when
        /// nothing is queued.
        /// </summary>
        [ConsoleCommand(Command = "get_current_research", Description = "Gets current research by faction")]
        public static void GetCurrentFactionResearch(IConsole console, params string[] args)
        {
            GeoLevelController geoLevel = GeoLevelController._ConsoleGetLevelController();
            if (args.Length == 0)
            {
                foreach (GeoFaction faction in geoLevel.Factions.Where(t => t.Research != null))
                {
                    console.WriteLine(faction.Name.Localize() + " is researching " + (((faction.Research.Current != null) ? faction.Research.Current.ResearchDef.name : null) ?? "?"));
                }
                return;
            }
            GeoFaction namedFaction = geoLevel.Factions.FirstOrDefault(p => p.Def.PPFactionDef.MatchesShortName(args[0]));
            if (namedFaction == null)
            {
                throw new ConsoleCommandException("Invalid faction name!");
            }
            if (namedFaction.Research != null)
            {
                console.WriteLine(namedFaction.Name.Localize() + " is researching " + (((namedFaction.Research.Current != null) ? namedFaction.Research.Current.ResearchDef.name : null) ?? "?"));
            }
        }

        /// <summary>
        /// Pushes each noncompleted research through CompleteResearch, so queued ones leave the
        /// queue and new heads are started.
        /// </summary>
        [ConsoleCommand(Command = "research_complete_all", Description = "Completes all reseaches for faction")]
        public static void CompleteAllResearchesCheat(IConsole console, params string[] args)
        {
            GeoLevelController geoLevel = GeoLevelController._ConsoleGetLevelController();
            if (args.Length == 0)
            {
                foreach (GeoFaction faction in geoLevel.Factions.Where(t => t.Research != null))
                {
                    // Noncompleted is lazy, but it walks the array rather than a list being
                    // changed, so completing entries during the loop is allowed.
                    foreach (ResearchElement research in faction.Research?.Noncompleted)
                    {
                        faction.Research.CompleteResearch(research);
                    }
                }
                return;
            }
            GeoFaction namedFaction = geoLevel.Factions.FirstOrDefault(p => p.Def.PPFactionDef.MatchesShortName(args[0]));
            if (namedFaction == null)
            {
                throw new ConsoleCommandException("Invalid faction name!");
            }
            foreach (ResearchElement research in namedFaction.Research?.Noncompleted)
            {
                namedFaction.Research.CompleteResearch(research);
            }
        }

        /// <summary>
        /// Sets every noncompleted research to Unlocked without changing the queue, for all
        /// factions or for one named faction.
        /// </summary>
        [ConsoleCommand(Command = "research_unlock_all", Description = "Unlocks all researches for the current faction")]
        public static void UnlockAllResearchesCheat(IConsole console, params string[] args)
        {
            GeoLevelController geoLevel = GeoLevelController._ConsoleGetLevelController();
            if (args.Length == 0)
            {
                foreach (GeoFaction faction in geoLevel.Factions.Where(t => t.Research != null))
                {
                    foreach (ResearchElement research in faction.Research?.Noncompleted)
                    {
                        research.State = ResearchState.Unlocked;
                    }
                }
                return;
            }
            GeoFaction namedFaction = geoLevel.Factions.FirstOrDefault(p => p.Def.PPFactionDef.MatchesShortName(args[0]));
            if (namedFaction == null)
            {
                throw new ConsoleCommandException("Invalid faction name!");
            }
            foreach (ResearchElement research in namedFaction.Research?.Noncompleted)
            {
                research.State = ResearchState.Unlocked;
            }
        }

        /// <summary>
        /// The first argument is a state keyword. An optional second argument names a faction;
        /// otherwise the viewer faction is used.
        /// </summary>
        [ConsoleCommand(Command = "research_get", Description = "get researches with state")]
        public static void GetResearchesCheat(IConsole console, params string[] args)
        {
            GeoLevelController geoLevel = GeoLevelController._ConsoleGetLevelController();
            GeoFaction faction = geoLevel.ViewerFaction;
            // Exactly two arguments selects a faction; any other count falls back to the viewer
            // faction.
            if (args.Length == 2)
            {
                faction = geoLevel.Factions.FirstOrDefault(p => p.Def.PPFactionDef.MatchesShortName(args[1]));
                if (faction == null)
                {
                    throw new ConsoleCommandException("Invalid faction name!");
                }
            }
            else
            {
                faction = geoLevel.ViewerFaction;
            }
            IEnumerable<ResearchElement> researches;
            switch (args[0])
            {
                case "hidden":
                    researches = UnityUtil.GetEnumerator(faction.Research.AllResearchesArray).Where(t => t.State == ResearchState.Hidden);
                    break;
                case "reveal":
                    researches = UnityUtil.GetEnumerator(faction.Research.AllResearchesArray).Where(t => t.State == ResearchState.Revealed);
                    break;
                case "unlock":
                    researches = UnityUtil.GetEnumerator(faction.Research.AllResearchesArray).Where(t => t.State == ResearchState.Unlocked);
                    break;
                case "complete":
                    researches = UnityUtil.GetEnumerator(faction.Research.AllResearchesArray).Where(t => t.State == ResearchState.Completed);
                    break;
                default:
                    throw new ConsoleCommandException("Invalid research state!");
            }
            foreach (ResearchElement research in researches)
            {
                console.WriteLine(research.ResearchDef.name ?? "");
            }
        }

        /// <summary>
        /// Same listing as research_get, but the faction short name is always required as the
        /// second argument.
        /// </summary>
        [ConsoleCommand(Command = "research_of_state", Description = "get research of state")]
        public static void GetResearchOfState(IConsole console, params string[] args)
        {
            GeoLevelController geoLevel = GeoLevelController._ConsoleGetLevelController();
            GeoFaction faction = geoLevel.ViewerFaction;
            faction = geoLevel.Factions.FirstOrDefault(p => p.Def.PPFactionDef.MatchesShortName(args[1]));
            if (faction == null)
            {
                throw new ConsoleCommandException("Invalid faction name!");
            }
            IEnumerable<ResearchElement> researches;
            switch (args[0])
            {
                case "hidden":
                    researches = UnityUtil.GetEnumerator(faction.Research.AllResearchesArray).Where(t => t.State == ResearchState.Hidden);
                    break;
                case "reveal":
                    researches = UnityUtil.GetEnumerator(faction.Research.AllResearchesArray).Where(t => t.State == ResearchState.Revealed);
                    break;
                case "unlock":
                    researches = UnityUtil.GetEnumerator(faction.Research.AllResearchesArray).Where(t => t.State == ResearchState.Unlocked);
                    break;
                case "complete":
                    researches = UnityUtil.GetEnumerator(faction.Research.AllResearchesArray).Where(t => t.State == ResearchState.Completed);
                    break;
                default:
                    throw new ConsoleCommandException("Invalid research state!");
            }
            foreach (ResearchElement research in researches)
            {
                console.WriteLine(research.ResearchDef.name ?? "");
            }
        }

        /// <summary>
        /// Short form of the stats output: name, state and requirement progress, without research
        /// progress or costs.
        /// </summary>
        public static void DebugResearch(ResearchElement research, IConsole console)
        {
            console.WriteLine($"{research.ResearchDef.name} - State: {research.State.ToString()}");
            foreach (ResearchRequirement researchRequirement in research.GetResearchRequirements())
            {
                console.WriteLine($"\t{researchRequirement.RequirementDef.name} - Progress: {researchRequirement.Progress}/{researchRequirement.Total}");
            }
        }

        /// <summary>
        /// After reading a save older than version 2, rebuilds the list queue from the old linked
        /// list and the separately stored current research.
        /// </summary>
        [SerializeCallback(Kind = SerializationCallback.PostRead)]
        private void OnPostSerialize(SerializedObjectData serObj)
        {
            if (serObj.SerializedVersion < 2)
            {
                // Nodes are copied from last to first, reversing their order: old [A, B, C]
                // becomes [C, B, A].
                for (int i = _oldResearchQueue.Count - 1; i >= 0; i--)
                {
                    _researchQueue.Add(_oldResearchQueue.ElementAt(i));
                }
                _oldResearchQueue.Clear();
                ResearchElement researchElement = CurrentResearch;
                if (researchElement != null)
                {
                    // The old current research is put in front, so with current X the example
                    // queue becomes [X, C, B, A], and CurrentResearch is cleared.
                    _researchQueue.Insert(0, researchElement);
                    CurrentResearch = null;
                }
            }
        }
    }
}
