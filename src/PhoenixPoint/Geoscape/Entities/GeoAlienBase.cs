/*
 * Manages an alien base on the Geoscape, a component on the same object as a GeoSite and a
 * GeoRangeComponent. The site's state changes drive it: a Functioning site starts a daily
 * expansion timer and base missions, and a Destroyed or Abandoned site stops the base and destroys
 * its units. Each expansion tick grows the range by the type's rate until it passes the type's
 * maximum. Reaching the maximum, or promoting to another type in BaseTypes, adds mutation classes
 * and possibly a monster to the site's units. Deployment ranges scale with alien evolution
 * progress. Save data is split: the type and range apply at once, while the timer and counters
 * wait until the actor enters play.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Serialization.General;
using Base.Utils;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Tactical.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
    /// <summary>
    /// Alien entity on the Geoscape.
    /// </summary>
    [DisallowMultipleComponent]
    public class GeoAlienBase : DefineableBehavior, IActorLifecycleListener
    {
        // Complete in a day
        private readonly static TimeUnit ExpansionInterval = TimeUnit.FromDays(1.0f);

        /// <summary>
        /// Saved state for one base. A NextBaseExpansionUpdate of Never means no expansion timer
        /// was running when it was recorded.
        /// </summary>
        [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
        public class InstanceData
        {
            public GeoAlienBaseTypeDef AlienBaseTypeDef;

            public EarthUnits BaseExpansion;
            public NextUpdate NextBaseExpansionUpdate;

            public int CreatedAtEvolutionPoints;
            public int HavenAttackCounter;
        }


        /// <summary>
        /// Shared definition that holds the ordered type list, the palace type and the
        /// failed-attempt factor.
        /// </summary>
        public GeoAlienBaseDef AlienBaseDef => this.Def<GeoAlienBaseDef>();

        /// <summary>
        /// Base type
        /// </summary>
        public GeoAlienBaseTypeDef AlienBaseTypeDef { get; private set; }

        /// <summary>
        /// Range component of this base
        /// </summary>
        public GeoRangeComponent Range { get; private set; }


        /// <summary>
        /// Get monster at the site
        /// </summary>
        public GeoCharacter Monster => Site.TacUnits.OfType<GeoCharacter>().FirstOrDefault();

        /// <summary>
        /// Get mutation types for the site.
        /// </summary>
        public IEnumerable<GeoAlienMutationClass> MutationTypes => Site.TacUnits.OfType<GeoAlienMutationClass>();

        /// <summary>
        /// Can the base be promoted?
        /// </summary>
        public bool CanBePromoted
        {
            get
            {
                // A type whose overlap requirement is zero can never be promoted, whatever the
                // evolution progress.
                if (AlienBaseTypeDef.RequiredOverlappingForPromotion <= 0)
                {
                    return false;
                }

                GeoAlienBaseTypeDef nextType = AlienBaseDef.GetNextBaseType(AlienBaseTypeDef);

                // When there is no next type, the lifted comparison against null is false.
                // Otherwise the base qualifies once faction progress reaches the next type's
                // minimum, e.g. minimum 300 and progress 300 gives true.
                return nextType?.MinPointsForPromotion <= Site.GeoLevel.AlienFaction.EvolutionProgress;
            }
        }

        /// <summary>
        /// Gets base deployment value
        /// </summary>
        public uint AlienBaseDeployment => AlienBaseTypeDef.BaseDeployment;

        /// <summary>
        /// Has the base reached maximum expansion range?
        /// </summary>
        public bool FullyExpanded
        {
            get
            {
                GeoAlienBaseTypeDef baseType = AlienBaseTypeDef;
                // Measured against the current type's maximum, so after a promotion a base can
                // stop being fully expanded.
                return Range.Range >= baseType.MaximumRange;
            }
        }


        /// <summary>
        /// Handle to the running expansion timer, or null when none is running. StartExpansion
        /// checks it to avoid scheduling a second timer.
        /// </summary>
        private IUpdateable _baseExpansionUpdateable;

        /// <summary>
        /// Site under this alien base
        /// </summary>
        public GeoSite Site { get; private set; }

        /// <summary>
        /// Tie to event for listening to changes in the base range.
        /// </summary>
        public event Action<GeoAlienBase> ExpansionRangeChanged;

        /// <summary>
        /// Gets the sites under base's range.
        /// </summary>
        public IEnumerable<GeoSite> SitesInRange => Range.SitesInRange;

        /// <summary>
        /// Should the base be able to send attacking squads
        /// </summary>
        public bool CanAttackSites => Site.TacUnits.Any();

        /// <summary>
        /// Is this the alien base palace?
        /// </summary>
        public bool IsPalace => AlienBaseTypeDef == AlienBaseDef.PalaceType;

        /// <summary>
        /// Gets the haven attack counter, constantly decreasing over time to trigger a haven attacks 
        /// </summary>
        public int HavenAttackCounter => _haveAttackCounter;


        /// <summary>
        /// Counts down through DecreaseHavenCounter and never goes below zero or above the current
        /// type's HavenAttackCounter there.
        /// </summary>
        private int _haveAttackCounter;
        /// <summary>
        /// Progress recorded when the mutations were generated or the base was promoted. Only
        /// PrintStats reads it back to recompute deployment.
        /// </summary>
        private int _createdAtEvolutionPoints;

        #region Functionality

        // Start base' full capabilities (mutations, mission generation, etc).
        private void ActivateBase()
        {
            // Does nothing if a timer already runs or the type has no expansion rate.
            StartExpansion();

            Site.CanBeRevealed = AlienBaseTypeDef.CanBeRevealed;

            // Only types with a mission type get a site mission. PromoteBase clears the old
            // mission before it calls this.
            if (AlienBaseTypeDef.AlienBaseMissionType != null)
            {
                Site.CreateAlienBaseMission();
            }
        }

        // Nullify everything making the base active.
        private void DeactivateBase()
        {
            // Range may be unset if exit happens before initialization assigned it.
            if (Range != null)
            {
                Range.RangeIndicatorVisible = false;
            }
            StopExpansion();
        }

        // Destroy everything inside the base.
        private void CleanBase()
        {
            // Clearing the mission comes first so no mission outlives the base's units.
            Site.ActiveMission = null;

            if (Monster != null)
            {
                KillMonster();
            }

            // The snapshot is needed because removing units changes the live MutationTypes query
            // being iterated.
            foreach (GeoAlienMutationClass mutationClass in MutationTypes.ToArray())
            {
                Site.GeoLevel.DestroyTacUnit(mutationClass);
                Site.RemoveUnit(mutationClass);
            }
        }

        /// <summary>
        /// Stop alien base expansion
        /// </summary>
        public void StopExpansion()
        {
            // Safe to call repeatedly; the handle is nulled so StartExpansion can schedule again
            // later.
            _baseExpansionUpdateable?.Stop();
            _baseExpansionUpdateable = null;
        }

        /// <summary>
        /// Start alien base expansion if the one isn't going
        /// </summary>
        public void StartExpansion()
        {
            if (AlienBaseTypeDef.ExpansionRate.Value > 0f && _baseExpansionUpdateable == null)
            {
                // The first growth step happens one interval after start, not immediately.
                _baseExpansionUpdateable = Site.Timing.Start(ExpandAlienBase, NextUpdate.After(ExpansionInterval));
            }
        }

        /// <summary>
        /// Expand base to it's full range.
        /// </summary>
        public void ExpandFully()
        {
            // Snaps the range to the maximum even when ExpandAlienBase has overshot it.
            GeoAlienBaseTypeDef baseType = AlienBaseTypeDef;
            Range.Range = baseType.MaximumRange;

            _baseExpansionUpdateable?.Stop();
            _baseExpansionUpdateable = null;

            // Adds the type's expanded mutation set, so each call adds another set even if the
            // base was already full.
            OnReachedMaxExpansion();
        }

        /// <summary>
        /// Promote the base.
        /// </summary>
        /// <param name="consumeBases">Which bases to consume if if the new base type requires them for promotion?</param>
        public void PromoteBase(IEnumerable<GeoAlienBase> consumeBases, GeoAlienBaseTypeDef type = null)
        {
            if (type == null)
            {
                // With no explicit type, the next entry in BaseTypes is used.
                type = AlienBaseDef.GetNextBaseType(AlienBaseTypeDef);
            }

            if (type == null)
            {
                // Reached when the base is already the last type in the list, or its type is not
                // in the list.
                throw new ArgumentNullException("Alien base promoting type cannot be null!");
            }

            // Checked against the old type, so a base promoted before reaching full range first
            // gets that type's expanded mutation set.
            if (!FullyExpanded)
            {
                OnReachedMaxExpansion();
            }

            AlienBaseTypeDef = type;
            // Keeps the lower value: new type counter 10 with current 4 keeps 4; current 15
            // becomes 10.
            _haveAttackCounter = Mathf.Min(type.HavenAttackCounter, _haveAttackCounter);
            Site.ActiveMission = null;

            // Deployment comes from current faction progress and the new type, and is reused for
            // the mutation set and the monster below.
            var deployment = CalculateDeployment(Site.GeoLevel.AlienFaction, AlienBaseTypeDef);
            _createdAtEvolutionPoints = Site.GeoLevel.AlienFaction.EvolutionProgress;

            ActivateBase();

            if (consumeBases != null)
            {
                foreach (GeoAlienBase consumeBase in consumeBases)
                {
                    // Mutation classes are copied into this site before being removed from the
                    // consumed site, and the snapshot keeps the loop stable while the other site's
                    // units change.
                    GeoAlienMutationClass[] mutationClasses = consumeBase.MutationTypes.ToArray();
                    mutationClasses.ForEach(m => Site.AddUnit(m));
                    mutationClasses.ForEach(m => consumeBase.Site.RemoveUnit(m));

                    consumeBase.Site.AbandonSite();
                }
            }

            List<GeoAlienMutationClass> newMutations = null;
            // New sets add to the existing mutations; nothing already on the site is removed here.
            if (AlienBaseTypeDef.MutationSets.Any())
            {
                newMutations = AddNewMutationSet(AlienBaseTypeDef.MutationSets, deployment);
            }

            // A monster is spawned only when the base has none, so promoting never gives a second
            // monster.
            if (AlienBaseTypeDef.MonsterMutationTypes.Any() && Monster == null)
            {
                SpawnMonster(AlienBaseTypeDef.MonsterMutationTypes, deployment);
            }

            Site.RefreshVisuals();

            AmplitudeWebClient amplitudeWebClient = AmplitudeWebClient.Instance;
            if (amplitudeWebClient.Enabled)
            {
                // Telemetry reports the asset name without its type suffix.
                string typeName = type.name.Replace("_GeoAlienBaseTypeDef", "");

                IEnumerable<GeoAlienMutationClass> snapshotBase = MutationTypes;
                IEnumerable<GeoAlienMutationClass> snapshotActual = newMutations;

                // A null newMutations, from a type without mutation sets, is replaced by an empty
                // sequence before hashing.
                string hash = GeoscapeTelemetry.ExtractClassHash(snapshotBase.Concat(snapshotActual ?? Enumerable.Empty<GeoAlienMutationClass>()));
                amplitudeWebClient.OnAlienBasePromote(typeName, hash, (int)AlienBaseDeployment);
            }

            Debug.Log($"Promoted alien base {Site.name} to {AlienBaseTypeDef}");
        }


        /// <summary>
        /// Result is clamped to 0..type counter: counter 3 minus 5 gives 0.
        /// </summary>
        public void DecreaseHavenCounter(int amount = 1)
        {
            _haveAttackCounter = Mathf.Clamp(_haveAttackCounter - amount, 0, AlienBaseTypeDef.HavenAttackCounter);
        }

        public void ResetHavenAttackCounter(bool previousHasFailed = false)
        {
            if (previousHasFailed)
            {
                // A failed attack restarts from a fraction of the full counter, e.g. 10 × 0.5
                // gives 5.
                _haveAttackCounter = Mathf.RoundToInt(AlienBaseTypeDef.HavenAttackCounter * AlienBaseDef.FailedAttemptCounterPerc);
            }
            else
            {
                _haveAttackCounter = AlienBaseTypeDef.HavenAttackCounter;
            }
        }

        /// <summary>
        /// Assign base type
        /// </summary>
        public void SetInitialBaseType(GeoAlienBaseTypeDef baseTypeDef, bool genrateMutations = true)
        {
            // Only allowed while the site is still inactive (state None); any later state throws.
            if (Site.State != GeoSiteState.None)
            {
                throw new ArgumentNullException("Changing alien base's initial type can only happen before the base is activated!");
            }

            // Also resets the haven counter to the new type's full value.
            AlienBaseTypeDef = baseTypeDef;
            _haveAttackCounter = baseTypeDef.HavenAttackCounter;
            if (genrateMutations)
            {
                // RegenerateMutations discards any existing units and builds the full set for this
                // type, including units for previous types.
                RegenerateMutations();
            }
        }


        public void SpawnMonster(AlienMutationClassDef[] monstersTypes, RangeDataInt deployment)
        {
            // An empty monster list adds nothing. A null result from CreateMonster is also
            // skipped.
            if (monstersTypes.Length > 0)
            {
                GeoCharacter monster = CreateMonster(Site, monstersTypes, deployment);
                if (monster != null)
                {
                    Site.AddUnit(monster);
                }
            }
        }

        private static GeoCharacter CreateMonster(GeoSite site, AlienMutationClassDef[] monstersTypes, RangeDataInt deployment)
        {
            if (monstersTypes.Length > 0)
            {
                // The monster type is picked at random. A mutation class built from it is used
                // only to create the character and is destroyed afterwards.
                AlienMutationClassDef randomMonsterType = monstersTypes.GetRandomElement();
                GeoAlienMutationClass mutationClass = site.GeoLevel.CreateRandomAlienMutationClass(randomMonsterType, site.Owner);
                GeoCharacter monster = site.GeoLevel.CreateMonsterCharacter(mutationClass, site.Owner);
                site.GeoLevel.DestroyTacUnit(mutationClass);

                return monster;
            }

            return null;
        }

        private void KillMonster()
        {
            // The unit is removed from the site first and then destroyed.
            GeoCharacter monster = Monster;
            Site.RemoveUnit(monster);
            Site.GeoLevel.DestroyTacUnit(monster);
        }

        /// <summary>
        /// Only functioning bases can be downgraded. The first type, index 0, or a type missing
        /// from the list (index -1) is left unchanged.
        /// </summary>
        public void DowngradeBase()
        {
            if (Site.State == GeoSiteState.Functioning)
            {
                var index = AlienBaseDef.BaseTypes.IndexOf(AlienBaseTypeDef);
                if (index > 0)
                {
                    var prev = AlienBaseDef.BaseTypes[index - 1];
                    // Reuses promotion with the previous type. This clears the mission and
                    // restarts activation, and it only adds mutations without removing the ones
                    // the higher type gave.
                    this.PromoteBase(null, prev);
                }
            }
        }

        #endregion

        // Update alien base expansion
        private NextUpdate ExpandAlienBase(Timing timing)
        {
            GeoAlienBaseTypeDef baseType = AlienBaseTypeDef;
            // Only a range strictly above the maximum stops growth. Example: range 4, rate 3, max
            // 6 gives 7, which is above 6, so the range becomes 6 and the timer ends. Landing
            // exactly on 6 schedules one more tick.
            Range.Range += baseType.ExpansionRate;

            if (Range.Range > baseType.MaximumRange)
            {
                ExpandFully();
                // ExpandFully has already stopped and nulled the handle, and returning Never ends
                // this timer run.
                return NextUpdate.Never;
            }

            return NextUpdate.After(ExpansionInterval);
        }

        // Base has expanded to it's full range or has the base been promoted so take care of this.
        private void OnReachedMaxExpansion()
        {
            GeoAlienBaseTypeDef baseType = AlienBaseTypeDef;
            // Uses the current type's expanded sets with deployment from current faction progress.
            AddNewMutationSet(baseType.ExpandedMutationSets, CalculateDeployment(Site.GeoLevel.AlienFaction, AlienBaseTypeDef));
        }

        // Get mutations from the specified mution set and add them to the site units 
        private List<GeoAlienMutationClass> AddNewMutationSet(AlienMutationSet[] mutationSets, RangeDataInt deployment)
        {
            // Existing site mutations are passed in so that generation can exclude them.
            List<GeoAlienMutationClass> newMutations = GenerateNewMutationFromSet(Site, MutationTypes, mutationSets, deployment);
            foreach (GeoAlienMutationClass mutationClass in newMutations)
            {
                Site.AddUnit(mutationClass);
            }

            return newMutations;
        }

        // Get mutations from the specified mution set.
        private static List<GeoAlienMutationClass> GenerateNewMutationFromSet(
            GeoSite forSite, 
            IEnumerable<GeoAlienMutationClass> existingMutations, 
            AlienMutationSet[] mutationSets, 
            RangeDataInt deployment)
        {
            // Only one randomly chosen set is used. An empty set array gives an empty list.
            var newMutations = new List<GeoAlienMutationClass>();
            if (mutationSets.Length > 0)
            {
                AlienMutationSet randomEntry = mutationSets.GetRandomElement();
                foreach (AlienMutationSet.MutationInstanceData mutationInstanceData in randomEntry.Mutations)
                {
                    // Entries with no mutation type are logged and skipped, and do not abort the
                    // rest of the set.
                    if (mutationInstanceData.MutationType == null)
                    {
                        Debug.LogError($"Alien base mutation data has null for mutation type!");
                        continue;
                    }

                    // Each entry creates Instances classes of its type, so an entry with Instances
                    // 3 tries three times.
                    int instances = mutationInstanceData.Instances;
                    for (int i = 0; i < instances; i++)
                    {
                        var mutationType = mutationInstanceData.MutationType;

                        // Exclusions cover both the site's existing classes and the ones made
                        // earlier in this loop that share the same class def.
                        IEnumerable<GeoAlienMutationClass> excluded =
                            existingMutations.Concat(newMutations).Where(m => m.MutationClassDef == mutationType);

                        GeoAlienMutationClass mutationClass =
                            forSite.GeoLevel.CreateRandomAlienMutationClass(mutationType, forSite.Owner, excluded);

                        // A failed creation is logged and leaves the list shorter than requested.
                        if (mutationClass != null)
                        {
                            newMutations.Add(mutationClass);
                        }
                        else
                        {
                            Debug.LogError(
                                $"Mutation from type {mutationType} in deployment range [{deployment.Min}-{deployment.Max}] created a null alien ");
                        }
                    }
                }
            }

            return newMutations;
        }

        // Invoke on site state change
        private void Site_StateChanged(GeoSite site)
        {
            // The handler is registered for this site, but it only acts while the site's type is
            // AlienBase.
            if (site.Type != GeoSiteType.AlienBase)
            {
                return;
            }

            switch (site.State)
            {
                case GeoSiteState.Functioning:
                    ActivateBase();
                    break;

                case GeoSiteState.Destroyed:
                case GeoSiteState.Abandoned:
                    // Deactivation stops the timer and hides the range indicator, then cleanup
                    // clears the mission and destroys the monster and mutations.
                    DeactivateBase();
                    CleanBase();
                    break;
            }
        }

        // Invoke after the site's faction owner has been initialized
        private void Site_OnSiteOwnerInitialized(GeoSite site)
        {
            if (AlienBaseTypeDef != null)
            {
                CalculateDeployment(Site.GeoLevel.AlienFaction, AlienBaseTypeDef);
            }
        }

        // Invoke when the base range changes
        private void OnRangeChanged(GeoRangeComponent range, EarthUnits prevValue)
        {
            // Raised for every range change, including growth steps, ExpandFully and loaded
            // ranges.
            ExpansionRangeChanged?.Invoke(this);
        }

        /// <summary>
        /// Log alien base diagnostics 
        /// </summary>
        public static void PrintStats(IConsole console, GeoAlienBase alienBase)
        {
            console.WriteLine($"Aline base type {alienBase.AlienBaseTypeDef}");
            console.WriteLine($"Range {alienBase.Range.Range}");
            console.WriteLine($"Mutations:");
            foreach (GeoAlienMutationClass mutationClass in alienBase.MutationTypes)
            {
                console.WriteLine(
                    $"{mutationClass} with parts: {string.Join(", ", mutationClass.BodyParts.Concat(mutationClass.Equipment))}");
            }

            // Deployment uses the recorded creation progress, not the faction's current progress.
            var deployment = CalculateDeployment(alienBase._createdAtEvolutionPoints, alienBase.AlienBaseTypeDef);
            console.Write(string.Format("Created at alien evolution points: ({0})", alienBase._createdAtEvolutionPoints));
            console.Write(string.Format("Deployment: ({0} - {1})", deployment.Min, deployment.Max));
            console.Write("Monster: ");
            if (alienBase.Monster != null)
            {
                console.Write($"{alienBase.Monster}");
            }

            console.Write($"Haven attack counter: {alienBase.HavenAttackCounter}/{alienBase.AlienBaseTypeDef.HavenAttackCounter}");
        }

        #region Console


        [ConsoleCommand(Command = "alien_reroll_base", Description = "Reroll alien base' mutations")]
        public static void RerollAlienBase(IConsole console)
        {
            // The base must be functioning, so inactive or destroyed sites are rejected.
            GeoSite site = GeoSite.SelectSiteUnderCursor();
            if (site.Type != GeoSiteType.AlienBase || site.State != GeoSiteState.Functioning)
            {
                throw new ConsoleCommandException("Invalid alien base!");
            }

            site.GetComponent<GeoAlienBase>().RegenerateMutations();
        }

        [ConsoleCommand(Command = "alien_expand_base", Description = "Expand base to max range")]
        public static void ExpandAlienBase(IConsole console)
        {
            GeoSite site = GeoSite.SelectSiteUnderCursor();
            if (site.Type != GeoSiteType.AlienBase || site.State != GeoSiteState.Functioning)
            {
                throw new ConsoleCommandException("Invalid alien base!");
            }

            site.GetComponent<GeoAlienBase>().ExpandFully();
        }

        [ConsoleCommand(Command = "alien_promote_base", Description = "Promote alien base to a different type")]
        public static void PromoteBase(IConsole console, params string[] parameter)
        {
            GeoSite site = GeoSite.SelectSiteUnderCursor();
            if (site.Type != GeoSiteType.AlienBase)
            {
                throw new ConsoleCommandException("Must select active base!");
            }

            GeoAlienBaseTypeDef type = null;
            // Matching ignores case and finds the first type in BaseTypes order whose name
            // contains the argument.
            string typeName = parameter.FirstOrDefault()?.ToLower();

            GeoAlienBase alienBase = site.GetComponent<GeoAlienBase>();  
            if (typeName != null)
            {
                type = alienBase.AlienBaseDef.BaseTypes.FirstOrDefault(p => p.name.ToLower().Contains(typeName));
                if (type == null)
                {
                    throw new ConsoleCommandException($"Undefined alien base type '{typeName}'!");
                }
            }
            // A null type means promote to the next type, which throws when there is none.
            alienBase.PromoteBase(null, type);
        }

        #endregion

        public void OnActorEnteredPlay(ActorComponent actor)
        {
            // Subscriptions here are removed in OnActorExitedPlay, so each enter must be paired
            // with an exit.
            Site.StateChanged += Site_StateChanged;
            Site.OnSiteOwnerInitialized += Site_OnSiteOwnerInitialized;

            Range.RangeIndicatorVisible = false;
            Range.OnRangeChanged += OnRangeChanged;

            // Pending save data exists only if ProcessInstanceData ran before the actor entered
            // play.
            if (_instanceData != null)
            {
                // The timer resumes at the saved time, so a loaded base does not wait a fresh full
                // interval.
                if (_instanceData.NextBaseExpansionUpdate != NextUpdate.Never)
                {
                    _baseExpansionUpdateable = Site.Timing.Start(ExpandAlienBase, _instanceData.NextBaseExpansionUpdate);
                }

                // A saved counter of zero or less is replaced by the type's full counter, or 0
                // when the saved type is null.
                if (_instanceData.HavenAttackCounter <= 0)
                {
                    _haveAttackCounter = _instanceData.AlienBaseTypeDef?.HavenAttackCounter ?? 0;
                } else
                {
                    _haveAttackCounter = _instanceData.HavenAttackCounter;
                }

                _createdAtEvolutionPoints = _instanceData.CreatedAtEvolutionPoints;
                // Cleared so the saved values are applied only once.
                _instanceData = null;
            }
        }

        public void OnActorExitedPlay(ActorComponent actor)
        {
            Site.StateChanged -= Site_StateChanged;
            Range.OnRangeChanged -= OnRangeChanged;
            Site.OnSiteOwnerInitialized -= Site_OnSiteOwnerInitialized;

            // Stops expansion and hides the indicator. Units and mutations are kept.
            DeactivateBase();
        }

        public void OnActorInitialized(ActorComponent actor)
        {
            // Site and Range are looked up on the same object. Every other callback dereferences
            // them, so this must run first.
            Site = GetComponent<GeoSite>();
            Range = GetComponent<GeoRangeComponent>();
        }

        public InstanceData RecordInstanceData()
        {
            // Without a running timer Never is saved, so loading will not restart expansion.
            return new InstanceData
            {
                AlienBaseTypeDef = AlienBaseTypeDef,
                BaseExpansion = Range.Range,
                NextBaseExpansionUpdate = _baseExpansionUpdateable?.NextUpdate ?? NextUpdate.Never,
                CreatedAtEvolutionPoints = _createdAtEvolutionPoints,
                HavenAttackCounter = _haveAttackCounter
            };
        }

        private InstanceData _instanceData;
        public void ProcessInstanceData(InstanceData data)
        {
            AlienBaseTypeDef = data.AlienBaseTypeDef;
            // Type and range apply at once. The timer and counters need Site.Timing and are
            // deferred to OnActorEnteredPlay.
            Range.Range = data.BaseExpansion;
            _instanceData = data;
        }

        #region Utils

        private static RangeDataInt CalculateDeployment(GeoAlienFaction alienFaction, GeoAlienBaseTypeDef baseType)
        {
            var evoPoints = alienFaction.EvolutionProgress;
            return CalculateDeployment(evoPoints, baseType);
        }

        private static RangeDataInt CalculateDeployment(int evolutionPoints, GeoAlienBaseTypeDef baseType)
        {
            RangeDataInt minDeploymentRange = baseType.MinDeploymentRange;
            RangeDataInt maxDeploymentRange = baseType.MaxDeploymentRange;

            // The factor is evolution points over 2000, clamped to 0..1: 500 gives 0.25 and 3000
            // gives 1. Min is read from MinDeploymentRange at that factor, and Max from
            // MaxDeploymentRange.
            float pointsLerpCalc = Mathf.Clamp01(evolutionPoints / (float)2000);

            return new RangeDataInt
            {
                Min = minDeploymentRange.Lerp(pointsLerpCalc),
                Max = maxDeploymentRange.Lerp(pointsLerpCalc)
            };
        }

        /// <summary>
        /// Builds the units for a type without adding them to the site, and recurses into the
        /// previous type. Example: for C with previous B needing 2 overlaps, and B with previous A
        /// needing 3, it builds C's units, two sets of B's units and six sets of A's units.
        /// </summary>
        private List<GeoTacUnit> CreateMutationsForBaseType(GeoAlienBaseDef baseDef, GeoAlienBaseTypeDef baseType, IEnumerable<GeoAlienMutationClass> existingMutations)
        {
            var newMutations = new List<GeoTacUnit>();
            
            GeoAlienBaseTypeDef alienBaseTypeDef = baseType;
            RangeDataInt deployment = CalculateDeployment(Site.GeoLevel.AlienFaction, alienBaseTypeDef);
            // Each recursive call overwrites this, so the value is set by the last type generated.
            _createdAtEvolutionPoints = Site.GeoLevel.AlienFaction.EvolutionProgress;

            if (alienBaseTypeDef.MutationSets.Length>0)
            {
                newMutations.AddRange(GenerateNewMutationFromSet(Site, newMutations.OfType<GeoAlienMutationClass>(),
                    alienBaseTypeDef.MutationSets, deployment));
            }

            // Expanded sets are included only when the current range already reaches this type's
            // maximum.
            if (alienBaseTypeDef.ExpandedMutationSets.Length > 0 &&
                alienBaseTypeDef.MaximumRange <= Range.Range)
            {
                newMutations.AddRange(GenerateNewMutationFromSet(Site, newMutations.OfType<GeoAlienMutationClass>(),
                    alienBaseTypeDef.ExpandedMutationSets, deployment));
            }

            if (alienBaseTypeDef.MonsterMutationTypes.Length > 0)
            {
                // Creating the monster does not depend on a monster already existing, so recursion
                // can produce one per type level that defines monsters.
                newMutations.Add(CreateMonster(Site, alienBaseTypeDef.MonsterMutationTypes, deployment));
            }

            GeoAlienBaseTypeDef prevBaseType = baseDef.GetPrevBaseType(alienBaseTypeDef);

            if (prevBaseType != null && prevBaseType.RequiredOverlappingForPromotion > 0u)
            {
                // Each overlap adds a full recursive set for the previous type, excluding classes
                // already generated in this call.
                for (int i = 0; i < prevBaseType.RequiredOverlappingForPromotion; i++)
                {
                    newMutations.AddRange(CreateMutationsForBaseType(baseDef, prevBaseType,
                        newMutations.OfType<GeoAlienMutationClass>()));
                }
            }

            return newMutations;
        }

        /// <summary>
        /// Change base mutations
        /// </summary>
        public void RegenerateMutations()
        {
            // Snapshot first, because removal changes the live query. Units are then destroyed
            // after leaving the site.
            MutationTypes.ToArray().ForEach(m =>
            {
                Site.RemoveUnit(m);
                Site.GeoLevel.DestroyTacUnit(m);
            });

            if (Monster != null)
            {
                KillMonster();
            }

            // Everything returned, including monsters and units of previous types, is added to the
            // site.
            var newMutations = CreateMutationsForBaseType(AlienBaseDef, AlienBaseTypeDef, Enumerable.Empty<GeoAlienMutationClass>());
            foreach (var newMutation in newMutations)
            {
                Site.AddUnit(newMutation);
            }
        }


        #endregion
    }
}
