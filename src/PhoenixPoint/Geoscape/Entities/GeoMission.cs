/*
 * Connects a geoscape mission site to a tactical battle and carries the battle's outcome back to
 * the geoscape. Launch fixes the squad, records the global time and the threat level, then hands
 * off to the subclass's PrepareTacticalGame. Subclasses build the level there from the shared
 * helpers: plot selection, faction effects, crate deployment and PrepareLevel. Complete stores the
 * tactical result and creates a fresh reward. It then applies unit state, salvages and reloads
 * gear, kills the dead and collects captured aliens, before the subclass adds its own reward and
 * completion listeners are notified. Result and Reward exist only after Complete has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.Levels;
using Base.Serialization.General;
using Base.UI;
using Base.UI.VideoPlayback;
using Base.Utils;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace PhoenixPoint.Geoscape.Entities
{
    /// <summary>
    /// Abstract base for a mission at a geoscape site. Only Site, GlobalTime, MissionDef, the squad
    /// and the threat level carry SerializeMember, so they are what persists between sessions.
    /// Result and Reward are rebuilt by Complete.
    /// </summary>
    [SerializeType]
    public abstract class GeoMission
    {
        public LocalizedTextBind MissionName
        {
            get
            {
                return this.MissionDef.TypeName;
            }
        }

        public LocalizedTextBind MissionDescription
        {
            get
            {
                return this.MissionDef.Description;
            }
        }

        public bool IsMandatoryMission
        {
            get
            {
                return this.MissionDef.MandatoryMission;
            }
        }

        public bool SkipDeploymentSelection
        {
            get
            {
                return this.MissionDef.SkipDeploymentSelection;
            }
        }

        [SerializeMember]
        public GeoSite Site { get; set; }

        [SerializeMember]
        public UnityDateTime GlobalTime { get; set; }

        public GeoSquad Squad
        {
            get
            {
                return this._squad;
            }
        }

        /// <summary>
        /// Assigned only by Complete; null before the mission has been completed in this session.
        /// </summary>
        public TacMissionResult Result { get; private set; }

        /// <summary>
        /// Created fresh by each Complete call. ManageGear, CaptureLiveAlien and
        /// GenerateTacticalReward all write into it, so they must run after Complete has created
        /// it.
        /// </summary>
        public GeoFactionReward Reward { get; private set; }

        /// <summary>
        /// Always true at this level; subclasses can override it to report a mission that cannot be
        /// started.
        /// </summary>
        public virtual bool IsRunnable
        {
            get
            {
                return true;
            }
        }

        public bool IsCompleted { get; protected set; }

        /// <summary>
        /// Written by CalculateDeployment from the dynamic difficulty system. Until that runs it
        /// stays 0, which is what DebugMission then prints.
        /// </summary>
        public int CurrentDeploymentPoints { get; protected set; }

        public DifficultyThreatLevel ThreatLevel
        {
            get
            {
                return this._threatLevel;
            }
            protected set
            {
                this._threatLevel = value;
            }
        }

        /// <summary>
        /// Looks the shared mutation tag up on first read and caches it in _mutationTag. Items
        /// carrying this tag are left out of ground loot and of dead members' armour salvage.
        /// </summary>
        private GameTagDef MutationTag
        {
            get
            {
                if (this._mutationTag == null)
                {
                    return this._mutationTag = GameUtl.GameComponent<SharedData>().SharedGameTags.AnuMutationTag;
                }
                return this._mutationTag;
            }
        }

        /// <summary>
        /// Raised at the end of Launch with the value PrepareTacticalGame returned, so handlers
        /// receive the prepared level.
        /// </summary>
        public event Action<GeoMission, PlayTacticalGameLevelResult> OnMissionActivated;

        /// <summary>
        /// Raised in Complete after Result is set and an empty Reward exists, but before any unit,
        /// gear or reward changes are applied.
        /// </summary>
        public event Action<GeoMission> OnMissionPreApplyResult;

        /// <summary>
        /// Raised after results are applied and the subclass reward is generated, and before
        /// temporary tactical units are destroyed.
        /// </summary>
        public event Action<GeoMission, GeoFactionReward> OnMissionCompleted;

        [SerializeMember]
        public TacMissionTypeDef MissionDef { get; protected set; }

        /// <summary>
        /// The squad is optional here because Launch can supply it later; Launch throws if neither
        /// provides one.
        /// </summary>
        protected GeoMission(TacMissionTypeDef type, GeoSite site, GeoSquad squad = null)
        {
            this.Site = site;
            this._squad = squad;
            this.MissionDef = type;
        }

        /// <summary>
        /// Called by Launch after GlobalTime and ThreatLevel are set, so implementations can rely
        /// on both when building the level.
        /// </summary>
        protected abstract PlayTacticalGameLevelResult PrepareTacticalGame(GeoSite site, GeoSquad squad);

        /// <summary>
        /// Called by Complete after ApplyMissionResults, so the reward already holds salvaged and
        /// replenished items when the subclass adds to it.
        /// </summary>
        protected abstract void GenerateTacticalReward(TacMissionResult result, GeoFactionReward reward);

        public abstract GeoFaction GetEnemyFaction();

        /// <summary>
        /// A squad passed here replaces the stored one; passing null keeps the squad given to the
        /// constructor or to an earlier Launch.
        /// </summary>
        public void Launch(GeoSquad squad = null)
        {
            if (squad != null)
            {
                this._squad = squad;
            }
            if (this._squad == null)
            {
                throw new InvalidOperationException(string.Format("No squad defined for mission {0}", this));
            }
            GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // Stored before preparation because PrepareLevel copies GlobalTime into the tactical
            // game parameters.
            this.GlobalTime = levelController.Timing.Now.DateTime;
            // Must precede PrepareTacticalGame: the experience multiplier applied during
            // SetupFactionEffects reads ThreatLevel.
            this.GenerateMissionThreatLevel(this.MissionDef);
            PlayTacticalGameLevelResult levelResult = this.PrepareTacticalGame(this.Site, this._squad);
            // The delegate is copied to a local before the null check, so a handler removed in
            // between cannot cause a null invocation.
            Action<GeoMission, PlayTacticalGameLevelResult> onMissionActivated = this.OnMissionActivated;
            if (onMissionActivated != null)
            {
                onMissionActivated(this, levelResult);
            }
            // Toggled at runtime through the debug_missions console variable.
            if (GeoMission.LogDebugMissionMsgs)
            {
                this.DebugMission();
            }
        }

        protected void DebugMission()
        {
            Debug.Log(string.Format("Mission threat level is {0}", this.ThreatLevel));
            Debug.Log(string.Format("Mission current deployment points are {0}", this.CurrentDeploymentPoints));
        }

        public virtual void Cancel()
        {
        }

        public void Complete(TacMissionResult result)
        {
            // Result is set first so OnMissionPreApplyResult handlers and every later step see the
            // same result object.
            this.Result = result;
            this.Reward = new GeoFactionReward();
            this.Reward.Reason = "Mission";
            Action<GeoMission> onMissionPreApplyResult = this.OnMissionPreApplyResult;
            if (onMissionPreApplyResult != null)
            {
                onMissionPreApplyResult(this);
            }
            // Results are applied before GenerateTacticalReward. Subclass rewards then see final
            // character states and the items already gathered in Reward.Items.
            this.ApplyMissionResults(this.Result, this._squad);
            this.GenerateTacticalReward(this.Result, this.Reward);
            this.IsCompleted = true;
            Action<GeoMission, GeoFactionReward> onMissionCompleted = this.OnMissionCompleted;
            if (onMissionCompleted != null)
            {
                onMissionCompleted(this, this.Reward);
            }
            // Runs last, after completion handlers have seen the reward. Temporary units, such as
            // those made for captured aliens without a geoscape id, are therefore destroyed only
            // after listeners have used them.
            this.Site.GeoLevel.DestroyTemporaryTacUnits();
        }

        /// <summary>
        /// Order matters here. ApplyTacticalMissionResult zeroes health for members judged dead, so
        /// ManageGear's !IsAlive filters and KillDeadCharacters then treat them as dead. Overrides
        /// that reorder these steps would change which gear is salvaged and who is killed.
        /// </summary>
        protected virtual void ApplyMissionResults(TacMissionResult result, GeoSquad squad)
        {
            this.ApplyTacticalMissionResult(result, squad);
            this.ManageGear(result, squad);
            this.KillDeadCharacters(result, squad);
            this.CaptureLiveAlien(result);
        }

        public virtual void PrintStats(IConsole console)
        {
        }

        /// <summary>
        /// Removes, in place, every unit whose class appears in MissionDef.IgnoreDeployment. A null
        /// or empty list leaves the units untouched.
        /// </summary>
        protected void IgnoreDeployment(List<GeoTacUnit> units)
        {
            IList<TacUnitClassDef> ignoreDeployment = this.MissionDef.IgnoreDeployment;
            if (ignoreDeployment == null || ignoreDeployment.Count == 0)
            {
                return;
            }
            units.RemoveAll((GeoTacUnit u) => this.MissionDef.IgnoreDeployment.Contains(u.ClassDef));
        }

        /// <summary>
        /// Picks a map plot for the mission. Plots are kept when any of their tags equals the
        /// mission type's tag, then narrowed to plots carrying every tag in additionalFilter.
        /// Example: plots A{Ambush} and B{Ambush, Night} with filter {Night} leave only B. Either
        /// stage throws if nothing is left.
        /// </summary>
        protected MapPlotDef GetPlotForMission(TacMissionData missionData, IList<MapPlotDef> plots, int randomSeed, IEnumerable<MissionTagDef> additionalFilter = null)
        {
            // Unity object truthiness: a non-null, non-destroyed override bypasses both tag
            // filtering and seeding.
            if (this.DebugOverridePlot)
            {
                return this.DebugOverridePlot;
            }
            List<MapPlotDef> matchingPlots = (from pd in plots
                                     where pd.MissionTags.Any((MissionTagDef t) => t == missionData.MissionType.Tag)
                                     select pd).ToList<MapPlotDef>();
            if (matchingPlots.Count == 0)
            {
                throw new InvalidOperationException(string.Format("No available plots for mission type {0}. You need to tag at least one plot with {1}.", missionData.MissionType, missionData.MissionType.Tag));
            }
            if (additionalFilter != null && additionalFilter.Count<MissionTagDef>() > 0)
            {
                matchingPlots = (from pd in matchingPlots
                           where additionalFilter.All((MissionTagDef tag) => pd.MissionTags.Contains(tag))
                           select pd).ToList<MapPlotDef>();
                if (matchingPlots.Count == 0)
                {
                    throw new InvalidOperationException("No available plots with tags '" + string.Join<MissionTagDef>(", ", additionalFilter) + "'!");
                }
            }
            // Seeds Unity's global Random, so the same seed and plot order give the same plot.
            // This also resets the global random sequence for any code that draws from it
            // afterwards.
            Random.InitState(randomSeed);
            return matchingPlots.GetRandomElement(null);
        }

        /// <summary>
        /// Adds each participating faction's geoscape actor modifier effects to its tactical
        /// participant data. Effects are appended to whatever the participant already lists, and a
        /// missing list is created first. Participants whose faction the level cannot resolve are
        /// left unchanged.
        /// </summary>
        protected void SetupFactionEffects(TacMissionData missionData)
        {
            GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            using (List<TacMissionFactionData>.Enumerator enumerator = missionData.MissionParticipants.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    TacMissionFactionData missionFaction = enumerator.Current;
                    GeoFaction faction = levelController.GetFaction(missionFaction.FactionDef, true);
                    if (faction != null)
                    {
                        if (missionFaction.ActorModifierEffects == null)
                        {
                            missionFaction.ActorModifierEffects = new List<EffectDef>();
                        }
                        missionFaction.ActorModifierEffects.AddRange(faction.ActorModifierEffects);
                        // Only the viewer's participant gets the experience multiplier; other
                        // factions keep their default.
                        if (missionFaction.FactionDef == levelController.ViewerFaction.Def.PPFactionDef)
                        {
                            missionFaction.ExperienceMultiplier = this.GetExperienceMultiplier();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 1 plus the viewer faction's after-mission experience modifier (0 when it has no
        /// stat modifiers) plus the current threat level's after-battle modifier. Example: 0.1 and
        /// 0.25 give 1.35.
        /// </summary>
        private float GetExperienceMultiplier()
        {
            GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            return 1f + ((levelController.ViewerFaction.FactionStatModifiers != null) ? levelController.ViewerFaction.FactionStatModifiers.ExperienceAfterMissionModifier : 0f) + levelController.DynamicDifficultySystem.GetThreatLevelDef(this.ThreatLevel).ExperienceAfterBattleMod;
        }

        /// <summary>
        /// Asks the dynamic difficulty system for this mission's deployment, stores it in
        /// CurrentDeploymentPoints and returns it.
        /// </summary>
        protected virtual int CalculateDeployment()
        {
            GeoLevelController geoLevel = this.Site.GeoLevel;
            this.CurrentDeploymentPoints = geoLevel.DynamicDifficultySystem.GetCalculatedDeployment(this);
            return this.CurrentDeploymentPoints;
        }

        /// <summary>
        /// Called by PrepareLevel before the mission id and runtime mission def are attached. An
        /// override that skips the base call also skips SetupFactionEffects.
        /// </summary>
        protected virtual void OnBeforePrepareLevel(TacMissionData missionData)
        {
            this.SetupFactionEffects(missionData);
        }

        /// <summary>
        /// Called by Launch with MissionDef, so overriding GetMissionThreatLevel changes the threat
        /// level of every launch.
        /// </summary>
        public virtual void GenerateMissionThreatLevel(TacMissionTypeDef missionTypeDef)
        {
            this.ThreatLevel = this.GetMissionThreatLevel(missionTypeDef);
        }

        /// <summary>
        /// Returns an empty description by default; subclasses that offer rewards override it.
        /// </summary>
        public virtual MissionRewardDescription GetPotentialReward()
        {
            return default(MissionRewardDescription);
        }

        /// <summary>
        /// By default the threat level comes straight from the mission type def.
        /// </summary>
        public virtual DifficultyThreatLevel GetMissionThreatLevel(TacMissionTypeDef missionTypeDef)
        {
            return missionTypeDef.DifficultyThreatLevel;
        }

        /// <summary>
        /// Returns the viewer-owned, non-travelling vehicle at the site that carries the most squad
        /// units, or null if there is none. OrderByDescending is stable, so ties keep the site's
        /// vehicle order.
        /// </summary>
        private GeoVehicle GetLocalAircraft(GeoSquad squad)
        {
            return (from v in (from v in this.Site.Vehicles
                               where v.IsOwnedByViewer && !v.Travelling
                               select v).ToList<GeoVehicle>()
                    orderby v.TacUnits.Count((GeoTacUnit u) => squad.Units.Contains(u)) descending
                    select v).FirstOrDefault<GeoVehicle>();
        }

        /// <summary>
        /// Expects a binding built by PrepareLevel, whose level params are TacticalGameParams. The
        /// mission def's own start cutscene takes precedence. Otherwise the cinematics settings
        /// choose one from the level's local time and the squad's aircraft.
        /// </summary>
        protected void SetMissionLevelCinematic(LevelSceneBinding sceneBinding, GeoSquad squad)
        {
            TacticalGameParams tacticalGameParams = sceneBinding.LevelParams as TacticalGameParams;
            VideoPlaybackSourceDef missionCinematic = this.MissionDef.StarMissionCutscene ?? this.Site.GeoLevel.View.MissionCinematicsSettingsDef.GetMissionCinematic(tacticalGameParams.MapPlotGenerationData.LocalTime, this.GetLocalAircraft(squad));
            tacticalGameParams.EnterMissionCutscene = missionCinematic;
        }

        /// <summary>
        /// Builds the tactical level binding. It chooses the save location name, prepares or reuses
        /// the site's map layout, runs OnBeforePrepareLevel and wraps the mission data in a fresh
        /// runtime mission def. The randomSeed is stored in the generation data and logged
        /// alongside the plot.
        /// </summary>
        protected LevelSceneBinding PrepareLevel(TacMissionData missionData, MapPlotDef plotDef, UnityDateTime levelTime, int randomSeed, bool skipInstanceData = false)
        {
            Debug.Log(string.Format("Using plot {0} for mission {1}; Site type: {2}; LevelTime: {3}; RandomSeed: {4};", new object[]
            {
                plotDef,
                base.GetType().Name,
                this.Site.Type,
                levelTime.StringDateTime,
                randomSeed
            }));
            string locationName = "Tactical";
            // Location name precedence: a non-blank SaveDefaultName, then by site type. Alien
            // bases get the English localized base type name; havens get HavenDefense, Phoenix
            // bases BaseDefense and scavenging sites Scavenging. Every other type keeps the
            // default Tactical.
            if (!string.IsNullOrWhiteSpace(this.MissionDef.SaveDefaultName))
            {
                locationName = this.MissionDef.SaveDefaultName;
            }
            else
            {
                GeoSiteType type = this.Site.Type;
                if (type != GeoSiteType.AlienBase)
                {
                    if (type != GeoSiteType.Haven)
                    {
                        if (type != GeoSiteType.PhoenixBase)
                        {
                            if (type == GeoSiteType.Scavenging)
                            {
                                locationName = "Scavenging";
                            }
                        }
                        else
                        {
                            locationName = "BaseDefense";
                        }
                    }
                    else
                    {
                        locationName = "HavenDefense";
                    }
                }
                else
                {
                    locationName = this.Site.GetComponent<GeoAlienBase>().AlienBaseTypeDef.Name.Localize("en");
                }
            }
            TacticalGameParams tacticalGameParams = new TacticalGameParams
            {
                MapPlotGenerationData = new MapPlotGenerationData
                {
                    LocalTime = levelTime,
                    RandomSeed = randomSeed
                },
                GlobalTime = this.GlobalTime,
                LocationName = locationName,
                ExitMissionWinCutscene = this.MissionDef.EndMissionWinCutscene,
                ExitMissionLoseCutscene = this.MissionDef.EndMissionLoseCutscene
            };
            GameUtl.GameComponent<PhoenixGame>();
            // The layout is stored on the site, so later missions there reuse it. It is
            // regenerated when the site has none or any stored parcel refers to a parcel position
            // id no longer present in plotDef.
            if (!skipInstanceData)
            {
                bool regenerateInstanceData = false;
                if (this.Site.MapPlotInstanceData == null)
                {
                    regenerateInstanceData = true;
                }
                else
                {
                    using (List<MapParcelInstance>.Enumerator enumerator = this.Site.MapPlotInstanceData.ParcelInstances.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            MapParcelInstance pi = enumerator.Current;
                            if (!(from p in plotDef.ParcelPositions
                            where p.Id == pi.MapParcelPositionId
                            select p).Any<MapParcelPosition>())
                            {
                                Debug.LogWarning(string.Format("Plot {0} has been changed since MapPlotInstanceData was generated for site {1}. MapPlotInstanceData will be regenerated.", plotDef, this.Site));
                                regenerateInstanceData = true;
                                break;
                            }
                        }
                    }
                }
                if (regenerateInstanceData)
                {
                    // This generator is unseeded, so a regenerated layout is not reproducible from
                    // randomSeed alone.
                    System.Random random = new System.Random();
                    this.Site.MapPlotInstanceData = plotDef.GenerateInstanceData(tacticalGameParams.MapPlotGenerationData, random);
                }
            }
            // With skipInstanceData, whatever the site already holds is passed through unchanged,
            // including null.
            tacticalGameParams.MapPlotInstanceData = this.Site.MapPlotInstanceData;
            DefRepository defRepository = GameUtl.GameComponent<DefRepository>();
            this.OnBeforePrepareLevel(missionData);
            // Each call issues a new mission id, so preparing the same mission twice produces two
            // distinct tactical missions.
            missionData.MissionId = MissionId.CreateNew();
            tacticalGameParams.MissionDef = defRepository.CreateRuntimeDef<TacMissionDef>(null);
            tacticalGameParams.MissionDef.MissionData = missionData;
            if (plotDef.LevelSceneDef == null)
            {
                throw new Exception("Plot " + plotDef.name + " is missing LevelSceneDef!");
            }
            // The plot's shared binding is cloned before the params are added, so the def itself
            // is not modified.
            return plotDef.LevelSceneDef.Binding.CloneAndAddLevelParams(tacticalGameParams);
        }

        /// <summary>
        /// Copies tactical outcomes back to geoscape characters, charges fatigue, grants skill
        /// points and alien evolution, and zeroes health for members judged dead. Stamina cost is
        /// turns × StaminaCostPerTurn, clamped to [StaminaCostMin, StaminaCostMax]. Example: 12
        /// turns at 5 gives 60, capped to a maximum of 50; 2 turns gives 10, raised to a minimum of
        /// 20.
        /// </summary>
        protected void ApplyTacticalMissionResult(TacMissionResult result, GeoSquad squad)
        {
            GeoLevelController geoLevel = this.Site.GeoLevel;
            IEnumerable<TacActorUnitResult> unitResultsData = result.GetUnitResultsData<TacActorUnitResult>();
            int staminaCost = result.EndedAtTurn * geoLevel.StaminaCostPerTurn;
            staminaCost = Math.Max(Math.Min(staminaCost, geoLevel.StaminaCostMax), geoLevel.StaminaCostMin);
            foreach (TacActorUnitResult tacActorUnitResult in unitResultsData)
            {
                // Actors with no geoscape id, such as tactical-only enemies, have nothing to write
                // back to.
                if (!(tacActorUnitResult.GeoUnitId == GeoTacUnitId.None))
                {
                    GeoTacUnit tacUnitById = geoLevel.GetTacUnitById(tacActorUnitResult.GeoUnitId);
                    GeoCharacter geoCharacter = tacUnitById as GeoCharacter;
                    if (geoCharacter != null)
                    {
                        geoCharacter.ApplyTacInstanceData(tacActorUnitResult);
                        // Only characters that track fatigue lose stamina; the same clamped cost
                        // applies to each of them regardless of individual activity.
                        if (geoCharacter.Fatigue != null)
                        {
                            geoCharacter.Fatigue.Stamina.Subtract(staminaCost);
                            // Telemetry is sent only while the client is enabled.
                            AmplitudeWebClient instance = AmplitudeWebClient.Instance;
                            if (instance.Enabled)
                            {
                                string classHash = GeoscapeTelemetry.ExtractClassHash(geoCharacter);
                                int level = (geoCharacter.LevelProgression != null) ? geoCharacter.LevelProgression.Level : 0;
                                instance.OnMissionEndFatiguePerSoldier(classHash, level, staminaCost, result.MissionId.ToString());
                            }
                        }
                    }
                }
            }
            // The Phoenix faction's result is dereferenced directly, so Phoenix is expected to be
            // a participant in every mission that reaches this point.
            FactionResult resultByFacionDef = result.GetResultByFacionDef(geoLevel.PhoenixFaction.FactionDef.PPFactionDef);
            bool phoenixWon = resultByFacionDef.State == TacFactionState.Won;
            int skillPoints = resultByFacionDef.SkillPoints;
            geoLevel.PhoenixFaction.Skillpoints += skillPoints;
            GeoAlienFaction alienFaction = geoLevel.AlienFaction;
            // Evolution logic runs only when the alien faction took part in the mission.
            if (result.GetResultByFacionDef(alienFaction.Def.PPFactionDef) != null)
            {
                this.LogEvolutionPointsToBodyParts(result);
                if (phoenixWon)
                {
                    // Aliens gain EvolutionPointsGainOnMissionLoss only when Phoenix won, that is,
                    // when the aliens lost.
                    alienFaction.AddEvolutionProgress(alienFaction.FactionDef.EvolutionPointsGainOnMissionLoss, true);
                    AmplitudeWebClient instance = AmplitudeWebClient.Instance;
                    if (instance.Enabled)
                    {
                        instance.OnEvolutionPointAdd(alienFaction.FactionDef.EvolutionPointsGainOnMissionLoss, "AlienMissionWon");
                    }
                }
            }
            // Members that GetDeadSquadMembers counts as dead but that are still alive get health
            // 0 here. This step is what makes ManageGear and KillDeadCharacters treat them as dead
            // afterwards.
            foreach (GeoCharacter deadMember in this.GetDeadSquadMembers(result, squad).Where((GeoCharacter s) => s.IsAlive))
            {
                deadMember.Health.Set(0f, true);
            }
        }

        /// <summary>
        /// Converts damage dealt to alien-tagged body parts into evolution points, floor(damage)
        /// per part. Example: 37.8 damage adds 37 points. A part's evolved version, when it has
        /// one, receives the same amount as the part itself.
        /// </summary>
        protected void LogEvolutionPointsToBodyParts(TacMissionResult result)
        {
            GeoAlienFaction geoAlienFaction = this.Site.GeoLevel.AlienFaction;
            SharedData sharedData = GameUtl.GameComponent<SharedData>();
            foreach (KeyValuePair<TacticalItemDef, TacticalGameplayStatistics.BodypartEvolutionStatisticsData> keyValuePair in from t in result.BodypartDamageStatistics
                                                                                                                              where t.Key.Tags.Contains(sharedData.SharedGameTags.AlienTag)
                                                                                                                              select t)
            {
                int evolutionPoints = Mathf.FloorToInt(keyValuePair.Value.Damage);
                TacticalItemDef key = keyValuePair.Key;
                if (key.EvolvedVersion != null)
                {
                    geoAlienFaction.AddEvolutionPointsToBodyPart(key.EvolvedVersion, evolutionPoints);
                }
                geoAlienFaction.AddEvolutionPointsToBodyPart(key, evolutionPoints);
                AmplitudeWebClient instance = AmplitudeWebClient.Instance;
                if (instance.Enabled)
                {
                    instance.OnMissionEndEvolutionPointsToParts(key.name, evolutionPoints, result.MissionId.ToString());
                }
            }
        }

        /// <summary>
        /// Salvages and restocks gear after a mission. On a viewer win, reward items gain surviving
        /// deployed turrets, ground items and dead members' gear. Surviving vehicles are always
        /// emptied into the reward, Phoenix then replenishes the squad, and every living member's
        /// items are reloaded.
        /// </summary>
        protected void ManageGear(TacMissionResult result, GeoSquad squad)
        {
            GeoFaction viewerFaction = this.Site.GeoLevel.ViewerFaction;
            FactionResult resultByFacionDef = result.GetResultByFacionDef(viewerFaction.Def.PPFactionDef);
            bool missionWon = resultByFacionDef.State == TacFactionState.Won;
            // A deferred query: IsAlive is re-read each time it is enumerated, which here happens
            // after ApplyTacticalMissionResult has zeroed health.
            IEnumerable<GeoCharacter> deadCharacters = from s in squad.Characters
                                                   where !s.IsAlive
                                                   select s;
            if (missionWon)
            {
                foreach (GeoItem turretItem in this.GetDeployedTurretItems(resultByFacionDef))
                {
                    this.Reward.Items.AddItem(turretItem);
                }
                foreach (GeoItem groundItem in this.GetItemsOnTheGround(result))
                {
                    this.Reward.Items.AddItem(groundItem);
                }
                foreach (GeoItem armourItem in this.GetDeadSquadMembersArmour(result, squad))
                {
                    this.Reward.Items.AddItem(armourItem);
                }
                foreach (GeoCharacter deadCharacter in deadCharacters)
                {
                    // Vehicles do not drop their equipment when destroyed, but their inventory is
                    // salvaged like anyone else's.
                    if (!deadCharacter.ClassDef.IsVehicle)
                    {
                        foreach (GeoItem equipmentItem in deadCharacter.EquipmentItems)
                        {
                            this.Reward.Items.AddItem(equipmentItem);
                        }
                    }
                    foreach (GeoItem inventoryItem in deadCharacter.InventoryItems)
                    {
                        this.Reward.Items.AddItem(inventoryItem);
                    }
                }
            }
            // Runs on a loss too: each surviving vehicle's inventory moves into the reward and the
            // vehicle is left with an empty inventory.
            foreach (GeoCharacter squadVehicle in squad.Vehicles)
            {
                if (!deadCharacters.Contains(squadVehicle))
                {
                    foreach (GeoItem inventoryItem in squadVehicle.InventoryItems)
                    {
                        this.Reward.Items.AddItem(inventoryItem);
                    }
                    squadVehicle.SetItems(null, null, new GeoItem[0], false);
                }
            }
            GeoPhoenixFaction geoPhoenixFaction = viewerFaction as GeoPhoenixFaction;
            if (geoPhoenixFaction != null)
            {
                // Replenishment works directly on Reward.Items by reference, so later reloading
                // draws from what remains after it.
                geoPhoenixFaction.PostmissionReplenish(squad.Characters, ref this.Reward.Items);
            }
            ItemStorage itemStorage = viewerFaction.GetItemStorage(this.Site);
            // Each item is reloaded first from mission reward items and then, if still not full,
            // from the faction's storage at this site.
            foreach (GeoCharacter squadMember in squad.Characters)
            {
                if (!squadMember.IsAlive)
                {
                    continue;
                }
                foreach (GeoItem equipmentItem in squadMember.EquipmentItems)
                {
                    if (!this.TryReloadItem(equipmentItem, this.Reward.Items, "mission items"))
                    {
                        this.TryReloadItem(equipmentItem, itemStorage, "faction storage");
                    }
                }
                foreach (GeoItem inventoryItem in squadMember.InventoryItems)
                {
                    if (!this.TryReloadItem(inventoryItem, this.Reward.Items, "mission items"))
                    {
                        this.TryReloadItem(inventoryItem, itemStorage, "faction storage");
                    }
                }
                foreach (GeoItem armourItem in squadMember.ArmourItems)
                {
                    if (!this.TryReloadItem(armourItem, this.Reward.Items, "mission items"))
                    {
                        this.TryReloadItem(armourItem, itemStorage, "faction storage");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the remaining fraction of all structural targets' combined health. Example: two
        /// targets with max 100 and remaining 50 and 100 give 0.75. With no targets, or a total max
        /// of 0, it returns 0 instead of dividing by zero.
        /// </summary>
        public static float GetTotalStructuralTargetsIntegrity(TacMissionResult result)
        {
            StructuralTargetResult[] structuralTargets = result.GetUnitResultsData<StructuralTargetResult>().ToArray<StructuralTargetResult>();
            float maxIntegrity = structuralTargets.Sum((StructuralTargetResult s) => s.Health.Max);
            float remainingIntegrity = structuralTargets.Sum((StructuralTargetResult s) => s.Health.Value);
            if (maxIntegrity == 0f)
            {
                return 0f;
            }
            return remainingIntegrity / maxIntegrity;
        }

        /// <summary>
        /// Refills one item from a storage. It returns true when the item is full or nothing more
        /// can be done for it, such as a free reload or a weapon with no ammunition def. It returns
        /// false when the storage lacks a source or the item is still short, so the caller moves on
        /// to the next storage.
        /// </summary>
        private bool TryReloadItem(GeoItem item, ItemStorage storage, string storageName)
        {
            if (item.CommonItemData.CurrentCharges >= item.ItemDef.ChargesMax)
            {
                return true;
            }
            // Non-equipment items draw charges from a stack of the same def. Example: max 3,
            // current 1 and 5 available in the stack move 2 charges; the stack is removed once its
            // count reaches 0.
            int missingCharges = item.ItemDef.ChargesMax - item.CommonItemData.CurrentCharges;
            EquipmentDef equipmentDef = item.ItemDef as EquipmentDef;
            if (equipmentDef == null)
            {
                if (!storage.Items.ContainsKey(item.ItemDef))
                {
                    Debug.Log(string.Format("POSTMISSION RELOAD: Trying to fill up {0} but there are no similar items available in {1}!", item, storageName));
                    return false;
                }
                GeoItem sameItemStack = storage.Items[item.ItemDef];
                int movedCharges = Math.Min(missingCharges, sameItemStack.CommonItemData.TotalAvailableCharges());
                item.CommonItemData.ModifyCharges(movedCharges, false);
                sameItemStack.CommonItemData.ModifyCharges(-movedCharges, false);
                Debug.Log(string.Format("POSTMISSION RELOAD: Recharging {0}  with {1} charges from {2}!", item, movedCharges, storageName));
                if (sameItemStack.CommonItemData.Count == 0)
                {
                    storage.RemoveItem(sameItemStack);
                    Debug.Log(string.Format("POSTMISSION RELOAD: No more {0} in {1}", item, storageName));
                }
                return item.ItemDef.ChargesMax <= item.CommonItemData.CurrentCharges;
            }
            else
            {
                // Items flagged for free reload are refilled without using storage.
                if (equipmentDef.FreeReloadOnMissionEnd)
                {
                    item.ReloadForFree();
                    Debug.Log(string.Format("POSTMISSION RELOAD: Reloading {0} for free!", item));
                    return true;
                }
                TacticalItemDef ammoDef = item.ItemDef.CompatibleAmmunition.FirstOrDefault<TacticalItemDef>();
                if (ammoDef == null)
                {
                    Debug.Log(string.Format("POSTMISSION RELOAD: Trying to reload {0} but no comparable amunition exists in the defs!", item));
                    return true;
                }
                if (!storage.Items.ContainsKey(ammoDef))
                {
                    Debug.Log(string.Format("POSTMISSION RELOAD: Trying to reload {0} but there is no ammo available in {1}!", item, storageName));
                    return false;
                }
                GeoItem ammoStack = storage.Items[ammoDef];
                // Magazines already loaded go back into the ammo stack first, so partially used
                // magazines are pooled before whole magazines are drawn.
                foreach (ICommonItem commonItem in item.CommonItemData.Ammo.UnloadMagazines())
                {
                    ammoStack.CommonItemData.AddItem(commonItem);
                }
                // Loads one cloned magazine at a time until the weapon is full or the stack is
                // empty, subtracting each magazine from the stack as it goes.
                while (!ammoStack.CommonItemData.IsEmpty() && item.CommonItemData.Ammo.CurrentCharges < item.ItemDef.ChargesMax)
                {
                    ICommonItem singleMagazine = ammoStack.GetSingleItem().Clone();
                    item.CommonItemData.Ammo.LoadMagazine(singleMagazine);
                    ammoStack.CommonItemData.Subtract(singleMagazine);
                }
                Debug.Log(string.Format("POSTMISSION RELOAD: Reloaded {0} with {1} from {2}, now at {3}/{4} charges!", new object[]
                {
                    item,
                    ammoStack,
                    storageName,
                    item.CommonItemData.Ammo.CurrentCharges,
                    item.ItemDef.ChargesMax
                }));
                if (ammoStack.CommonItemData.IsEmpty())
                {
                    Debug.Log(string.Format("POSTMISSION RELOAD: And now there is no {0} left in {1}!", ammoStack, storageName));
                    storage.RemoveItem(ammoStack);
                }
                return item.ItemDef.ChargesMax <= item.CommonItemData.CurrentCharges;
            }
        }

        /// <summary>
        /// Lazily yields one item per surviving actor created by a turret deployment ability. The
        /// item uses the def of the actor's first inventory entry with a count of 1; actors with no
        /// inventory yield nothing.
        /// </summary>
        private IEnumerable<GeoItem> GetDeployedTurretItems(FactionResult factionResult)
        {
            IEnumerable<TacActorUnitResult> actorResults = from x in factionResult.UnitResults
                                                         where x.Data is TacActorUnitResult
                                                         select x.Data as TacActorUnitResult;
            foreach (TacActorUnitResult tacActorUnitResult in actorResults)
            {
                if (tacActorUnitResult.IsAlive && tacActorUnitResult.Source is DeployTurretAbilityDef)
                {
                    ItemData itemData = tacActorUnitResult.InventoryItems.FirstOrDefault<ItemData>();
                    if (itemData != null)
                    {
                        yield return new GeoItem(itemData.ItemDef, 1, -1, null);
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields items left in the environment faction's item containers. Items tagged with
        /// the alien race tag or the mutation tag are skipped, while items without tags are kept.
        /// </summary>
        private IEnumerable<GeoItem> GetItemsOnTheGround(TacMissionResult result)
        {
            FactionResult factionResult = result.GetResultByFacionDef(this.Site.GeoLevel.EnvironmentFactionDef.PPFactionDef);
            RaceTagDef alienItemsTag = this.Site.GeoLevel.AlienFaction.FactionDef.RaceTagDef;
            IEnumerable<ItemContainerResult> itemContainers = factionResult.UnitResults.Select((UnitResult x) => x.Data).OfType<ItemContainerResult>();
            foreach (ItemContainerResult itemContainerResult in itemContainers)
            {
                if (itemContainerResult.InventoryItems != null)
                {
                    foreach (ItemData itemData in itemContainerResult.InventoryItems)
                    {
                        if (itemData.OwnTags == null || !itemData.OwnTags.Contains(alienItemsTag))
                        {
                            if (itemData.OwnTags == null || !itemData.OwnTags.Contains(this.MutationTag))
                            {
                                yield return new GeoItem(itemData);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields the armour of squad members already dead, skipping any piece whose def
        /// carries the mutation tag.
        /// </summary>
        private IEnumerable<GeoItem> GetDeadSquadMembersArmour(TacMissionResult result, GeoSquad squad)
        {
            IEnumerable<GeoCharacter> deadMembers = from s in squad.Characters
                                                   where !s.IsAlive
                                                   select s;
            foreach (GeoCharacter geoCharacter in deadMembers)
            {
                foreach (GeoItem geoItem in geoCharacter.ArmourItems)
                {
                    if (geoItem.ItemDef.Tags == null || !geoItem.ItemDef.Tags.Contains(this.MutationTag))
                    {
                        yield return geoItem;
                    }
                }
            }
        }

        /// <summary>
        /// Gathers squad members to treat as dead under three rules. They are already dead; or
        /// alive but found in the mission result while absent from the viewer faction's units; or,
        /// when no standalone character is alive, alive with a template component set class. The
        /// HashSet keeps members matching several rules from being counted twice.
        /// </summary>
        private HashSet<GeoCharacter> GetDeadSquadMembers(TacMissionResult result, GeoSquad squad)
        {
            HashSet<GeoCharacter> deadMembers = new HashSet<GeoCharacter>();
            GeoFaction viewerFaction = this.Site.GeoLevel.ViewerFaction;
            foreach (GeoCharacter geoCharacter in squad.Characters)
            {
                if (!geoCharacter.IsAlive)
                {
                    deadMembers.Add(geoCharacter);
                }
            }
            FactionResult resultByFacionDef = result.GetResultByFacionDef(viewerFaction.Def.PPFactionDef);
            foreach (GeoCharacter livingCharacter in squad.Characters.Where((GeoCharacter p) => p.IsAlive))
            {
                if (resultByFacionDef.GetUnitByGeoUnitId(livingCharacter.Id) == null && result.GetUnitResultDataById(livingCharacter.Id) != null)
                {
                    deadMembers.Add(livingCharacter);
                }
            }
            if (!squad.StandaloneCharacters.Any((GeoCharacter p) => p.IsAlive))
            {
                foreach (GeoCharacter templateCharacter in squad.Characters)
                {
                    if (templateCharacter.IsAlive && templateCharacter.ClassDef.TemplateComponentSetDef)
                    {
                        deadMembers.Add(templateCharacter);
                    }
                }
            }
            return deadMembers;
        }

        /// <summary>
        /// Kills every dead squad member through its owning faction. It then does the same for dead
        /// characters that appear in the result with a positive geoscape id but are not in the
        /// squad. Characters with no owner are skipped.
        /// </summary>
        protected void KillDeadCharacters(TacMissionResult result, GeoSquad squad)
        {
            GeoLevelController geoLevel = this.Site.GeoLevel;
            using (IEnumerator<GeoCharacter> enumerator = squad.Characters.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    GeoCharacter squadMember = enumerator.Current;
                    if (!squadMember.IsAlive)
                    {
                        GeoFaction characterOwner = geoLevel.GetCharacterOwner(squadMember);
                        if (characterOwner != null)
                        {
                            characterOwner.KillCharacter(squadMember, CharacterDeathReason.DiedOnMission);
                        }
                    }
                }
            }
            using (IEnumerator<TacActorUnitResult> enumerator = (from p in result.GetUnitResultsData<TacActorUnitResult>()
                                                                    where p.GeoUnitId > 0
                                                                    select p).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    TacActorUnitResult unit = enumerator.Current;
                    if (!squad.Units.Any((GeoTacUnit u) => u.Id == unit.GeoUnitId))
                    {
                        GeoTacUnit tacUnitById = this.Site.GeoLevel.GetTacUnitById(unit.GeoUnitId);
                        if (tacUnitById != null)
                        {
                            GeoCharacter geoCharacter = tacUnitById as GeoCharacter;
                            if (geoCharacter != null && !geoCharacter.IsAlive)
                            {
                                GeoFaction characterOwner = geoLevel.GetCharacterOwner(geoCharacter);
                                if (characterOwner != null)
                                {
                                    characterOwner.KillCharacter(geoCharacter, CharacterDeathReason.DiedOnMission);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the geoscape units behind dead actors with a positive geoscape id in one
        /// faction's result. Ids the level cannot resolve are ignored.
        /// </summary>
        public List<GeoTacUnit> GetDeadUnits(FactionResult result)
        {
            List<GeoTacUnit> deadUnits = new List<GeoTacUnit>();
            foreach (TacActorUnitResult tacActorUnitResult in (from p in result.UnitResults.Select((UnitResult p) => p.Data).OfType<TacActorUnitResult>()
                                                               where !p.IsAlive && p.GeoUnitId > 0
                                                               select p).ToArray<TacActorUnitResult>())
            {
                GeoTacUnit tacUnitById = this.Site.GeoLevel.GetTacUnitById(tacActorUnitResult.GeoUnitId);
                if (tacUnitById != null)
                {
                    deadUnits.Add(tacUnitById);
                }
            }
            return deadUnits;
        }

        /// <summary>
        /// Adds one reward entry per intact resource crate, keyed by the crate's first resource
        /// type tag. Each entry uses 10 when the site has no plot data, and otherwise the amount of
        /// the plot's first crate info with a matching resource type. A plot with no crate infos is
        /// logged and also falls back to 10.
        /// </summary>
        protected void AddTacticalResourcesReward(TacMissionResult result, GeoFactionReward reward)
        {
            StructuralTargetTypeTagDef resourceCrateTag = CommonHelpers.GetSharedGameTags().ResourceCrateTag;
            IEnumerable<StructuralTargetResult> intactCrates = from id in result.GetUnitResultsData<StructuralTargetResult>()
                                                             where id.IsAlive
                                                             where id.GameTags.Contains(resourceCrateTag)
                                                             select id;
            MapPlotDef mapPlotDef = (this.Site.MapPlotInstanceData != null) ? this.Site.MapPlotInstanceData.MapPlotDef : null;
            bool hasCrateInfos = true;
            if (mapPlotDef != null && !mapPlotDef.ResourceCratesDeployInfos.Any<MapPlotDef.ResourceCrateDeployInfo>())
            {
                Debug.LogError(string.Format("MapPlotDef {0} does not have valid ResourceCratesDeployInfos!", mapPlotDef));
                hasCrateInfos = false;
            }
            foreach (StructuralTargetResult structuralTargetResult in intactCrates)
            {
                ResourceTypeTagDef resourceType = structuralTargetResult.GameTags.OfType<ResourceTypeTagDef>().First<ResourceTypeTagDef>();
                int resourceAmount = 10;
                if (mapPlotDef != null &hasCrateInfos)
                {
                    resourceAmount = mapPlotDef.ResourceCratesDeployInfos.FirstOrDefault((MapPlotDef.ResourceCrateDeployInfo di) => di.CrateDef.ResourceType == resourceType).CrateDef.ResourceAmount;
                }
                reward.Resources.Add(resourceType, resourceAmount);
            }
            AmplitudeWebClient instance = AmplitudeWebClient.Instance;
            if (instance.Enabled)
            {
                instance.OnResourcesChanged(reward.Resources, "Scavenging");
            }
        }

        /// <summary>
        /// Adds crates to the mission under the environment participant, creating that participant
        /// if needed. Equipment crates are added only when the crate deployment points range has a
        /// nonzero maximum. Resource crates need allowResourceCrates, a positive plot crate maximum
        /// and at least one deploy info.
        /// </summary>
        protected void AddCratesToMissionData(TacMissionData missionData, TacMissionCratesData cratesData, MapPlotDef plotDef, bool allowResourceCrates = true)
        {
            GeoPhoenixFaction geoPhoenixFaction = this.Site.GeoLevel.PhoenixFaction;
            SharedData sharedData = GameUtl.GameComponent<SharedData>();
            PPFactionDef environmentFactionDef = sharedData.EnvironmentFactionDef;
            TacMissionFactionData tacMissionFactionData = this.AddEnvironmentParticipant(missionData, environmentFactionDef);
            if (cratesData.EquipmentCratesDeploymentPoints.Max != 0)
            {
                if (cratesData.AdditionalEquipmentCratesDeployData.Count != 0)
                {
                    // Deploy data is cloned so the mission can modify its copy without touching
                    // the shared crates data.
                    IEnumerable<ActorDeployData> additionalCrates = from ecd in cratesData.AdditionalEquipmentCratesDeployData
                                                              select ecd.Clone();
                    tacMissionFactionData.ActorDeployData.AddRange(additionalCrates);
                }
                if (geoPhoenixFaction.FactionDef.RandomCratesData != null && geoPhoenixFaction.FactionDef.RandomCratesData.EquipmentCratesDeployData != null)
                {
                    ActorDeployData randomEquipmentCrate = this.GetRandomEquipmentCrate(missionData);
                    if (randomEquipmentCrate != null)
                    {
                        tacMissionFactionData.ActorDeployData.Add(randomEquipmentCrate);
                    }
                }
                // The crate deployment budget is drawn at random from the configured range each
                // time this runs.
                tacMissionFactionData.InitialDeploymentPoints = (float)cratesData.EquipmentCratesDeploymentPoints.RandomValue();
            }
            if (allowResourceCrates && plotDef.ResourceCratesCount.Max > 0 && plotDef.ResourceCratesDeployInfos != null && plotDef.ResourceCratesDeployInfos.Length != 0)
            {
                // Each crate is chosen independently by spawn weight, so the same crate type can
                // appear more than once. Zero cost, uniqueness and permission to fail spawning
                // keep crates from consuming the deployment budget or blocking the level when they
                // cannot be placed.
                int crateCount = plotDef.ResourceCratesCount.RandomValue();
                for (int i = 0; i < crateCount; i++)
                {
                    MapPlotDef.ResourceCrateDeployInfo resourceCrateDeployInfo = plotDef.ResourceCratesDeployInfos.WeightedRandomElement((MapPlotDef.ResourceCrateDeployInfo sw) => sw.SpawnWeight);
                    ActorDeployData crateDeployData = new ActorDeployData
                    {
                        InstanceDef = resourceCrateDeployInfo.CrateDef.CrateActorDef,
                        DeployCost = 0f,
                        Unique = true,
                        CanFailToSpawn = true,
                        ActorTags = new List<ActorDeploymentTagDef>()
                    };
                    tacMissionFactionData.ActorDeployData.Add(crateDeployData);
                }
            }
        }

        /// <summary>
        /// Builds one equipment crate from the Phoenix faction's template. Candidate items come
        /// from the site owner's manufacture when it has one, otherwise from the level's available
        /// faction equipment. It returns null when there are no items. The shuffled list becomes
        /// chance pairs using each item's CrateSpawnWeight, with the quantity taken from ItemRange.
        /// </summary>
        private ActorDeployData GetRandomEquipmentCrate(TacMissionData missionData)
        {
            GeoLevelController geoLevel = this.Site.GeoLevel;
            GeoPhoenixFaction phoenixFaction = geoLevel.PhoenixFaction;
            SharedData sharedData = GameUtl.GameComponent<SharedData>();
            DefRepository defRepository = GameUtl.GameComponent<DefRepository>();
            ActorDeployData actorDeployData = phoenixFaction.FactionDef.RandomCratesData.EquipmentCratesDeployData.Clone();
            List<TacticalItemDef> crateItems = null;
            if (this.Site.Owner.Manufacture != null)
            {
                crateItems = this.Site.Owner.Manufacture.GetEquipment().ToList<TacticalItemDef>();
            }
            else
            {
                crateItems = geoLevel.GetAvailableFactionEquipment(true);
            }
            if (crateItems.Count == 0)
            {
                return null;
            }
            TacEquipmentCrateData tacEquipmentCrateData = new TacEquipmentCrateData
            {
                ComponentSetTemplate = actorDeployData.InstanceDef.InstanceData.ComponentSetTemplate,
                Quantity = phoenixFaction.FactionDef.RandomCratesData.ItemRange,
                Items = new InventorySupplementComponentDef.ItemChancePair[crateItems.Count<TacticalItemDef>()]
            };
            actorDeployData.ActorInstance = tacEquipmentCrateData;
            crateItems.Shuffle<TacticalItemDef>();
            for (int i = 0; i < crateItems.Count<TacticalItemDef>(); i++)
            {
                ItemDef itemDef = crateItems[i];
                tacEquipmentCrateData.Items[i] = new InventorySupplementComponentDef.ItemChancePair
                {
                    ChanceToPresent = itemDef.CrateSpawnWeight,
                    ItemDef = itemDef
                };
            }
            // InstanceDef is cleared after its component set template is copied, leaving
            // ActorInstance as what defines the crate.
            actorDeployData.InstanceDef = null;
            return actorDeployData;
        }

        /// <summary>
        /// Returns the existing environment participant for this faction, or adds an empty one with
        /// zero deployment and reinforcement points. Repeated calls therefore share a single
        /// participant.
        /// </summary>
        private TacMissionFactionData AddEnvironmentParticipant(TacMissionData missionData, PPFactionDef faction)
        {
            TacMissionFactionData tacMissionFactionData = missionData.MissionParticipants.FirstOrDefault((TacMissionFactionData p) => p.FactionDef == faction && p.ParticipantKind == TacMissionParticipant.Environment);
            if (tacMissionFactionData == null)
            {
                tacMissionFactionData = new TacMissionFactionData
                {
                    ParticipantKind = TacMissionParticipant.Environment,
                    FactionDef = faction,
                    ActorDeployData = new List<ActorDeployData>(),
                    InitialDeploymentPoints = 0f,
                    ReinforcementDeltaPerTurn = 0f,
                    ReinforcementDeploymentPoints = 0f
                };
                missionData.MissionParticipants.Add(tacMissionFactionData);
            }
            return tacMissionFactionData;
        }

        /// <summary>
        /// Fills Reward.CapturedAliens, replacing any earlier list, when Phoenix won and the aliens
        /// took part. Candidates are living, paralysed alien actors whose actor def Phoenix can
        /// capture, and they are kept only if their class carries the alien race tag.
        /// </summary>
        private void CaptureLiveAlien(TacMissionResult result)
        {
            GeoLevelController geoLevel = this.Site.GeoLevel;
            GeoPhoenixFaction phoenixFaction = geoLevel.PhoenixFaction;
            if (result.GetResultByFacionDef(geoLevel.PhoenixFaction.FactionDef.PPFactionDef).State != TacFactionState.Won)
            {
                return;
            }
            FactionResult resultByFacionDef = result.GetResultByFacionDef(geoLevel.AlienFaction.FactionDef.PPFactionDef);
            if (resultByFacionDef == null)
            {
                return;
            }
            SharedData sharedData = GameUtl.GameComponent<SharedData>();
            IEnumerable<TacUnitClassDef> allDefs = GameUtl.GameComponent<DefRepository>().GetAllDefs<TacUnitClassDef>();
            IEnumerable<TacActorUnitResult> capturableAliens = from a in resultByFacionDef.UnitResults.Select((UnitResult t) => t.Data).OfType<TacActorUnitResult>()
                                                         where a.IsAlive && a.HasStatus<ParalysedStatusDef>()
                                                         where phoenixFaction.FactionDef.CapturableActors.Contains(a.TacticalActorBaseDef)
                                                         select a;
            List<GeoTacUnit> capturedAliens = new List<GeoTacUnit>();
            foreach (TacActorUnitResult tacUnit in capturableAliens)
            {
                GeoTacUnit geoTacUnit = null;
                // Actors with a geoscape id reuse their existing unit. Tactical-only actors get a
                // new temporary unit built from the first class def with the same actor def, and
                // Complete destroys such units once it finishes.
                if (tacUnit.GeoUnitId > 0)
                {
                    geoTacUnit = geoLevel.GetTacUnitById(tacUnit.GeoUnitId);
                }
                else if (tacUnit.TacticalActorBaseDef != null)
                {
                    TacUnitClassDef tacUnitClassDef = allDefs.FirstOrDefault((TacUnitClassDef def) => def.TacticalActorBaseDef == tacUnit.TacticalActorBaseDef);
                    if (tacUnitClassDef != null)
                    {
                        geoTacUnit = geoLevel.CreateTacUnit(tacUnitClassDef, geoLevel.AlienFaction);
                        geoTacUnit.TemporaryUnit = true;
                    }
                }
                else
                {
                    Debug.LogError("Invalid tac unit - no GeoUnitId and no actor def");
                }
                if (geoTacUnit != null && geoTacUnit.ClassDef.GetGameTags().Contains(geoLevel.AlienFaction.FactionDef.RaceTagDef))
                {
                    capturedAliens.Add(geoTacUnit);
                }
            }
            this.Reward.CapturedAliens = capturedAliens.ToList<GeoTacUnit>();
        }

        /// <summary>
        /// Lists where a faction's characters can deploy from. The priority container comes first,
        /// then the faction's vehicles at the site, then the site itself if the faction owns it.
        /// The priority container is never added twice.
        /// </summary>
        public List<IGeoCharacterContainer> GetDeploymentSources(GeoFaction faction, IGeoCharacterContainer priorityContainer = null)
        {
            List<IGeoCharacterContainer> deploymentSources = new List<IGeoCharacterContainer>();
            if (priorityContainer != null)
            {
                deploymentSources.Add(priorityContainer);
            }
            deploymentSources.AddRange(this.Site.Vehicles.Where((GeoVehicle v) => v.Owner == faction && v != priorityContainer));
            if (this.Site.Owner == faction && this.Site != priorityContainer)
            {
                deploymentSources.Add(this.Site);
            }
            return deploymentSources;
        }

        /// <summary>
        /// Keeps the first MaxPlayerUnits characters in the given order. Example: 10 available with
        /// a maximum of 8 keeps the first 8.
        /// </summary>
        public IEnumerable<GeoCharacter> GetDefaultDeploymentSetup(IEnumerable<GeoCharacter> deployment)
        {
            int count = Math.Min(deployment.Count<GeoCharacter>(), this.MissionDef.MaxPlayerUnits);
            return deployment.Take(count);
        }

        /// <summary>
        /// Flattens the deployment sources in order, so the priority container's characters are
        /// chosen before any others.
        /// </summary>
        public IEnumerable<GeoCharacter> GetDefaultDeploymentSetup(GeoFaction faction, IGeoCharacterContainer priorityContainer = null)
        {
            return this.GetDefaultDeploymentSetup(from s in this.GetDeploymentSources(faction, priorityContainer)
                                                 from character in s.GetAllCharacters()
                                                 select character);
        }

        /// <summary>
        /// Sends a reputation change to telemetry only while the client is enabled; otherwise it
        /// does nothing.
        /// </summary>
        public static void SendOnReputationChangeTelemetryEvent(GeoFaction faction, int amount, string reason)
        {
            AmplitudeWebClient instance = AmplitudeWebClient.Instance;
            if (instance.Enabled)
            {
                instance.OnReputationChange(faction.GetPPName(), amount, reason);
            }
        }

        /// <summary>
        /// When set, GetPlotForMission returns this plot without tag checks or seeding.
        /// </summary>
        public MapPlotDef DebugOverridePlot;

        [ConsoleVariable(Alias = "debug_missions", Description = "Log debug messages for geoscape missions")]
        public static bool LogDebugMissionMsgs;

        /// <summary>
        /// Persisted; Launch replaces it when given a squad.
        /// </summary>
        [SerializeMember]
        private GeoSquad _squad;

        [SerializeMember]
        private DifficultyThreatLevel _threatLevel;

        /// <summary>
        /// Cache for MutationTag; it is not serialized and is looked up again after loading.
        /// </summary>
        private GameTagDef _mutationTag;
    }
}
