/*
 * Drives a Geoscape level's lifecycle from Unity and level-state callbacks. Awake sets up a Timing
 * clock and an asset loader, and OnLevelStateChanged routes the Loading, Loaded and Playing
 * states, and leaving Playing, to preload, scene binding, start and teardown. On start, LevelCrt
 * runs as a coroutine on the game clock: it instantiates factions from FactionDefs, then either
 * simulates a fresh world or restores saved instance data, starts its subsystems in a fixed order,
 * resolves a mission returned from tactical, and then polls for game over. The class also keeps a
 * registry of tactical units under ids from a running counter, which RecordInstanceData saves with
 * faction, event, mist and tutorial state, and static console commands reach the live controller
 * through _ConsoleGetLevelController.
 */
using Base;
using Base.Assets;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Levels;
using Base.UI;
using Base.Utils;
using Base.Utils.GameConsole;
using PhoenixPoint.Common;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Geoscape.Achievements;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.View;
using PhoenixPoint.Geoscape.View.ViewStates;
using PhoenixPoint.Tactical.Entities.Equipments;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
    public class GeoLevelController : MonoBehaviour, TimeSource, ILevelStateListener, IRestartLevelParamProvider
    {
        /// <summary>
        /// Creates this level's own Timing and, when the game object has a TimeComponent, sets that
        /// component's Timing as its parent. GameTiming reads that parent back, and LevelCrt and
        /// the tactical launch run their coroutines on it.
        /// </summary>
        private void Awake()
        {
            this.Timing = new Timing(base.gameObject);
            TimeComponent timeComponent = GameUtl.Game().GetComponent<TimeComponent>();
            if (timeComponent != null)
            {
                this.Timing.ParentTime = timeComponent.Timing;
            }
            // The loader is disposed in OnDestroy.
            this.AssetsLoader = new AssetsReferencesLoader();
            // LoadingTips is fetched from a component on the same game object here, as it has no
            // Bind attribute for OnLevelLoaded to fill.
            this.LoadingTips = base.GetComponent<LoadingTipsController>();
        }

        private void OnDestroy()
        {
            this.AssetsLoader.Dispose();
        }

        /// <summary>
        /// Set in LevelCrt from ViewerFactionDef; the geo_viewer console command can later switch
        /// it to any faction.
        /// </summary>
        public GeoFaction ViewerFaction { get; private set; }

        public GeoFaction InactiveFaction { get; private set; }

        public GeoFaction NeutralFaction { get; private set; }

        public GeoFaction EnvironmentFaction { get; private set; }

        /// <summary>
        /// Looked up on every access by the shared PPFactionDef with canFail false, so it throws
        /// InvalidOperationException if no instantiated faction carries that def, including before
        /// LevelCrt has filled Factions. AnuFaction and SynedrionFaction below behave the same way.
        /// </summary>
        public GeoFaction NewJerichoFaction
        {
            get
            {
                return GetFaction(GameUtl.GameComponent<SharedData>().NewJerichoFactionDef, false);
            }
        }

        public GeoFaction AnuFaction
        {
            get
            {
                return GetFaction(GameUtl.GameComponent<SharedData>().AnuFactionDef, false);
            }
        }

        public GeoFaction SynedrionFaction
        {
            get
            {
                return GetFaction(GameUtl.GameComponent<SharedData>().SynedrionFactionDef, false);
            }
        }

        /// <summary>
        /// AlienFaction and PhoenixFaction are set in LevelCrt by casting the factions found for
        /// AlienFactionDef and PhoenixFactionDef.
        /// </summary>
        public Levels.Factions.GeoAlienFaction AlienFaction { get; private set; }

        public Levels.Factions.GeoPhoenixFaction PhoenixFaction { get; private set; }

        /// <summary>
        /// Filtered lazily, so each enumeration reflects the current Factions list and each def's
        /// UpdateDiplomacyWithFactions flag.
        /// </summary>
        public IEnumerable<GeoFaction> FactionsWithDiplomacy
        {
            get
            {
                return from p in this.Factions
                       where p.Def.UpdateDiplomacyWithFactions
                       select p;
            }
        }

        public Timing Timing { get; private set; }

        /// <summary>
        /// Returns the parent clock assigned in Awake; it stays unset if the game had no
        /// TimeComponent.
        /// </summary>
        public Timing GameTiming
        {
            get
            {
                return this.Timing.ParentTime;
            }
        }

        /// <summary>
        /// Fixed value of -100 reported to the level as this listener's priority.
        /// </summary>
        public int LevelListenerPriority
        {
            get
            {
                return -100;
            }
        }

        public GeoSceneReferences SceneReferences { get; private set; }

        /// <summary>
        /// True only while LevelCrt runs the initial world simulation for a new game.
        /// </summary>
        public bool WorldSetupRunning { get; private set; }

        public AssetsReferencesLoader AssetsLoader { get; private set; }

        /// <summary>
        /// Starts empty and is replaced in OnLevelStart with the MapPlotDefs marked for release
        /// builds; the geo_plots command lists it.
        /// </summary>
        public IList<MapPlotDef> AvailablePlots { get; private set; } = new List<MapPlotDef>();

        public GameDifficultyLevelDef CurrentDifficultyLevel
        {
            get
            {
                return this._currentDifficultyLevel;
            }
            // Assigns first, then raises LevelDifficultyChanged only when the reference differs,
            // so a handler reading CurrentDifficultyLevel sees the new value. Reassigning the same
            // def raises nothing, and a null handler is skipped.
            set
            {
                bool changed = this._currentDifficultyLevel != value;
                this._currentDifficultyLevel = value;
                if (changed)
                {
                    Action<GameDifficultyLevelDef> levelDifficultyChanged = this.LevelDifficultyChanged;
                    if (levelDifficultyChanged == null)
                    {
                        return;
                    }
                    levelDifficultyChanged(value);
                }
            }
        }

        /// <summary>
        /// Created in LevelCrt once factions exist, restored from save data on a loaded game, and
        /// started with Init after the map actors start.
        /// </summary>
        public Geoscape.Entities.DifficultySystem.DynamicDifficultySystem DynamicDifficultySystem { get; private set; }

        /// <summary>
        /// Mission whose tactical battle is pending. It is set before switching to tactical so the
        /// save carries it, read back when the level reloads, and cleared by LevelCrt once handled.
        /// </summary>
        private Geoscape.Entities.GeoMission _missionToComplete { get; set; }

        /// <summary>
        /// Game time since Timing.StartTime; for a new game StartTime is set to the configured
        /// start time rounded up to a whole hour.
        /// </summary>
        public TimeUnit ElaspedTime
        {
            get
            {
                return this.Timing.Now - this.Timing.StartTime;
            }
        }

        public GeoscapeLog Log { get; private set; }

        /// <summary>
        /// Loaded triggers OnLevelLoaded only when it comes straight from Loading. Playing returns
        /// before the final check, so only a move from Playing into another state reaches
        /// OnLevelEnd.
        /// </summary>
        public void OnLevelStateChanged(Level level, Level.State prevState, Level.State state)
        {
            if (state == Level.State.Loading)
            {
                // The level waits on PreloadAssets, with 3000 passed as WaitFor's second argument.
                level.WaitFor(this.PreloadAssets(), 3000);
                return;
            }
            if (state == Level.State.Loaded && prevState == Level.State.Loading)
            {
                this.OnLevelLoaded(level);
                return;
            }
            if (state == Level.State.Playing)
            {
                this.OnLevelStart(level);
                return;
            }
            if (prevState == Level.State.Playing)
            {
                this.OnLevelEnd();
            }
        }

        /// <summary>
        /// Each faction and the event system first snapshot their state into their own
        /// InstanceData, which is then gathered here. Mist, scanner history and Phoenixpedia use
        /// null-conditional access, so a missing component gives null or an empty scanner history.
        /// Tutorial and DynamicDifficultySystem are dereferenced directly and must exist.
        /// </summary>
        public GeoLevelInstanceData RecordInstanceData()
        {
            Global.ForEach(this.Factions, delegate (GeoFaction f)
            {
                f.RecordInstanceData();
            });
            this.EventSystem.RecordInstanceData();
            return new GeoLevelInstanceData
            {
                TimingData = this.Timing.RecordInstanceData(),
                NextTacUnitId = this._nextTacUnitId,
                FactionsInstanceData = (from f in this.Factions
                                        select f.InstanceData).ToList<GeoFactionInstanceData>(),
                TacUnits = this._tacUnits.Values.ToList<Geoscape.Entities.GeoTacUnit>(),
                MissionToComplete = this._missionToComplete,
                EventSystemInstanceData = this.EventSystem.InstanceData,
                CurrentDifficultyLevel = this.CurrentDifficultyLevel,
                DynamicDifficultySystemInstanceData = this.DynamicDifficultySystem.RecordInstanceData(),
                MistData = this.MistRenderComponent?.RecordInstanceData(),
                TutorialInstanceData = this.Tutorial.RecordInstanceData(),
                ScannerHistoryData = this.GeoscapeScannerHistory?.HistoryData ?? new List<Geoscape.Entities.GeoScanner.ScannerHistoryData>(),
                PhoenixpediaData = this.Phoenixpedia?.RecordInstanceData(),
                GeoscapeLog = this.Log
            };
        }

        /// <summary>
        /// Yields nothing and ends immediately, so the Loading wait completes on its first step.
        /// </summary>
        private IEnumerator<NextUpdate> PreloadAssets()
        {
            yield break;
        }

        /// <summary>
        /// Binder fills the Bind-marked fields by type before anything uses them. The globe
        /// collider's position, radius and transform are then passed to GlobeUnits.
        /// </summary>
        private void OnLevelLoaded(Level level)
        {
            Binder.BindFields(this, null);
            this.SceneReferences = GeoSceneReferences.GetFromCurrentScene();
            SphereCollider globeCollider = this.SceneReferences.GlobeCollider;
            GlobeUnits.SetGlobeData(globeCollider.transform.position, globeCollider.radius, globeCollider.transform);
        }

        /// <summary>
        /// The save data attached to the game object decides the path: null means a new game, which
        /// is announced to the save manager before LevelCrt starts. The coroutine handle is kept so
        /// OnLevelEnd can stop it.
        /// </summary>
        private void OnLevelStart(Level level)
        {
            GameUtl.GameComponent<PhoenixGame>().SaveManager.IsSaveLoadEnabled = true;
            this.AvailablePlots = (from plotDef in GameUtl.GameComponent<DefRepository>().GetAllDefs<MapPlotDef>()
                                   where plotDef.IncludeInBuildScenes == MapPlotBuildDirective.Release
                                   select plotDef).ToList<MapPlotDef>();
            // Cast without a check, so the level must be started with GeoscapeGameParams.
            GeoscapeGameParams geoscapeGameParams = (GeoscapeGameParams)level.LevelParams;
            GeoLevelInstanceData instanceData = InstanceDataComponent.GetInstanceData<GeoLevelInstanceData>(base.gameObject);
            if (instanceData == null)
            {
                GameUtl.GameComponent<PhoenixGame>().SaveManager.OnNewGame(geoscapeGameParams);
            }
            this._levelUpdateable = this.GameTiming.Start(this.LevelCrt(geoscapeGameParams, instanceData), null);
        }

        /// <summary>
        /// Stops LevelCrt first so its game-over polling ends and pauses the level clock. It then
        /// uninitialises the log, the difficulty system and the mist, ends every faction, and takes
        /// every map actor out of play, in that order.
        /// </summary>
        private void OnLevelEnd()
        {
            IUpdateable levelUpdateable = this._levelUpdateable;
            if (levelUpdateable != null)
            {
                levelUpdateable.Stop(null);
            }
            if (this.Timing != null)
            {
                this.Timing.Paused = true;
            }
            GeoscapeLog log = this.Log;
            if (log != null)
            {
                log.Uninit();
            }
            this.DynamicDifficultySystem.Uninit();
            MistRendererSystem mistRenderComponent = this.MistRenderComponent;
            if (mistRenderComponent != null)
            {
                mistRenderComponent.Uninit();
            }
            Global.ForEach(this.Factions, delegate (GeoFaction f)
            {
                f.OnLevelEnd();
            });
            foreach (ActorComponent actorComponent in this.Map.FindAllActors())
            {
                actorComponent.OnExitPlay();
            }
        }

        /// <summary>
        /// Telemetry suppression is raised here and lowered again after the Phoenixpedia init,
        /// bracketing setup, so the two calls must stay paired. Mist visibility is set through
        /// SceneReferences, which OnLevelLoaded has already filled.
        /// </summary>
        private IEnumerator<NextUpdate> LevelCrt(GeoscapeGameParams gameParams, GeoLevelInstanceData instanceData)
        {
            AmplitudeWebClient telemetry = AmplitudeWebClient.Instance;
            telemetry.IncSuppressEvents();
            this.SetMistVisibility(false);
            DefRepository defRepo = GameUtl.GameComponent<DefRepository>();
            // Runtime defs of each type in _clearRuntimeDefs, here only TacMissionDef, are cleared
            // before any faction is built.
            Global.ForEach((IList<Type>)_clearRuntimeDefs, (Type type) => defRepo.ClearRuntimeDefs(type, true));
            // The saved clock and difficulty are applied before factions are created; a save with
            // no difficulty uses the shared default.
            if (instanceData != null)
            {
                this.Timing.ProcessInstanceData(instanceData.TimingData);
                this.CurrentDifficultyLevel = (instanceData.CurrentDifficultyLevel ?? GameUtl.GameComponent<SharedData>().DefaultDifficultyLevel);
            }
            // One faction is instantiated per def, in FactionDefs order, and linked back to this
            // level. The named faction properties below use the throwing GetFaction, so each of
            // those defs must be among FactionDefs.
            GeoFactionDef[] factionDefs = this.FactionDefs;
            for (int i = 0; i < factionDefs.Length; i++)
            {
                GeoFaction geoFaction = defRepo.Instantiate<GeoFaction>(factionDefs[i], null, null, null, false);
                this.Factions.Add(geoFaction);
                geoFaction.SetGeoLevel(this);
            }
            this.ViewerFaction = this.GetFaction(this.ViewerFactionDef);
            this.InactiveFaction = this.GetFaction(this.InactiveFactionDef);
            this.EnvironmentFaction = this.GetFaction(this.EnvironmentFactionDef);
            this.NeutralFaction = this.GetFaction(this.NeutralFactionDef);
            this.AlienFaction = (Levels.Factions.GeoAlienFaction)this.GetFaction(this.AlienFactionDef);
            this.PhoenixFaction = (Levels.Factions.GeoPhoenixFaction)this.GetFaction(this.PhoenixFactionDef);
            this.DynamicDifficultySystem = new Geoscape.Entities.DifficultySystem.DynamicDifficultySystem(this);
            this.Tutorial.Init();
            // A new game gets a fresh log, a tutorial flag and a difficulty, then waits one frame
            // before resetting the view and simulating the world.
            if (instanceData == null)
            {
                this.Log = new GeoscapeLog();
                this.Tutorial.TutorialEnabled = (GeoscapeTutorial._debugTutorialEnabled || gameParams.TutorialEnabled);
                // Falls back to the shared default difficulty when the params carry none.
                this.CurrentDifficultyLevel = ((gameParams != null) ? gameParams.Difficulty : null) ?? GameUtl.GameComponent<SharedData>().DefaultDifficultyLevel;
                this.WorldSetupRunning = true;
                yield return NextUpdate.NextFrame;
                this.View.ResetViewState(null);
                // The world is simulated in time slices sized by WorldSetup.TimeSliceSeconds,
                // awaited on the game clock; WorldSetupRunning stays true throughout.
                TimeSlice h = new TimeSlice(this.WorldSetup.TimeSliceSeconds);
                yield return this.GameTiming.Call(this.WorldSetup.SimulateFactions(this, this.SiteMapper.Sites, h), null);
                this.WorldSetupRunning = false;
                // instanceData is always null on this branch, so the mist starts without saved
                // data and is advanced by the initial expansion in hours: 2.5 days gives
                // RoundToInt(60) = 60 hours.
                this.MistRenderComponent.Init(this, (instanceData != null) ? instanceData.MistData : null);
                this.MistRenderComponent.AddHours(Mathf.RoundToInt(this.WorldSetup.InitialMistExpansionDays * 24f));
                this.MistRenderComponent.WaitForDataUpdate();
                // After the simulation the level clock is paused, reset and given a start time
                // equal to the configured game start rounded up to whole hours, with scale 1. For
                // example, 6.25 hours becomes a start of 7 hours.
                this.Timing.Paused = true;
                this.Timing.Reset();
                TimeUnit roundedStartTime = TimeUnit.FromHours((int)Math.Ceiling(GameUtl.GameComponent<PhoenixGame>().Def.GameStartTime.ToTimeSpan().TotalHours));
                this.Timing.StartTime = roundedStartTime;
                this.Timing.StartFixedTime = roundedStartTime;
                this.Timing.Scale = 1f;
            }
            else
            {
                // Only loaded games put every map actor into play here.
                using (IEnumerator<ActorComponent> enumerator = this.Map.FindAllActors().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ActorComponent actorComponent = enumerator.Current;
                        actorComponent.DoEnterPlay();
                    }
                }
                // instanceData is never null on this branch, so the mist is restored from its
                // saved data.
                this.MistRenderComponent.Init(this, (instanceData != null) ? instanceData.MistData : null);
                this.Log = (instanceData.GeoscapeLog ?? new GeoscapeLog());
                this.Tutorial.ProcessInstanceData(instanceData.TutorialInstanceData);
                this.DynamicDifficultySystem.ProcessInstanceData(instanceData.DynamicDifficultySystemInstanceData);
                // Each saved faction record is matched to the live faction with the same
                // PPFactionDef. First throws if a saved faction has no live counterpart, and a
                // later record for the same def replaces an earlier one.
                using (List<GeoFactionInstanceData>.Enumerator factionDataEnumerator = instanceData.FactionsInstanceData.GetEnumerator())
                {
                    while (factionDataEnumerator.MoveNext())
                    {
                        GeoFactionInstanceData factionInstanceData = factionDataEnumerator.Current;
                        (from f in this.Factions
                         where f.Def.PPFactionDef == factionInstanceData.FactionDef
                         select f).First<GeoFaction>().InstanceData = factionInstanceData;
                    }
                }
                // Units are re-registered under their saved ids, and the id counter is restored
                // with them, so new ids continue from the saved count.
                foreach (Geoscape.Entities.GeoTacUnit unit in instanceData.TacUnits)
                {
                    this._tacUnits[unit.Id] = unit;
                }
                this.Timing.Paused = true;
                this._nextTacUnitId = instanceData.NextTacUnitId;
                this.EventSystem.InstanceData = instanceData.EventSystemInstanceData;
                yield return NextUpdate.NextFrame;
            }
            // Both paths meet here. Actors, achievements, difficulty, factions, events and
            // objectives start in this order, and the factions' OnAfterFactionsLevelStart runs
            // only after the event and objective systems have started.
            foreach (Geoscape.Entities.GeoActor geoActor in this.Map.FindAllActors().OfType<Geoscape.Entities.GeoActor>())
            {
                geoActor.OnLevelStart();
            }
            this.AchievmentTracker.OnLevelStart(this, null);
            this.DynamicDifficultySystem.Init();
            Global.ForEach(this.Factions, delegate (GeoFaction f)
            {
                f.OnLevelStart();
            });
            this.EventSystem.OnLevelStart();
            this.FactionObjectiveSystem.OnLevelStart();
            Global.ForEach(this.Factions, delegate (GeoFaction f)
            {
                f.OnAfterFactionsLevelStart();
            });
            this.Tutorial.OnAfterFactionsLevelStart();
            // The tutorial world is set up only for new games with the tutorial enabled.
            if (this.Tutorial.TutorialEnabled && instanceData == null)
            {
                this.Tutorial.SetupTutorialWorld();
            }
            this.GeoscapeScannerHistory.Init(this, (instanceData != null) ? instanceData.ScannerHistoryData : null);
            this.Phoenixpedia.Init((instanceData != null) ? instanceData.PhoenixpediaData : null);
            // Telemetry suppression ends before the log starts.
            telemetry.DecSuppressEvents();
            this.Log.Init(this, this.LogMessagesDef);
            // Only a loaded save can carry a pending mission.
            this._missionToComplete = ((instanceData != null) ? instanceData.MissionToComplete : null);
            TacticalGameResult lastTacticalGameResult = gameParams.LastTacticalGameResult;
            // A pending mission together with a tactical result means a return from tactical. The
            // save manager handles the return first, then the mission is completed with the result
            // and the view opens on the completion screen.
            if (this._missionToComplete != null && lastTacticalGameResult != null)
            {
                PhoenixGame phoenixGame = GameUtl.GameComponent<PhoenixGame>();
                yield return phoenixGame.Timing.Call(phoenixGame.SaveManager.OnGeoscapeLoadedFromTactical(), null);
                TacMissionResult result = lastTacticalGameResult.Result;
                this._missionToComplete.Complete(result);
                this.View.ResetViewState(new UIStateInitial.Params
                {
                    CompletedMission = this._missionToComplete,
                    CompletedMissionResult = result
                });
            }
            else
            {
                // Without a tactical result, a pending optional mission is cancelled and a
                // mandatory one is left as it is. The initial view then opens in initializing
                // mode.
                if (this._missionToComplete != null && !this._missionToComplete.IsMandatoryMission)
                {
                    this._missionToComplete.Cancel();
                }
                this.View.ResetViewState(new UIStateInitial.Params
                {
                    LevelInitializing = true
                });
                // The intro cinematic plays only for a new game, when a cinematic def is set and
                // the params request it.
                if (this.View.IntroCinematicDef != null && instanceData == null && gameParams.PlayIntroCinematic)
                {
                    this.View.ToCutsceneState(this.View.IntroCinematicDef, 0);
                }
                if (!this.Tutorial.IsStepCompleted(GeoscapeTutorialStepType.Geoscape))
                {
                    this.Tutorial.ShowTutorialStep(GeoscapeTutorialStepType.Geoscape, 0);
                }
            }
            // Both are cleared so the pending mission and the tactical result are each consumed
            // only once.
            this._missionToComplete = null;
            gameParams.LastTacticalGameResult = null;
            this.LoadingTips.HideTip();
            // Runs until OnLevelEnd stops the coroutine, checking for game over each time one
            // second of GameTiming has passed.
            while (true)
            {
                this.GameOverCheck();
                yield return NextUpdate.Seconds(1f);
            }
        }

        /// <summary>
        /// Triggers game over in the Alien faction's favour as soon as Phoenix owns no site that is
        /// both a Phoenix base and functioning. Once it has been triggered, every later check
        /// returns at once.
        /// </summary>
        private void GameOverCheck()
        {
            if (this._gameOverTriggered)
            {
                return;
            }
            if (this.PhoenixFaction.Sites.Any((Geoscape.Entities.GeoSite p) => p.Type == GeoSiteType.PhoenixBase && p.State == GeoSiteState.Functioning))
            {
                return;
            }
            this.TriggerGameOver(this.AlienFaction);
        }

        /// <summary>
        /// Only the first call switches the view to the game-over state; later calls, including
        /// those from the periodic check, return early.
        /// </summary>
        public void TriggerGameOver(GeoFaction victoriousFaction)
        {
            if (this._gameOverTriggered)
            {
                return;
            }
            this._gameOverTriggered = true;
            this.View.ToGameOverState(false);
        }

        /// <summary>
        /// When the battle simulator is enabled, the mission is resolved in place and the view
        /// shows the result without leaving Geoscape. Otherwise a loading tip is shown and the
        /// switch to tactical runs as a coroutine.
        /// </summary>
        public void LaunchTacticalGame(Geoscape.Entities.GeoMission mission, PlayTacticalGameLevelResult gameParams)
        {
            TacticalBattleSimulator tacticalBattleSimulator = GameUtl.GameComponent<TacticalBattleSimulator>();
            if (tacticalBattleSimulator.Enabled)
            {
                TacMissionResult result = tacticalBattleSimulator.SimulateMission(mission, gameParams);
                mission.Complete(result);
                this.View.ResetViewState(new UIStateInitial.Params
                {
                    CompletedMission = mission,
                    CompletedMissionResult = result
                });
                return;
            }
            this.LoadingTips.SetTip();
            this.GameTiming.Start(this.LaunchTacticalGameCrt(mission, gameParams), null);
        }

        /// <summary>
        /// Pauses Geoscape and records the mission before saving, so the save contains it as
        /// pending. CallSafe lets a failed save show up in Timing.LastException; the pending
        /// mission is then cleared and the view reset, so play continues on Geoscape. Only after a
        /// successful save does the level finish with the tactical params.
        /// </summary>
        private IEnumerator<NextUpdate> LaunchTacticalGameCrt(Geoscape.Entities.GeoMission mission, PlayTacticalGameLevelResult gameParams)
        {
            this.Timing.Paused = true;
            this.View.ToLoadingState();
            this._missionToComplete = mission;
            PhoenixGame phoenixGame = GameUtl.GameComponent<PhoenixGame>();
            yield return Timing.Current.CallSafe(phoenixGame.SaveGeoscapeGameCrt(), null);
            if (Timing.LastException != null)
            {
                this._missionToComplete = null;
                this.View.ResetViewState(null);
            }
            else
            {
                GameUtl.GameComponent<PhoenixGame>().FinishLevel(gameParams);
            }
            yield break;
        }

        /// <summary>
        /// Matches on the faction's def reference and throws InvalidOperationException if none
        /// matches; if several factions share a def, the first in Factions wins.
        /// </summary>
        public GeoFaction GetFaction(GeoFactionDef factDef)
        {
            GeoFaction geoFaction = this.Factions.FirstOrDefault((GeoFaction f) => f.Def == factDef);
            if (geoFaction == null)
            {
                throw new InvalidOperationException(string.Format("GeoFaction with def {0} is missing in {1}", factDef, "GeoLevelController"));
            }
            return geoFaction;
        }

        /// <summary>
        /// Matches on the shared PPFactionDef; with canFail true, a miss returns null instead of
        /// throwing.
        /// </summary>
        public GeoFaction GetFaction(PPFactionDef factDef, bool canFail = false)
        {
            GeoFaction geoFaction = this.Factions.FirstOrDefault((GeoFaction f) => f.Def.PPFactionDef == factDef);
            if (geoFaction == null && !canFail)
            {
                throw new InvalidOperationException(string.Format("GeoFaction with PPDef {0} is missing in {1}", factDef, "GeoLevelController"));
            }
            return geoFaction;
        }

        /// <summary>
        /// Collects equipment from every faction that has a Manufacture. With
        /// onlyDiscoveredFactions true, factions Phoenix has not discovered are skipped. Items
        /// found in several factions are added once per faction.
        /// </summary>
        public List<TacticalItemDef> GetAvailableFactionEquipment(bool onlyDiscoveredFactions)
        {
            List<TacticalItemDef> factionEquipment = new List<TacticalItemDef>();
            foreach (GeoFaction geoFaction in from t in this.Factions
                                              where t.Manufacture != null && (!onlyDiscoveredFactions || this.PhoenixFaction.IsFactionDiscovered(t.Def))
                                              select t)
            {
                factionEquipment.AddRange(geoFaction.Manufacture.GetEquipment());
            }
            return factionEquipment;
        }

        /// <summary>
        /// Hands out the current counter value and then increments it, so the first unit gets id 1.
        /// The counter is saved and restored with the instance data.
        /// </summary>
        private GeoTacUnitId CreateTacUnitId()
        {
            GeoTacUnitId result = new GeoTacUnitId(this._nextTacUnitId);
            this._nextTacUnitId++;
            return result;
        }

        /// <summary>
        /// Uses its own counter, also starting at 1 and incremented after each call.
        /// </summary>
        public Core.GeoUnitId CreateGeoUnitId()
        {
            Core.GeoUnitId result = new Core.GeoUnitId(this._nextGeoUnitId);
            this._nextGeoUnitId++;
            return result;
        }

        /// <summary>
        /// A missing id logs an error and returns null instead of throwing.
        /// </summary>
        public Geoscape.Entities.GeoTacUnit GetTacUnitById(GeoTacUnitId id)
        {
            Geoscape.Entities.GeoTacUnit result;
            if (!this._tacUnits.TryGetValue(id, out result))
            {
                Debug.LogError(string.Format("Cannot find GeoTacUnit with id {0}!", id), this);
            }
            return result;
        }

        /// <summary>
        /// Only removes the unit from the registry.
        /// </summary>
        public void DestroyTacUnit(Geoscape.Entities.GeoTacUnit unit)
        {
            this._tacUnits.Remove(unit.Id);
        }

        /// <summary>
        /// The temporary units are copied to an array first, because removing entries from the
        /// dictionary while enumerating its Values would throw.
        /// </summary>
        public void DestroyTemporaryTacUnits()
        {
            foreach (Geoscape.Entities.GeoTacUnit unit in (from u in this._tacUnits.Values
                                                           where u.TemporaryUnit
                                                           select u).ToArray<Geoscape.Entities.GeoTacUnit>())
            {
                this.DestroyTacUnit(unit);
            }
        }

        /// <summary>
        /// Checks the character's own faction first, then the others, and returns null if no
        /// faction lists the character.
        /// </summary>
        public GeoFaction GetCharacterOwner(Geoscape.Entities.GeoCharacter character)
        {
            if (character.Faction.Characters.Contains(character))
            {
                return character.Faction;
            }
            foreach (GeoFaction geoFaction in this.Factions)
            {
                if (geoFaction != character.Faction && geoFaction.Characters.Contains(character))
                {
                    return geoFaction;
                }
            }
            return null;
        }

        /// <summary>
        /// A character is detached from whichever faction lists it and stays registered under its
        /// id. A mutation class is turned into a new monster character with a fresh id, and any
        /// other unit is returned unchanged.
        /// </summary>
        public Geoscape.Entities.GeoTacUnit PrepareCaptureUnit(Geoscape.Entities.GeoTacUnit unit)
        {
            Geoscape.Entities.GeoCharacter geoCharacter = unit as Geoscape.Entities.GeoCharacter;
            if (geoCharacter != null)
            {
                GeoFaction characterOwner = this.GetCharacterOwner(geoCharacter);
                if (characterOwner != null)
                {
                    characterOwner.RemoveCharacter(geoCharacter);
                }
                this._tacUnits[unit.Id] = geoCharacter;
                return unit;
            }
            Geoscape.Entities.GeoAlienMutationClass geoAlienMutationClass = unit as Geoscape.Entities.GeoAlienMutationClass;
            if (geoAlienMutationClass == null)
            {
                return unit;
            }
            return this.CreateMonsterCharacter(geoAlienMutationClass, unit.Faction);
        }

        /// <summary>
        /// Registers a plain unit built from the monster class, with the class's deployment cost
        /// passed to the constructor.
        /// </summary>
        public Geoscape.Entities.GeoTacUnit CreateMonsterUnit(AlienMonsterClassDef classDef, GeoFaction faction)
        {
            Geoscape.Entities.GeoTacUnit geoTacUnit = new Geoscape.Entities.GeoTacUnit(this.CreateTacUnitId(), classDef, faction, classDef.GetDeploymentCost());
            this._tacUnits[geoTacUnit.Id] = geoTacUnit;
            return geoTacUnit;
        }

        /// <summary>
        /// Dispatches on the def's runtime type. Characters get their class specialization,
        /// mutation classes a random mutation, and monster classes a plain unit; any other def type
        /// throws. The mutation path returns null when no mutation is generated.
        /// </summary>
        public Geoscape.Entities.GeoTacUnit CreateTacUnit(TacUnitClassDef classDef, GeoFaction faction)
        {
            CharacterClassDef characterClassDef = classDef as CharacterClassDef;
            if (characterClassDef != null)
            {
                return this.CreateCharacter(characterClassDef, faction, null, true, null);
            }
            AlienMutationClassDef alienMutationClassDef = classDef as AlienMutationClassDef;
            if (alienMutationClassDef != null)
            {
                return this.CreateRandomAlienMutationClass(alienMutationClassDef, faction, null);
            }
            AlienMonsterClassDef alienMonsterClassDef = classDef as AlienMonsterClassDef;
            if (alienMonsterClassDef != null)
            {
                return this.CreateMonsterUnit(alienMonsterClassDef, faction);
            }
            throw new Exception(string.Format("Invalid TacUnitClassDef type: {0}", classDef.GetType()));
        }

        /// <summary>
        /// Mutation classes are first rolled into a random mutation and then wrapped as a monster
        /// character, which uses two tac unit ids. Any other non-character def throws
        /// InvalidOperationException.
        /// </summary>
        public Geoscape.Entities.GeoCharacter CreateCharacterFromClass(TacUnitClassDef classDef, GeoFaction faction)
        {
            CharacterClassDef characterClassDef = classDef as CharacterClassDef;
            if (characterClassDef != null)
            {
                return this.CreateCharacter(characterClassDef, faction, null, true, null);
            }
            AlienMutationClassDef alienMutationClassDef = classDef as AlienMutationClassDef;
            if (alienMutationClassDef == null)
            {
                throw new InvalidOperationException(string.Format("Invalid class type to create {0} from : {1}", "GeoTacUnit", classDef.GetType()));
            }
            Geoscape.Entities.GeoAlienMutationClass mutation = this.CreateRandomAlienMutationClass(alienMutationClassDef, faction, null);
            return this.CreateMonsterCharacter(mutation, faction);
        }

        /// <summary>
        /// Registers the new character under a fresh id.
        /// </summary>
        public Geoscape.Entities.GeoCharacter CreateMonsterCharacter(Geoscape.Entities.GeoAlienMutationClass mutation, GeoFaction faction)
        {
            Geoscape.Entities.GeoCharacter geoCharacter = Geoscape.Entities.GeoCharacter.CreateCharacter(this.CreateTacUnitId(), mutation, faction, false);
            this._tacUnits[geoCharacter.Id] = geoCharacter;
            return geoCharacter;
        }

        /// <summary>
        /// Generates a soldier identity for human classes and a vehicle identity for other classes
        /// when none is given. Progression is added only when the class has a LevelProgressionDef
        /// and a specialization is known, passed in or taken from the class. Fatigue is added only
        /// for human classes with base stats, and the character is registered before it is
        /// returned.
        /// </summary>
        public Geoscape.Entities.GeoCharacter CreateCharacter(CharacterClassDef classDef, GeoFaction faction, SpecializationDef specialization, CharacterIdentity identity = null, CharacterGenerationParams generationParams = null)
        {
            bool isHuman = classDef.IsHuman;
            if (identity == null)
            {
                if (isHuman)
                {
                    identity = this.CharacterGenerator.GenerateRandomSoldierIdentity(faction, default(RandomIdentityOptions));
                }
                else
                {
                    identity = this.CharacterGenerator.GenerateRandomVehicleIdentity(faction, classDef);
                }
            }
            SpecializationDef characterSpecialization = specialization ?? classDef.Specialization;
            Geoscape.Entities.GeoCharacter geoCharacter = Geoscape.Entities.GeoCharacter.CreateCharacter(this.CreateTacUnitId(), classDef, identity, faction, generationParams);
            if (classDef.LevelProgressionDef != null && characterSpecialization != null)
            {
                geoCharacter.AddProgression(new CharacterProgression(characterSpecialization, classDef.LevelProgressionDef, classDef.BaseStats, generationParams));
            }
            if (classDef.IsHuman && classDef.BaseStats != null)
            {
                geoCharacter.AddFaitgue(new CharacterFatigue(classDef.BaseStats));
            }
            this._tacUnits[geoCharacter.Id] = geoCharacter;
            return geoCharacter;
        }

        /// <summary>
        /// Forwards to the overload above, passing classDef.Specialization as the specialization
        /// when addProgression is true and null otherwise.
        /// </summary>
        public Geoscape.Entities.GeoCharacter CreateCharacter(CharacterClassDef classDef, GeoFaction faction, CharacterIdentity identity, bool addProgression = true, CharacterGenerationParams generationParams = null)
        {
            return this.CreateCharacter(classDef, faction, (addProgression ? classDef.Specialization : null), identity, generationParams);
        }

        /// <summary>
        /// The id is consumed even when generation returns null; only a generated mutation is
        /// registered.
        /// </summary>
        public Geoscape.Entities.GeoAlienMutationClass CreateRandomAlienMutationClass(AlienMutationClassDef mutationClass, GeoFaction faction, IEnumerable<Geoscape.Entities.GeoAlienMutationClass> skipMutations = null)
        {
            Geoscape.Entities.GeoAlienMutationClass geoAlienMutationClass = Geoscape.Entities.GeoAlienMutationClass.GenerateRandomFromMutationClass(this.CreateTacUnitId(), mutationClass, faction, skipMutations);
            if (geoAlienMutationClass == null)
            {
                return null;
            }
            this._tacUnits[geoAlienMutationClass.Id] = geoAlienMutationClass;
            return geoAlienMutationClass;
        }

        /// <summary>
        /// Refreshes the visuals of every site in Map.AllSites.
        /// </summary>
        public void RefreshActiveSites()
        {
            foreach (Geoscape.Entities.GeoSite geoSite in this.Map.AllSites)
            {
                geoSite.RefreshVisuals();
            }
        }

        /// <summary>
        /// While the console flag _awlaysShowMist is set, the mist object stays active whatever
        /// isVisible says. This relies on SceneReferences, which is set in OnLevelLoaded.
        /// </summary>
        public void SetMistVisibility(bool isVisible)
        {
            bool showMist = this._awlaysShowMist || isVisible;
            this.SceneReferences.Mist.gameObject.SetActive(showMist);
        }

        /// <summary>
        /// Passes fov to every site so each can update its visuals.
        /// </summary>
        public void UpdateForFov(float fov)
        {
            foreach (Geoscape.Entities.GeoSite geoSite in this.Map.AllSites)
            {
                geoSite.UpdateVisualsForFoV(fov);
            }
        }

        /// <summary>
        /// Stamina cost settings with defaults of 1 per turn, a minimum of 0 and a maximum of 10.
        /// </summary>
        public int StaminaCostPerTurn = 1;

        public int StaminaCostMin;

        public int StaminaCostMax = 10;

        /// <summary>
        /// Filled by LevelCrt in FactionDefs order; the field is readonly, but the list itself can
        /// still change.
        /// </summary>
        public readonly IList<GeoFaction> Factions = new List<GeoFaction>();

        public GeoFactionDef ViewerFactionDef;

        public GeoFactionDef InactiveFactionDef;

        public GeoFactionDef NeutralFactionDef;

        public Levels.Factions.GeoAlienFactionDef AlienFactionDef;

        public Levels.Factions.GeoPhoenixFactionDef PhoenixFactionDef;

        public GeoFactionDef EnvironmentFactionDef;

        /// <summary>
        /// Every def named by the fields above must appear here, since LevelCrt resolves them with
        /// the throwing GetFaction.
        /// </summary>
        public GeoFactionDef[] FactionDefs;

        public TacMissionTypeDef[] AvailableMissionTypes;

        public Geoscape.Entities.Sites.GeoSitesMapper SiteMapper;

        private int _nextTacUnitId = 1;

        /// <summary>
        /// Bind-marked fields are filled by type in OnLevelLoaded, so they are null before the
        /// level has loaded.
        /// </summary>
        [HideInInspector]
        [Bind(BindByType = true)]
        public GeoInitialWorldSetup WorldSetup;

        [HideInInspector]
        [Bind(BindByType = true)]
        public GeoMap Map;

        [HideInInspector]
        [Bind(BindByType = true)]
        public Geoscape.View.GeoscapeView View;

        [HideInInspector]
        [Bind(BindByType = true)]
        public Events.GeoscapeEventSystem EventSystem;

        [HideInInspector]
        [Bind(BindByType = true)]
        public GeoscapeFactionObjectiveSystem FactionObjectiveSystem;

        private int _nextGeoUnitId = 1;

        [HideInInspector]
        [Bind(BindByType = true)]
        public MistRendererSystem MistRenderComponent;

        [HideInInspector]
        [Bind(BindByType = true)]
        public GeoscapeScannerHistory GeoscapeScannerHistory;

        [HideInInspector]
        [Bind(BindByType = true)]
        public GeoPhoenixpedia Phoenixpedia;

        [HideInInspector]
        public LoadingTipsController LoadingTips;

        [HideInInspector]
        [Bind(BindByType = true)]
        public FactionCharacterGenerator CharacterGenerator;

        [HideInInspector]
        [Bind(BindByType = true)]
        public GeoAchievementTracker AchievmentTracker;

        /// <summary>
        /// Registry of tactical units by id. The creation methods add to it, DestroyTacUnit removes
        /// from it, and its values are saved with the level.
        /// </summary>
        private readonly Dictionary<GeoTacUnitId, Geoscape.Entities.GeoTacUnit> _tacUnits = new Dictionary<GeoTacUnitId, Geoscape.Entities.GeoTacUnit>();

        [HideInInspector]
        [Bind(BindByType = true)]
        public GeoscapeTutorial Tutorial;

        /// <summary>
        /// Raised by the CurrentDifficultyLevel setter after the value has changed.
        /// </summary>
        public Action<GameDifficultyLevelDef> LevelDifficultyChanged;

        private GameDifficultyLevelDef _currentDifficultyLevel;

        private IUpdateable _levelUpdateable;

        /// <summary>
        /// Console-toggled flag that keeps the mist visible in SetMistVisibility.
        /// </summary>
        private bool _awlaysShowMist;

        public GeoscapeLogMessagesDef LogMessagesDef;

        /// <summary>
        /// Set once by TriggerGameOver so game over fires only once per level.
        /// </summary>
        private bool _gameOverTriggered;

        /// <summary>
        /// Def types whose runtime instances are cleared at the start of LevelCrt.
        /// </summary>
        private static readonly Type[] _clearRuntimeDefs = new Type[]
        {
            typeof(TacMissionDef)
        };

        /// <summary>
        /// Lists plots ordered by name, with their mission tags; AvailablePlots is empty until
        /// OnLevelStart has filled it.
        /// </summary>
        [ConsoleCommand(Command = "geo_plots", Description = "Get all plots for missions")]
        public static void GetPlots(IConsole console)
        {
            foreach (MapPlotDef mapPlotDef in from p in GeoLevelController._ConsoleGetLevelController().AvailablePlots
                                              orderby p.name
                                              select p)
            {
                console.WriteLine("'" + mapPlotDef.name + "' has mission tags '" + string.Join<MissionTagDef>(", ", mapPlotDef.MissionTags) + "'", Array.Empty<object>());
            }
        }

        /// <summary>
        /// The console value is multiplied by 300, so geo_speed 2 sets a timing scale of 600.
        /// </summary>
        [ConsoleCommand(Command = "geo_speed", Description = "Set speed of the geoscape")]
        public static void SetSpeed(IConsole console, float scale)
        {
            GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
            geoLevelController.Timing.Scale = scale * 300f;
        }

        /// <summary>
        /// For each GeoSiteType, prints how many sites in Map.SitesByType are active, then prints
        /// the count of active sites per faction.
        /// </summary>
        [ConsoleCommand(Command = "geo_stats", Description = "Print various stats for the current level")]
        public static void PrintStats(IConsole console)
        {
            GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
            console.WriteLine("Sites:", Array.Empty<object>());
            foreach (string value in Enum.GetNames(typeof(GeoSiteType)))
            {
                GeoSiteType key = (GeoSiteType)Enum.Parse(typeof(GeoSiteType), value);
                console.WriteLine(string.Format("{0}: {1}", value, geoLevelController.Map.SitesByType[key].Count((Geoscape.Entities.GeoSite p) => p.IsActiveSite)), Array.Empty<object>());
            }
            foreach (GeoFaction geoFaction in geoLevelController.Factions)
            {
                console.WriteLine(string.Format("{0}: {1}", geoFaction, geoFaction.Sites.Count((Geoscape.Entities.GeoSite p) => p.IsActiveSite)), Array.Empty<object>());
            }
        }

        /// <summary>
        /// Flips the always-show flag and applies it; turning it off hides the mist until something
        /// calls SetMistVisibility(true).
        /// </summary>
        [ConsoleCommand(Command = "geo_mist", Description = "Toggle showing mist")]
        public static void SetMistVibile(IConsole console)
        {
            GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
            geoLevelController._awlaysShowMist = !geoLevelController._awlaysShowMist;
            geoLevelController.SetMistVisibility(geoLevelController._awlaysShowMist);
        }

        /// <summary>
        /// Builds one pack with 10000 of every ResourceType and gives it to the viewer faction,
        /// tagged as a cheat operation.
        /// </summary>
        [ConsoleCommand(Command = "show_me_the_money", Description = "You know what this is")]
        public static void GiveResources(IConsole console)
        {
            GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
            ResourcePack resourcePack = new ResourcePack();
            foreach (object resourceValue in Enum.GetValues(typeof(ResourceType)))
            {
                resourcePack.Add(new ResourceUnit((ResourceType)resourceValue, 10000f));
            }
            geoLevelController.ViewerFaction.Wallet.Give(resourcePack, OperationReason.Cheat);
            console.WriteLine("Cheat enabled!", Array.Empty<object>());
        }

        /// <summary>
        /// With a parameter, the first VehicleItemDef whose name starts with it supplies its
        /// ComponentSetDef, falling back to the first ComponentSetDef with such a name; no match
        /// throws. Without a parameter, the faction's starting vehicle is used. The aircraft is
        /// created at the viewer faction's first site, so First throws if the faction has none.
        /// </summary>
        [ConsoleCommand(Command = "spawn_aircraft", Description = "Creates new aircraft in Geoscape")]
        public static void SpawnNewAircraft(IConsole console, params string[] paramters)
        {
            GeoFaction viewerFaction = GeoLevelController._ConsoleGetLevelController().ViewerFaction;
            string aircraftParam = paramters.FirstOrDefault<string>();
            ComponentSetDef componentSetDef = null;
            if (!string.IsNullOrEmpty(aircraftParam))
            {
                DefRepository defRepository = GameUtl.GameComponent<DefRepository>();
                componentSetDef = (from p in defRepository.GetAllDefs<VehicleItemDef>()
                                   where p.name.StartsWith(aircraftParam)
                                   select p).FirstOrDefault<VehicleItemDef>()?.ComponentSetDef;
                if (componentSetDef == null)
                {
                    componentSetDef = defRepository.GetAllDefs<ComponentSetDef>().FirstOrDefault((ComponentSetDef p) => p.name.StartsWith(aircraftParam));
                }
                if (componentSetDef == null)
                {
                    throw new ConsoleCommandException("No aircraft found for param '" + aircraftParam + "'");
                }
            }
            componentSetDef = (componentSetDef ?? viewerFaction.Def.StartingVehicle);
            viewerFaction.CreateVehicle(viewerFaction.Sites.First<Geoscape.Entities.GeoSite>(), componentSetDef);
        }

        /// <summary>
        /// Matches factions by short name. After the switch, every site and vehicle refreshes its
        /// visibility, the view is rewired to the new faction, and the faction's first vehicle is
        /// selected, or null if it has none.
        /// </summary>
        [ConsoleCommand(Command = "geo_viewer", Description = "Set a faction as viewer faction")]
        public static void SetViewerFaction(IConsole console, string factionName)
        {
            GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
            GeoFaction geoFaction = geoLevelController.Factions.FirstOrDefault((GeoFaction p) => p.Def.PPFactionDef.MatchesShortName(factionName));
            if (geoFaction == null)
            {
                console.WriteLine("Invalid faction '" + factionName + "'!", Array.Empty<object>());
                return;
            }
            geoLevelController.ViewerFaction = geoFaction;
            foreach (Geoscape.Entities.GeoSite geoSite in geoLevelController.Map.AllSites)
            {
                geoSite.RefreshVisuals();
            }
            foreach (Geoscape.Entities.GeoVehicle geoVehicle in geoLevelController.Map.Vehicles)
            {
                geoVehicle.RefreshVisibility();
            }
            geoLevelController.View.SetViewerFactionWiring(geoLevelController.ViewerFaction);
            Geoscape.Entities.GeoVehicle actor = geoFaction.Vehicles.FirstOrDefault<Geoscape.Entities.GeoVehicle>();
            geoLevelController.View.SetSelectedActor(actor, SelectActorCameraChaseMode.DontDoCameraChase);
            geoLevelController.View.ResetViewState(new UIStateInitial.Params());
        }

        [ConsoleCommand(Command = "credits", Description = "Shows credits screen")]
        public static void ShowCredits(IConsole console)
        {
            GeoLevelController._ConsoleGetLevelController().View.ToCreditsState();
        }

        /// <summary>
        /// Throws ConsoleCommandException when the current level has no GeoLevelController, so
        /// every command above fails with that message outside Geoscape.
        /// </summary>
        public static GeoLevelController _ConsoleGetLevelController()
        {
            GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            if (levelController == null)
            {
                throw new ConsoleCommandException("This command can only be used in geoscape!");
            }
            return levelController;
        }

        /// <summary>
        /// Carries over only the tutorial flag and the difficulty; a missing Tutorial counts as
        /// tutorial disabled.
        /// </summary>
        public ILevelParams GetRestartLevelParams()
        {
            return new GeoscapeGameParams
            {
                TutorialEnabled = this.Tutorial?.TutorialEnabled ?? false,
                Difficulty = this.CurrentDifficultyLevel
            };
        }
    }
}
