/*
 * Runs one tactical level: it builds the navigation mesh, loads the mission and its assets and
 * creates the factions in turn order, then plays faction turns until the game ends. The level
 * calls OnLevelStateChanged with the level state. Loading queues PostProcessMap and BeforePlaying,
 * Playing queues OnLevelStart, and leaving Playing runs OnLevelEnd. Actors and abilities report to
 * the controller's relay methods, which raise matching events for listeners. The shooting
 * coroutines (overwatch, return fire, weapon fire) slow chosen actors with timing scales and
 * release those scales through OnStop handlers, so the release also happens when a sequence is
 * stopped early. The controller also records and restores save data, builds the cached mission
 * result and provides the win, lose and endgame console commands.
 */
using Base;
using Base.Assets;
using Base.Build;
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Animations;
using Base.Input;
using Base.Levels;
using Base.Levels.Nav;
using Base.Utils;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.Achievements;
using PhoenixPoint.Tactical.Assets;
using PhoenixPoint.Tactical.Cameras;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using PhoenixPoint.Tactical.Levels.GameOverConditions;
using PhoenixPoint.Tactical.Levels.Missions;
using PhoenixPoint.Tactical.Levels.Mist;
using PhoenixPoint.Tactical.Levels.Objectives;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using PhoenixPoint.Tactical.Levels.TacticalLevelLights;
using PhoenixPoint.Tactical.Telemetry;
using PhoenixPoint.Tactical.UI;
using PhoenixPoint.Tactical.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels
{
    /// <summary>
    /// Unity runs this component's callbacks, such as Awake and LateUpdate, before those of scripts
    /// with the default execution order of zero. That way the references gathered in Awake exist
    /// before other level components run.
    /// </summary>
    [DefaultExecutionOrder(-50)]
    public class TacticalLevelController : MonoBehaviour, TimeSource, ILevelStateListener, IDebugInfoWriter
    {
        /// <summary>
        /// Queued by OnLevelStateChanged when the level enters Playing. It runs after BeforePlaying
        /// has created the mission and factions, which it depends on. The work before the first
        /// yield sets up actors, map hooks, factions and objectives. The work after one frame
        /// writes debug info and starts the turn loop.
        /// </summary>
        private IEnumerator<NextUpdate> OnLevelStart(Level level)
        {
            this.LightsManager.OnLevelStart(this);
            this.SituationCache = new TacSituationCache(this);
            // The viewer is set to the first player-controlled faction. With no such faction,
            // FirstOrDefault yields null and null is passed on.
            TacticalFaction faction = this.Factions.FirstOrDefault((TacticalFaction f) => f.IsControlledByPlayer);
            this.View.SetViewerTacticalFaction(faction);
            this.Map.FindAllActors().ForEach(delegate (ActorComponent actor)
            {
                // Each actor already placed on the map enters play before factions start, so
                // faction and mission start code can see live actors.
                actor.DoEnterPlay();
            });
            // Map updates now run OnMapUpdate, which makes unsupported actors fall. OnLevelEnd
            // removes the handler by passing a delegate built from the same method on this
            // instance.
            this.Map.AddMapUpdateHandler(new TacticalMap.MapUpdateHandler(this.OnMapUpdate));
            this.ValidateWaypoints();
            MapPlot mapPlot = MapPlot.FindInScene();
            this.TacMission.OnLevelStart();
            // IsGameOver is cleared before factions start, because NextTurnCrt keeps looping only
            // while this flag is false.
            this.IsGameOver = false;
            this.Factions.ForEach(delegate (TacticalFaction f)
            {
                f.OnLevelStart();
            });
            // Objectives are set up by the mission type after every faction's OnLevelStart, so
            // each faction exists and is started when its objectives are attached.
            this.TacMissionDef.MissionData.MissionType.SetupFactionObjectives(this);
            // A fresh GameOverCondition component is added on each level start. OnLevelEnd shuts
            // it down but does not remove it.
            this.GameOverCondition = base.gameObject.AddComponent<GameOverCondition>();
            this.GameOverCondition.Init(null, this.Repo);
            // Waiting one frame lets components started this frame settle before the debug dump
            // and before the first turn begins.
            yield return NextUpdate.NextFrame;
            StringWriter sw = new StringWriter();
            this.WriteDebugInfo(sw, "");
            Debug.Log(sw.ToString());
            this.Achievements.OnLevelStart(this);
            // Starting the turn loop stores its handle in _nextTurnUpdateable. From here
            // TurnIsPlaying is true and IsLoadingSavedGame becomes false.
            this._nextTurnUpdateable = this.Timing.Start(this.NextTurnCrt(), null);
            AmplitudeWebClient amplitude = AmplitudeWebClient.Instance;
            // The analytics client is told of the start only when it is enabled, and it is told
            // whether the level came from a save and which mission runs.
            if (amplitude.Enabled)
            {
                string missionId = this.TacMission.TacMissionDef.MissionData.MissionId.ToString();
                amplitude.OnTacticalLevelStarted(this.IsFromSaveGame, missionId);
            }
            yield break;
        }

        public PhoenixPoint.Tactical.Achievements.TacAchievementTracker Achievements { get; private set; }

        public Level Level { get; private set; }

        public TacticalMap Map { get; private set; }

        public TacticalVoxelMatrix VoxelMatrix { get; private set; }

        public LevelLightsManager LightsManager { get; private set; }

        public AssetsReferencesLoader AssetsLoader { get; private set; }

        public SharedData SharedData { get; private set; }

        public TacticalView View { get; private set; }

        /// <summary>
        /// Returns one shared request object that is reset and refilled on each call, so a caller
        /// must finish with the previous request before asking again. The object is created on
        /// first use from that actor's navigation component. Every later call reuses it, whichever
        /// actor asks.
        /// </summary>
        public TacticalPathRequest GetAiPathRequest(TacticalActor actor, float maxPathLength)
        {
            if (this._pathRequest == null)
            {
                this._pathRequest = (TacticalPathRequest)actor.NavigationComponent.CreatePathRequest();
            }
            this._pathRequest.Clear();
            this._pathRequest.Actor = actor;
            this._pathRequest.NavAreas = actor.NavigationComponent.NavAreas;
            // Source and destination are zeroed and A* is off. The caller is expected to set
            // Src/Dst or use the request in a way that does not need them, before sending it.
            this._pathRequest.Src = Vector3.zero;
            this._pathRequest.Dst = Vector3.zero;
            this._pathRequest.UseAStar = false;
            this._pathRequest.MaxPathLength = maxPathLength;
            this._pathRequest.DestinationRadius = 0f;
            this._pathRequest.PositionsInRadiusFilter = null;
            // Both post-processing steps are switched off for AI requests. MaxPathLength and the
            // actor's nav areas are the only limits set here.
            this._pathRequest.NavigationSettings.NavMeshPostProcess = false;
            this._pathRequest.NavigationSettings.PathRequestPostProcess = false;
            return this._pathRequest;
        }

        /// <summary>
        /// This is a direct cast of the level's parameters. If the level carries a params object of
        /// another type, reading this property throws InvalidCastException.
        /// </summary>
        public TacticalGameParams TacticalGameParams
        {
            get
            {
                return (TacticalGameParams)this.Level.LevelParams;
            }
        }

        public GameOverCondition GameOverCondition { get; private set; }

        public bool IsGameOver { get; private set; }

        /// <summary>
        /// Returns null while no factions exist, for example before CreateFactions or after
        /// OnLevelEnd clears the list. Otherwise it returns the faction at _currentFactionIndex,
        /// which NextTurnCrt advances and ProcessInstanceData restores.
        /// </summary>
        public TacticalFaction CurrentFaction
        {
            get
            {
                if (this.Factions.Count <= 0)
                {
                    return null;
                }
                return this.Factions[this._currentFactionIndex];
            }
        }

        /// <summary>
        /// Set by NextTurnCrt to the first faction that actually plays a turn, meaning the first
        /// that has alive or undeployed actors. It is never reset afterwards.
        /// </summary>
        public TacticalFaction FirstFaction { get; private set; }

        /// <summary>
        /// The parent of this controller's own Timing, set in Awake from the game's TimeComponent.
        /// It is null when that component was missing.
        /// </summary>
        public Timing GameTiming
        {
            get
            {
                return this.Timing.ParentTime;
            }
        }

        public TacMissionDef TacMissionDef { get; protected set; }

        public TacMission TacMission { get; protected set; }

        /// <summary>
        /// Each GetTacticalFaction overload returns the first faction matching its key, or null
        /// when none matches. The other overloads compare the PPFaction object, the
        /// TacticalFactionDef or the participant kind in the same way.
        /// </summary>
        public TacticalFaction GetTacticalFaction(PPFactionDef factionDef)
        {
            return this.Factions.FirstOrDefault((TacticalFaction f) => f.Faction.FactionDef == factionDef);
        }

        public TacticalFaction GetTacticalFaction(PPFaction faction)
        {
            return this.Factions.FirstOrDefault((TacticalFaction f) => f.Faction == faction);
        }

        public TacticalFaction GetTacticalFaction(TacticalFactionDef faction)
        {
            return this.Factions.FirstOrDefault((TacticalFaction f) => f.TacticalFactionDef == faction);
        }

        public TacticalFaction GetTacticalFaction(TacMissionParticipant participant)
        {
            return this.Factions.FirstOrDefault((TacticalFaction f) => f.ParticipantKind == participant);
        }

        /// <summary>
        /// Gathers references from this level object and from the game object. Everything else in
        /// the class reads these properties, so they must be filled before OnLevelStateChanged
        /// starts any coroutine.
        /// </summary>
        private void Awake()
        {
            this.SharedData = GameUtl.Game().GetComponent<SharedData>();
            this.Level = base.GetComponent<Level>();
            this.Map = base.GetComponent<TacticalMap>();
            this.VoxelMatrix = base.GetComponent<TacticalVoxelMatrix>();
            this.View = base.GetComponent<TacticalView>();
            this.LightsManager = base.GetComponent<LevelLightsManager>();
            this.Repo = GameUtl.Game().GetComponent<DefRepository>();
            this.LoadingTips = base.GetComponent<LoadingTipsController>();
            this.AssetsLoader = new AssetsReferencesLoader();
            // The asset loader is limited to the tactical search types. PreloadItems then only
            // walks references of those types when it loads roots.
            this.AssetsLoader.SetAllowedTypes(TacticalAssetsUtils.SearchedTypes);
            TimeComponent timeComponent = GameUtl.Game().GetComponent<TimeComponent>();
            // When the game has a TimeComponent, this level's Timing is chained under the game
            // timing. Otherwise Timing runs without a parent.
            if (timeComponent != null)
            {
                this.Timing.ParentTime = timeComponent.Timing;
            }
        }

        /// <summary>
        /// Releases the asset loader created in Awake when Unity destroys this component.
        /// </summary>
        private void OnDestroy()
        {
            this.AssetsLoader.Dispose();
        }

        /// <summary>
        /// The level uses this priority to order state listeners. The value returned here is a
        /// fixed -100.
        /// </summary>
        public int LevelListenerPriority
        {
            get
            {
                return -100;
            }
        }

        /// <summary>
        /// Translates level state changes into work. Loading queues the map and mission setup
        /// coroutines with the given wait priorities. Playing hides the loading tip and queues
        /// OnLevelStart. Any change away from Playing shows a tip and tears the level down. Other
        /// transitions do nothing.
        /// </summary>
        public void OnLevelStateChanged(Level level, Level.State prevState, Level.State state)
        {
            if (state == Level.State.Loading)
            {
                level.WaitFor(this.PostProcessMap(), -1470);
                level.WaitFor(this.BeforePlaying(), -600);
                return;
            }
            if (state == Level.State.Playing)
            {
                this.LoadingTips.HideTip();
                level.WaitFor(this.OnLevelStart(level), -600);
                return;
            }
            if (prevState == Level.State.Playing)
            {
                this.LoadingTips.SetTip();
                this.OnLevelEnd();
                return;
            }
        }

        /// <summary>
        /// Builds the navigation mesh from pre-generated scene data. If a SceneDataComponent
        /// exists, its data is used. Otherwise the data is gathered from each parcel under the
        /// navigable root. The method then waits frame by frame until the nav mesh update
        /// completes.
        /// </summary>
        private IEnumerator<NextUpdate> InitMap()
        {
            this.Map.InitMap();
            this.Map.INavMesh.SetBounds(this.Map.Bounds);
            // crc is filled by GetSceneDataAndRemoveObsolete through ref. It is later handed to
            // ReplaceSceneData when new data has to be written back.
            uint crc = 0U;
            Bounds checkBounds = this.Map.Bounds;
            SceneDataComponent sceneData = SceneDataComponent.FindInScene();
            List<NavMeshSceneDataSource> sceneDataSources;
            if (sceneData != null)
            {
                // Each scene data entry is wrapped with the navigable root's current position and
                // rotation, so the nav mesh places it relative to that root.
                sceneDataSources =
                  (from sd in sceneData.GetSceneDataAndRemoveObsolete(this.Map, this.Map.NavigableRoot.transform, checkBounds, ref crc)
                   select new NavMeshSceneDataSource
                   {
                       Position = this.Map.NavigableRoot.transform.position,
                       Rotation = this.Map.NavigableRoot.transform.rotation,
                       NavMeshSceneData = sd
                   }).ToList<NavMeshSceneDataSource>();
            }
            else
            {
                // Only real parcels take part: fake parcel positions are skipped. The nullable
                // comparison is true only when MapParcelDef is non-null and its EmptyBounds is
                // false, so parcels without a def are excluded too.
                IEnumerable<MapParcelPositionComponent> parcelPositions = from pos in this.Map.NavigableRoot.transform.GetChildren().SelectMany((Transform c) => c.GetComponents<MapParcelPositionComponent>())
                                                                 where !pos.ParcelPosition.Fake && pos.MapParcelDef?.EmptyBounds == false
                                                                 select pos;
                sceneDataSources = new List<NavMeshSceneDataSource>();
                List<Type> expectedSceneDataTypes = this.Map.INavMesh.GetExpectedSceneDataTypes().ToList<Type>();
                List<Type> actualSceneDataTypes = new List<Type>();
                foreach (MapParcelPositionComponent pos in parcelPositions)
                {
                    // The list length before AddRange marks where this parcel's entries begin, so
                    // Skip(count) reads only the types this parcel just added.
                    int count = sceneDataSources.Count;
                    sceneDataSources.AddRange(pos.GetNavMeshSceneData());
                    actualSceneDataTypes.AddRange(from d in sceneDataSources.Skip(count)
                                                  select d.NavMeshSceneData.GetType());
                    // Every parcel must supply every expected data type. Example: the nav mesh
                    // expects types {A, B} and a parcel supplies only A. Except leaves B, so the
                    // parcel is rejected with an exception.
                    if (expectedSceneDataTypes.Except(actualSceneDataTypes).Any<Type>())
                    {
                        throw new InvalidOperationException(string.Format("Parcel position {0} doesn't have all expected pre-generated navigation data", pos));
                    }
                    actualSceneDataTypes.Clear();
                }
            }
            // New scene data is generated only when a SceneDataComponent exists but gave no usable
            // entries. The parcel path never asks for generated output.
            NavMeshUpdateParams navMeshUpdateParams = new NavMeshUpdateParams
            {
                Bounds = this.Map.Bounds,
                InputDataSources = sceneDataSources,
                GenerateOutputSceneData = (sceneData != null && sceneDataSources.Count == 0)
            };
            this.Map.INavMesh.UpdateNavMesh(navMeshUpdateParams);
            // UpdateNavMesh may run over several frames. The coroutine yields until it finishes,
            // so callers that wait on InitMap get a ready nav mesh.
            while (this.Map.INavMesh.IsUpdatingNavMesh())
            {
                yield return NextUpdate.NextFrame;
            }
            // Freshly generated data replaces the component's stored data, tagged with the crc
            // computed above.
            if (navMeshUpdateParams.GenerateOutputSceneData)
            {
                NavMeshSceneDataHelper.ReplaceSceneData(sceneData, navMeshUpdateParams.OutputSceneData, crc);
            }
            yield break;
        }

        /// <summary>
        /// Runs during Loading to prepare mission activators through a static TacMission call,
        /// before any mission instance exists.
        /// </summary>
        private IEnumerator<NextUpdate> PostProcessMap()
        {
            TacMission.PrepareMissionActivators();
            yield break;
        }

        /// <summary>
        /// The main loading sequence. It builds the nav mesh, then picks the mission from save data
        /// or from the level params, then preloads assets. After that it creates factions in turn
        /// order, links the mission, applies save data and warms up cutscenes. Each step relies on
        /// the ones before it, for example PreloadItems reads TacMission.
        /// </summary>
        private IEnumerator<NextUpdate> BeforePlaying()
        {
            yield return Timing.Current.Call(this.InitMap(), null);
            this.Achievements = base.GetComponent<PhoenixPoint.Tactical.Achievements.TacAchievementTracker>();
            TacLevelInstanceData instanceData = InstanceDataComponent.GetInstanceData<TacLevelInstanceData>(base.gameObject);
            // A save with a recorded mission restores that mission object directly instead of
            // creating a new one from its def.
            if (((instanceData != null) ? instanceData.TacMission : null) != null)
            {
                this.TacMissionDef = instanceData.TacMission.TacMissionDef;
                this.TacMission = instanceData.TacMission;
            }
            else
            {
                // For a new mission, the mission def from the level params is used. When that is
                // null, the controller def's default mission is used, and a mission instance is
                // created from the chosen def.
                this.TacMissionDef = (this.TacticalGameParams.MissionDef ?? this.TacticalLevelControllerDef.DefaultMissionDef);
                this.TacMission = this.Repo.Instantiate<TacMission>(this.TacMissionDef, null, null, null, false);
            }
            yield return Timing.Current.Call(this.PreloadItems(), null);
            // Factions follow the def's participant turn order. Participants absent from this
            // mission are skipped, and each present one is mapped to its tactical faction def.
            List<TacticalFactionDef> factionDefs = new List<TacticalFactionDef>(this.TacticalLevelControllerDef.ParticipantsTurnOrder.Length);
            TacMissionParticipant[] participantsTurnOrder = this.TacticalLevelControllerDef.ParticipantsTurnOrder;
            for (int i = 0; i < participantsTurnOrder.Length; i++)
            {
                TacMissionParticipant participantKind = participantsTurnOrder[i];
                TacMissionFactionData tacMissionFactionData = this.TacMissionDef.MissionData.MissionParticipants.FirstOrDefault((TacMissionFactionData mp) => mp.ParticipantKind == participantKind);
                if (tacMissionFactionData != null)
                {
                    factionDefs.Add(this.TacticalLevelControllerDef.GetTacticalFaction(tacMissionFactionData.FactionDef));
                }
            }
            // Remove then Add moves the environment faction, and after it the wild beast faction,
            // to the end of the list, adding them if absent. Example: [Player, Environment, Alien]
            // becomes [Player, Alien, Environment, WildBeast].
            factionDefs.Remove(this.TacticalLevelControllerDef.EnvironmentFaction);
            factionDefs.Add(this.TacticalLevelControllerDef.EnvironmentFaction);
            factionDefs.Remove(this.TacticalLevelControllerDef.WildBeastFaction);
            factionDefs.Add(this.TacticalLevelControllerDef.WildBeastFaction);
            this.CreateFactions(factionDefs);
            this.TacMission.SetTacticalLevel(this);
            // Save data is applied after factions exist, because ProcessInstanceData looks up a
            // saved entry for every created faction.
            if (instanceData != null)
            {
                this.ProcessInstanceData(instanceData);
            }
            // The entry cutscene is warmed up only for a fresh mission, not when resuming from a
            // save. The win and lose exit cutscenes are warmed whenever they are set.
            if (this.TacticalGameParams.EnterMissionCutscene != null && instanceData == null)
            {
                this.TacticalGameParams.EnterMissionCutscene.StartWarmUp();
            }
            if (this.TacticalGameParams.ExitMissionWinCutscene != null)
            {
                this.TacticalGameParams.ExitMissionWinCutscene.StartWarmUp();
            }
            if (this.TacticalGameParams.ExitMissionLoseCutscene != null)
            {
                this.TacticalGameParams.ExitMissionLoseCutscene.StartWarmUp();
            }
            yield break;
        }

        /// <summary>
        /// Loads asset references in four sequential passes: the mission data, the deploy zones
        /// among scene actors, the component set defs on actors, and actor save data. Each pass
        /// waits for the previous one.
        /// </summary>
        private IEnumerator<NextUpdate> PreloadItems()
        {
            TacMissionData missionData = this.TacMission.TacMissionDef.MissionData;
            yield return Timing.Current.Call(this.AssetsLoader.LoadRoots(missionData.AsEnumerable<TacMissionData>(), this), null);
            // The actor snapshot is taken once here and reused by the later passes, so actors
            // created during loading are not included.
            TacticalActorBase[] actors = UnityEngine.Object.FindObjectsOfType<TacticalActorBase>();
            yield return Timing.Current.Call(this.AssetsLoader.LoadRoots(actors.OfType<TacticalDeployZone>(), this), null);
            IEnumerable<ComponentSetDef> setDefs =
                                                  from c in (
                                                      from a in actors
                                                      select a.GetComponent<ComponentSet>()).Where(delegate (ComponentSet c)
                                                      {
                                                          return c != null;
                                                      })
                                                  select c.SetDef;
            yield return Timing.Current.Call(this.AssetsLoader.LoadRoots(setDefs, this), null);
            IEnumerable<ActorInstanceData> actorInstanceData = (from a in actors
                                                         select InstanceDataComponent.GetInstanceData<ActorInstanceData>(a.gameObject)).Where(delegate (ActorInstanceData d)
                                                         {
                                                             return d != null;
                                                         });
            yield return Timing.Current.Call(this.AssetsLoader.LoadRoots(actorInstanceData, this), null);
            yield break;
        }

        /// <summary>
        /// Instantiates each faction from its def, appends it in the given order and links it to
        /// this level. The current turn then starts at index 0, unless ProcessInstanceData changes
        /// it.
        /// </summary>
        private void CreateFactions(IEnumerable<TacticalFactionDef> factionDefs)
        {
            foreach (TacticalFactionDef factionDef in factionDefs)
            {
                this.Factions.Add(this.Repo.Instantiate<TacticalFaction>(factionDef, null, null, null, false));
                this.Factions.Last<TacticalFaction>().SetTacticalLevel(this);
            }
            this._currentFactionIndex = 0;
        }

        /// <summary>
        /// Restores each faction from the saved entry with the same faction def. First throws when
        /// a created faction has no saved entry. Statistics are replaced only when the save has
        /// them, and the current faction index and achievement data are restored.
        /// </summary>
        private void ProcessInstanceData(TacLevelInstanceData instanceData)
        {
            foreach (TacticalFaction faction in this.Factions)
            {
                TacFactionData data = instanceData.Factions.First((TacFactionData f) => f.FactionDef == faction.Faction.FactionDef);
                faction.ProcessInstanceData(data);
            }
            if (instanceData.GameplayStatistics != null)
            {
                this.GameplayStatistics = instanceData.GameplayStatistics;
            }
            this._currentFactionIndex = this.Factions.FindIndex((TacticalFaction f) => f.Faction.FactionDef == instanceData.CurrentFactionDef);
            this.Achievements.ProcessInstanceData(instanceData.AchievementData);
        }

        /// <summary>
        /// Snapshots the level for saving: the current faction def, each faction's data,
        /// achievements, the mission object and gameplay statistics. CurrentFaction must be
        /// non-null here, so this is meant for use while factions exist.
        /// </summary>
        public TacLevelInstanceData RecordInstanceData()
        {
            TacLevelInstanceData tacLevelInstanceData = new TacLevelInstanceData
            {
                CurrentFactionDef = this.CurrentFaction.Faction.FactionDef
            };
            tacLevelInstanceData.Factions = this.Factions.Select((TacticalFaction f) => f.RecordInstanceData()).ToList<TacFactionData>();
            tacLevelInstanceData.AchievementData = this.Achievements.RecordInstanceData();
            // Only the recorded copy of the current faction's turn number is lowered by one.
            // Example: saving during its turn 3 stores 2. The live faction is unchanged.
            tacLevelInstanceData.Factions[this._currentFactionIndex].TurnNumber--;
            tacLevelInstanceData.TacMission = this.TacMission;
            tacLevelInstanceData.GameplayStatistics = this.GameplayStatistics;
            return tacLevelInstanceData;
        }

        /// <summary>
        /// Turn loop started by OnLevelStart. A faction with no alive and no undeployed actors is
        /// skipped. Otherwise it plays its turn fully, then after one frame the index moves on,
        /// wrapping. Example: with 4 factions, index 3 becomes 0. The game-over flag is only
        /// checked at the end of each pass, so the body runs at least once.
        /// </summary>
        private IEnumerator<NextUpdate> NextTurnCrt()
        {
            do
            {
                TacticalFaction prevFaction = this.CurrentFaction;
                if (this.CurrentFaction.HasAliveActors<TacticalActorBase>() || this.CurrentFaction.HasUndeployedTacActors())
                {
                    if (this.FirstFaction == null)
                    {
                        // The first faction that really plays is remembered, even if earlier
                        // factions in the list were skipped for lack of actors.
                        this.FirstFaction = this.CurrentFaction;
                    }
                    Debug.Log(string.Format("Changing turn to \"{0}\" | Turn {1}", this.CurrentFaction.TacticalFactionDef.GetName(), this.CurrentFaction.TurnNumber + 1));
                    Debug.Log(string.Format("\"{0}\" has undeployed actors: {1}", this.CurrentFaction.TacticalFactionDef.GetName(), this.CurrentFaction.HasUndeployedTacActors()));
                    this.TacMission.OnNewTurn(prevFaction, this.CurrentFaction);
                    // NewTurnEvent is not raised directly. It is handed to PlayTurnCrt as a
                    // callback, so the faction decides when within its turn listeners are told.
                    Action playerTurnStarted = delegate ()
                    {
                        this.NewTurnEvent?.Invoke(prevFaction, this.CurrentFaction);
                    };
                    yield return Timing.Call(this.CurrentFaction.PlayTurnCrt(playerTurnStarted), null);
                }
                yield return NextUpdate.NextFrame;
                // Advancing happens after the turn and a frame wait, so CurrentFaction still
                // points at the faction that just played while its turn coroutine finishes.
                this._currentFactionIndex = (this._currentFactionIndex + 1) % this.Factions.Count;
            }
            while (!this.IsGameOver);
            yield break;
        }

        /// <summary>
        /// Tears down the level in a fixed order: factions end, the game-over condition shuts down,
        /// actors exit play and the mission ends. Then the lists are cleared, the turn loop stops,
        /// map hooks and caches are released, and runtime defs of selected types are cleared.
        /// </summary>
        private void OnLevelEnd()
        {
            this.Factions.ForEach(delegate (TacticalFaction f)
            {
                f.OnLevelEnd();
            });
            if (this.GameOverCondition != null)
            {
                this.GameOverCondition.Shutdown();
            }
            this.Map.FindAllActors().ForEach(delegate (ActorComponent actor)
            {
                actor.OnExitPlay();
            });
            this.TacMission.OnLevelEnd();
            // After this point TacMission is null and Factions is empty, so CurrentFaction returns
            // null and GetMissionResult can only return a result built earlier.
            this.TacMission = null;
            this.Factions.Clear();
            if (this._nextTurnUpdateable != null)
            {
                this._nextTurnUpdateable.Stop(null);
            }
            this.Map.RemoveMapUpdateHandler(new TacticalMap.MapUpdateHandler(this.OnMapUpdate));
            this.Map.CleanupMap();
            this.SituationCache.Done();
            this.LightsManager.OnLevelEnd();
            // Runtime defs of the types in _clearRuntimeDefs are cleared when the game has a
            // DefRepository. If it has none, the step is skipped.
            DefRepository defRepository = GameUtl.GameComponent<DefRepository>();
            if (defRepository != null)
            {
                _clearRuntimeDefs.ForEach(delegate (Type type)
                {
                    defRepository.ClearRuntimeDefs(type, true);
                });
            }
        }

        /// <summary>
        /// Reference-counted slowdown. Each true adds one and each false removes one, and
        /// FiringSlowdownActive is true while the count is above zero. The event receives the flag
        /// passed in, not the resulting state. Example: true, true, false leaves the count at 1,
        /// still active, while the last event carries false.
        /// </summary>
        public void ActivateFiringSlowdown(bool activate)
        {
            if (activate)
            {
                this._firingSlowdownRefCount++;
            }
            else
            {
                this._firingSlowdownRefCount--;
            }
            FiringSlowdownActivatedHandler firingSlowdownActivatedEvent = this.FiringSlowdownActivatedEvent;
            if (firingSlowdownActivatedEvent == null)
            {
                return;
            }
            firingSlowdownActivatedEvent(activate);
        }

        public TacticalActor OverwatchTarget { get; protected set; }

        public bool FiringSlowdownActive
        {
            get
            {
                return this._firingSlowdownRefCount > 0;
            }
        }

        /// <summary>
        /// The turn number is taken from the first faction in the list, not from the current one.
        /// With no factions it is 0.
        /// </summary>
        public int TurnNumber
        {
            get
            {
                return this.Factions.FirstOrDefault<TacticalFaction>()?.TurnNumber ?? 0;
            }
        }

        /// <summary>
        /// True from the time a saved level loads until the turn loop handle is stored in
        /// OnLevelStart.
        /// </summary>
        public bool IsLoadingSavedGame
        {
            get
            {
                return this.IsFromSaveGame && !this.TurnIsPlaying;
            }
        }

        /// <summary>
        /// Decided by whether the current level carries save metadata, and read anew on each
        /// access.
        /// </summary>
        public bool IsFromSaveGame
        {
            get
            {
                return GameUtl.CurrentLevel().SavegameMetaData != null;
            }
        }

        /// <summary>
        /// Becomes true once OnLevelStart stores the turn loop handle.
        /// </summary>
        public bool TurnIsPlaying
        {
            get
            {
                return this._nextTurnUpdateable != null;
            }
        }

        public event ActorDeathHandler ActorDeathEvent;

        public event ActorMovedHandler ActorMovedEvent;

        public event ActorMovedInNewTileHandler ActorMovedInNewTileEvent;

        public event ActorEventHandler ActorFinishedMovingEvent;

        public event ActorEventHandler SelectedEquipmentChangedEvent;

        /// <summary>
        /// Raised as the last step of GameOver, after the winner's mind control is removed,
        /// experience is awarded and telemetry is sent.
        /// </summary>
        public event GameOverEventHandler GameOverEvent;

        public event NewTurnEventHandler NewTurnEvent;

        public event AbilityEventHandler AbilityActivatingEvent;

        public event AbilityEventHandler AbilityExecutedEvent;

        /// <summary>
        /// OverwatchExecutedEvent fires just before an overwatch shot executes and
        /// OverwatchFinishedEvent just after, both with the same target and shooter object.
        /// </summary>
        public event OverwatchExecutedHandler OverwatchExecutedEvent;

        public event OverwatchExecutedHandler OverwatchFinishedEvent;

        public event ActorEnteringPlayHandler ActorEnteredPlayEvent;

        public event ActorExitedPlayHandler ActorExitedPlayEvent;

        public event ActorFactionChangedHandler ActorFactionChangedEvent;

        public event ObjectiveTriggeredHandler ObjectiveTriggeredEvent;

        public event FactionKnowledgeChangedHandler FactionKnowledgeChangedEvent;

        public event ActorItemHandler ActorItemAddedEvent;

        public event ActorItemHandler ActorItemRemovedEvent;

        /// <summary>
        /// Raised by every ActivateFiringSlowdown call, including calls that leave the slowdown
        /// active.
        /// </summary>
        public event FiringSlowdownActivatedHandler FiringSlowdownActivatedEvent;

        /// <summary>
        /// The relay methods from here on let actors, abilities and objectives report happenings.
        /// Each one raises the matching event when it has subscribers.
        /// </summary>
        public void ActorDied(DeathReport deathReport)
        {
            this.ActorDeathEvent?.Invoke(deathReport);
        }

        /// <summary>
        /// Listeners are told first. The actor's current position and rotation are then re-applied
        /// through SetTransform.
        /// </summary>
        public void ActorEnteredPlay(TacticalActorBase actor)
        {
            this.ActorEnteredPlayEvent?.Invoke(actor);
            actor.SetTransform(actor.Pos, actor.Rot);
        }

        public void ActorExitedPlay(TacticalActorBase actor)
        {
            this.ActorExitedPlayEvent?.Invoke(actor);
        }

        /// <summary>
        /// The actor is credited for the objective before listeners hear of it, so handlers see the
        /// updated contribution.
        /// </summary>
        public void ObjectiveTriggered(TacticalObjective objective, TacticalActorBase actor)
        {
            actor.Contribution.AddForActivatingWillpointObjective(objective);
            this.ObjectiveTriggeredEvent?.Invoke(objective, actor);
        }

        public void FactionKnowledgeChanged(TacticalFaction faction)
        {
            this.FactionKnowledgeChangedEvent?.Invoke(faction);
        }

        public void ActorFactionChanged(TacticalActorBase actor, TacticalFaction prevFaction)
        {
            this.ActorFactionChangedEvent?.Invoke(actor, prevFaction);
        }

        /// <summary>
        /// Sets IsGameOver first, so the turn loop exits after its current pass. The winner is the
        /// first faction in the Won state, or null. The method then removes the winner's mind
        /// control, lets every faction award objective experience, sends telemetry for the player
        /// faction and raises GameOverEvent.
        /// </summary>
        public void GameOver()
        {
            this.IsGameOver = true;
            TacticalFaction winnerFaction = this.Factions.FirstOrDefault((TacticalFaction f) => f.State == TacFactionState.Won);
            this.RemoveMindControlFromTacticalActors(winnerFaction);
            foreach (TacticalFaction faction in this.Factions)
            {
                faction.GiveExperienceForObjectives();
            }
            TacticalFaction playerFaction = this.Factions.FirstOrDefault((TacticalFaction f) => f.ParticipantKind == TacMissionParticipant.Player);
            TacticalTelemetry.ProcessGameOverTelemetry(this.Map, this.TacMission, playerFaction, winnerFaction);
            this.GameOverEvent?.Invoke(this);
        }

        /// <summary>
        /// Does nothing when there is no winner, when that faction is Defeated, or when it has no
        /// actors that can win. Otherwise every actor owned by that faction that carries a mind
        /// control status has the status unapplied.
        /// </summary>
        private void RemoveMindControlFromTacticalActors(TacticalFaction forOriginalFaction)
        {
            if (forOriginalFaction == null || forOriginalFaction.State == TacFactionState.Defeated)
            {
                return;
            }
            if (!forOriginalFaction.HasTacActorsThatCanWin())
            {
                return;
            }
            foreach (TacticalActor actor in forOriginalFaction.GetOwnedActors<TacticalActor>().Where((TacticalActor a) => a.Status.GetStatus<MindControlStatus>() != null))
            {
                actor.Status.UnapplyStatus(actor.Status.GetStatus<MindControlStatus>());
            }
        }

        /// <summary>
        /// The result is built once and cached. Later calls return the same object, even if faction
        /// states change afterwards. It holds the end turn, mission id, per-faction state, skill
        /// points, unit and objective results, and goo and mist flags.
        /// </summary>
        public TacMissionResult GetMissionResult()
        {
            if (this._missionResult != null)
            {
                return this._missionResult;
            }
            this._missionResult = new TacMissionResult
            {
                EndedAtTurn = this.TurnNumber,
                MissionId = this.TacMissionDef.MissionData.MissionId
            };
            foreach (TacticalFaction faction in this.Factions)
            {
                FactionResult factionResult = new FactionResult
                {
                    FactionDef = faction.Faction.FactionDef,
                    State = faction.State,
                    SkillPoints = faction.Skillpoints
                };
                this._missionResult.FactionResults.Add(factionResult);
                foreach (TacticalActorBase actor in faction.Actors)
                {
                    // An actor counts only if it implements IUnitResultHolder and returns non-null
                    // data. The unit's contribution history is attached when the actor has one.
                    IUnitResultData unitResultData = (actor as IUnitResultHolder)?.GenerateUnitResultData();
                    if (unitResultData != null)
                    {
                        UnitResult unitResult = new UnitResult(unitResultData, actor.Contribution?.History);
                        factionResult.UnitResults.Add(unitResult);
                    }
                }
                foreach (FactionObjective objective in faction.Objectives)
                {
                    ObjectiveResult objectiveResult = new ObjectiveResult(objective);
                    factionResult.ObjectiveResults.Add(objectiveResult);
                }
            }
            this._missionResult.BodypartDamageStatistics = this.GameplayStatistics.GetBodypartDamageStatistics();
            this._missionResult.EncounteredGoo = this.VoxelMatrix.HadGoo;
            this._missionResult.EncounteredMist = this.VoxelMatrix.HadMist;
            return this._missionResult;
        }

        /// <summary>
        /// Checks AI waypoint placement when a MapPlot exists. Parcels under the navigable root are
        /// counted, and each waypoint is attributed to its parent parcel. Errors are logged for
        /// waypoints whose parcel is not registered and for registered parcels with no waypoints.
        /// The total is logged at the end.
        /// </summary>
        private void ValidateWaypoints()
        {
            MapPlot mapPlot = MapPlot.FindInScene();
            if (mapPlot == null)
            {
                return;
            }
            Dictionary<MapParcelPositionComponent, int> waypointsPerParcel = new Dictionary<MapParcelPositionComponent, int>();
            int waypointCount = 0;
            foreach (MapParcelPositionComponent parcelPosition in mapPlot.GetMapParcelPositionComponents())
            {
                if (parcelPosition.transform.IsChildOf(this.Map.NavigableRoot.transform))
                {
                    waypointsPerParcel.Add(parcelPosition, 0);
                }
            }
            foreach (TacAIWaypoint waypoint in this.Map.GetActors<TacAIWaypoint>(null))
            {
                waypointCount++;
                MapParcelPositionComponent waypointParcel = waypoint.GetComponentInParent<MapParcelPositionComponent>();
                // Unity's bool conversion treats a missing or destroyed component as false.
                // Waypoints without a parcel parent still count toward the total but are not
                // attributed to any parcel.
                if (waypointParcel)
                {
                    if (!waypointsPerParcel.ContainsKey(waypointParcel))
                    {
                        Debug.LogError("Waypoint \"" + UnityUtil.GetFindPath(null, waypoint.transform) + "\" isn't properly registered. It is probably not under navigable root or worse.", waypoint);
                    }
                    else
                    {
                        waypointsPerParcel[waypointParcel]++;
                    }
                }
            }
            foreach (KeyValuePair<MapParcelPositionComponent, int> entry in waypointsPerParcel)
            {
                string parcelName = entry.Key.name;
                // An empty parcel is reported unless its name contains any excluded substring,
                // ignoring case. Example: exclusions ["road"] and parcel "CityRoad_01" give no
                // error. With an empty exclusion list, All is true and every empty parcel is
                // reported.
                if (entry.Value == 0 && this.TacticalLevelControllerDef.ParcelsExcludedFromWaypoints.All((string str) => parcelName.IndexOf(str, StringComparison.OrdinalIgnoreCase) == -1))
                {
                    Debug.LogError("Parcel \"" + entry.Key.name + "\" doesn't have any waypoints!", entry.Key);
                }
            }
            Debug.Log(string.Format("Level starting with {0} waypoints.", waypointCount));
        }

        /// <summary>
        /// Resolves a console faction argument. Empty or null means the current faction. A number
        /// is a one-based index, so "2" gives Factions[1]. Any other text is matched against short
        /// names. An unmatched argument throws ConsoleCommandException listing the valid choices.
        /// </summary>
        public TacticalFaction GetFactionByCommandName(string factionNameParam)
        {
            TacticalFaction faction;
            if (string.IsNullOrEmpty(factionNameParam))
            {
                faction = this.CurrentFaction;
            }
            else
            {
                int factionNumber;
                if (int.TryParse(factionNameParam, out factionNumber))
                {
                    if (factionNumber < 1 || factionNumber > this.Factions.Count)
                    {
                        // Valid names are sorted for the message. This list keeps duplicates,
                        // while the name-based error message below removes them with Distinct.
                        string validNames = string.Join(", ", from f in this.Factions
                                                              select f.TacticalFactionDef.ShortName into nm
                                                              orderby nm
                                                              select nm);
                        throw new ConsoleCommandException(string.Format("Invalid faction number: ${0}. Valid values are 1 to {1} for {2}", factionNumber, this.Factions.Count, validNames));
                    }
                    faction = this.Factions[factionNumber - 1];
                }
                else
                {
                    faction = this.Factions.FirstOrDefault((TacticalFaction fd) => fd.TacticalFactionDef.MatchesShortName(factionNameParam));
                    if (faction == null)
                    {
                        string validNames = string.Join(", ", (from f in this.Factions
                                                               select f.TacticalFactionDef.ShortName).Distinct<string>().OrderBy((string nm) => nm));
                        throw new ConsoleCommandException("Invalid faction id: '" + factionNameParam + "'. Valid values are: " + validNames);
                    }
                }
            }
            return faction;
        }

        /// <summary>
        /// Console win: factions friendly to the viewer's faction become Won and enemies become
        /// Defeated. Neutral ones keep their state.
        /// </summary>
        [ConsoleCommand(Command = "win", Description = "End the tactical game winning the battle for the player faction")]
        public static void WinGame(IConsole console)
        {
            EvalLevelFactionsAndFinishGame(console, delegate (TacticalFaction localPlayerFaction, TacticalFaction faction)
            {
                FactionRelation factionRelation = faction.GetRelationTo(localPlayerFaction);
                if (factionRelation == FactionRelation.Friend)
                {
                    faction.State = TacFactionState.Won;
                    return;
                }
                if (factionRelation == FactionRelation.Enemy)
                {
                    faction.State = TacFactionState.Defeated;
                }
            });
        }

        /// <summary>
        /// Console lose: the reverse of win. Friends of the viewer become Defeated and enemies
        /// become Won.
        /// </summary>
        [ConsoleCommand(Command = "lose", Description = "End the tactical game losing the battle for the player faction")]
        public static void LoseGame(IConsole console)
        {
            EvalLevelFactionsAndFinishGame(console, delegate (TacticalFaction localPlayerFaction, TacticalFaction faction)
            {
                FactionRelation factionRelation = faction.GetRelationTo(localPlayerFaction);
                if (factionRelation == FactionRelation.Friend)
                {
                    faction.State = TacFactionState.Defeated;
                    return;
                }
                if (factionRelation == FactionRelation.Enemy)
                {
                    faction.State = TacFactionState.Won;
                }
            });
        }

        /// <summary>
        /// Shared by win and lose. It does nothing if the game is already over. The callback runs
        /// only for factions whose state is not the enum's default value. Then the input override
        /// set is cleared and GameOver runs.
        /// </summary>
        private static void EvalLevelFactionsAndFinishGame(IConsole console, Action<TacticalFaction, TacticalFaction> callback)
        {
            TacticalLevelController levelController = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
            if (levelController.IsGameOver)
            {
                return;
            }
            TacticalFaction viewerFaction = levelController.View.ViewerFaction;
            foreach (TacticalFaction faction in levelController.Factions)
            {
                if (faction.State != default(TacFactionState))
                {
                    callback(viewerFaction, faction);
                }
            }
            GameUtl.GameComponent<InputController>().ClearOverrideInputSet();
            levelController.GameOver();
        }

        /// <summary>
        /// Takes signed one-based faction numbers: positive means Won and negative means Defeated.
        /// Example: "1 -3" sets Factions[0] Won and Factions[2] Defeated. Out-of-range numbers, and
        /// 0, are ignored. int.Parse throws on non-numeric text. Unlike win and lose, this command
        /// does not return early when the game is already over.
        /// </summary>
        [ConsoleCommand(Command = "endgame", Description = "End the tactical game, setting winning/losing factions. Positive factions will win, negative will lose.")]
        public static void EndGame(IConsole console, params string[] winLoseFactions)
        {
            TacticalLevelController levelController = GameUtl.Game().GetComponent<Game>().CurrentLevel.GetComponent<TacticalLevelController>();
            foreach (int factionNumber in winLoseFactions.Select((string f) => int.Parse(f)))
            {
                int index = Mathf.Abs(factionNumber) - 1;
                if (index >= 0 && index < levelController.Factions.Count)
                {
                    levelController.Factions[index].State = (factionNumber < 0) ? TacFactionState.Defeated : TacFactionState.Won;
                }
            }
            GameUtl.GameComponent<InputController>().ClearOverrideInputSet();
            levelController.GameOver();
        }

        public void ActorFinishedMoving(TacticalActor actor)
        {
            this.ActorFinishedMovingEvent?.Invoke(actor);
        }

        public void SelectedEquipmentChanged(TacticalActor actor)
        {
            this.SelectedEquipmentChangedEvent?.Invoke(actor);
        }

        /// <summary>
        /// The event is skipped when Utl.Equals finds the new position equal to the old one within
        /// 1E-05. A rotation-only change is therefore not reported.
        /// </summary>
        public void ActorMoved(TacticalActorBase actor, Vector3 prevPos, Quaternion prevRot)
        {
            if (Utl.Equals(actor.Pos, prevPos, 1E-05f))
            {
                return;
            }
            this.ActorMovedEvent?.Invoke(actor, prevPos, prevRot);
        }

        public void ActorMovedInNewTile(TacticalActorBase actor, Vector3 oldTilePos, Vector3 newTilePos)
        {
            this.ActorMovedInNewTileEvent?.Invoke(actor, oldTilePos, newTilePos);
        }

        public void AbilityActivating(TacticalAbility ability, object parameter)
        {
            this.AbilityActivatingEvent?.Invoke(ability, parameter);
        }

        public void AbilityExecuted(TacticalAbility ability, object parameter)
        {
            this.AbilityExecutedEvent?.Invoke(ability, parameter);
        }

        public void ActorItemAdded(TacticalItem item, TacticalActor actor)
        {
            this.ActorItemAddedEvent?.Invoke(item, actor);
        }

        public void ActorItemRemoved(TacticalItem item, TacticalActor actor)
        {
            this.ActorItemRemovedEvent?.Invoke(item, actor);
        }

        /// <summary>
        /// Only one overwatch sequence runs at a time, so a second trigger is ignored while
        /// OverwatchTarget is set. Candidates are actors with an overwatch status that are not in
        /// their own turn and are enemies of the target, sorted nearest first. The sequence starts
        /// in this same frame.
        /// </summary>
        public void TriggerOverwatch(TacticalActor target)
        {
            if (this.OverwatchTarget != null)
            {
                return;
            }
            List<OverwatchStatus> overwatchStatuses = (from actor in this.Map.GetActors<TacticalActor>(null)
                                                       select new { actor, status = actor.Status.GetStatus<OverwatchStatus>() } into a
                                                       where a.status != null && !a.actor.DuringOwnTurn && a.actor.RelationTo(target) == FactionRelation.Enemy
                                                       orderby (a.actor.Pos - target.Pos).sqrMagnitude
                                                       select a.status).ToList<OverwatchStatus>();
            if (overwatchStatuses.Count > 0)
            {
                this.Timing.Start(this.ExecuteOverwatch(target, overwatchStatuses), NextUpdate.ThisFrame, false, null);
            }
        }

        /// <summary>
        /// Tries each overwatch in order until the target dies. A shot is skipped when the target
        /// is outside the cone by position and by vision point, when the weapon is disabled, when
        /// there is no line of sight or no attack target, or when a neutral or friendly actor would
        /// be hit. A shot that fires removes its overwatch status, so each fires once. During the
        /// sequence the target's time is slowed.
        /// </summary>
        public IEnumerator<NextUpdate> ExecuteOverwatch(TacticalActor target, List<OverwatchStatus> overwatchStatuses)
        {
            this.OverwatchTarget = target;
            target.TimingScale.AddScale(this.OverwatchTimeScale, this);
            // The lock covers every map actor during the shots and is released when the using
            // block ends.
            using (new MultiForceTargetableLock(this.Map.GetActors<TacticalActorBase>(null)))
            {
                foreach (OverwatchStatus overwatch in overwatchStatuses)
                {
                    if (target.IsDead)
                    {
                        break;
                    }
                    if (!overwatch.GetCone().Contains(target.Pos) && !overwatch.GetCone().Contains(target.VisionPoint))
                    {
                        continue;
                    }
                    ShootAbility shoot = overwatch.GetWeapon().DefaultShootAbility;
                    if (shoot.GetWeaponDisabledState(IgnoredAbilityDisabledStatesFilter.CreateDefaultFilter()) != AbilityDisabledState.NotDisabled)
                    {
                        continue;
                    }
                    if (!TacticalFactionVision.CheckVisibleLineBetweenActors(shoot.TacticalActor, shoot.TacticalActor.Pos, target, false, null, 1f))
                    {
                        continue;
                    }
                    TacticalAbilityTarget overwatchTarget = shoot.GetAttackActorTarget(target, AttackType.Overwatch);
                    if (overwatchTarget == null)
                    {
                        continue;
                    }
                    TacticalActor friendlyActor;
                    if (shoot.TacticalActor.TacticalPerception.CheckFriendlyFire(shoot.GetSource<Weapon>(), overwatchTarget.ShootFromPos, overwatchTarget, out friendlyActor, FactionRelation.Neutral | FactionRelation.Friend))
                    {
                        continue;
                    }
                    overwatch.SetConeVisualsMode(false, false);
                    this.OverwatchExecutedEvent?.Invoke(overwatchTarget, shoot.TacticalActor.gameObject);
                    yield return this.Timing.Call(shoot.Execute(overwatchTarget), null);
                    this.OverwatchFinishedEvent?.Invoke(overwatchTarget, shoot.TacticalActor.gameObject);
                    shoot.TacticalActor.Status.UnapplyStatus(overwatch);
                }
            }
            target.TimingScale.RemoveScale(this.OverwatchTimeScale, this);
            this.OverwatchTarget = null;
        }

        /// <summary>
        /// Returns null for attacks that are themselves reactions (return fire, overwatch, synced,
        /// zone control) or for weapons flagged to allow no return fire. Otherwise it picks, for
        /// each living enemy of the shooter, the enabled return fire ability with the lowest
        /// priority value, puts the attacked actor first, and then filters on firing conditions.
        /// </summary>
        public List<ReturnFireAbility> GetReturnFireAbilities(TacticalActor shooter, WeaponDef weaponDef, TacticalAbilityTarget target)
        {
            if (target.AttackType == AttackType.ReturnFire || target.AttackType == AttackType.Overwatch || target.AttackType == AttackType.Synced || target.AttackType == AttackType.ZoneControl || (weaponDef != null && weaponDef.NoReturnFireFromTargets))
            {
                return null;
            }
            using (new MultiForceDummyTargetableLock(this.Map.GetActors<TacticalActor>(null)))
            {
                // GroupBy keeps the priority order inside each actor's group, so First is the
                // lowest ReturnFirePriority. The descending bool ordering sorts the targeted
                // actor's ability ahead of the rest, and the others keep their map order.
                return (from actor in this.Map.GetActors<TacticalActor>(null)
                        where actor.IsAlive && actor.RelationTo(shooter) == FactionRelation.Enemy
                        from ability in actor.GetAbilities<ReturnFireAbility>().OrderBy((ReturnFireAbility a) => a.ReturnFireDef.ReturnFirePriority)
                        where ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter) && ability.IsValidTarget(shooter)
                        group ability by actor into actorReturns
                        let actorAbility = actorReturns.First<ReturnFireAbility>()
                        orderby actorAbility.TacticalActor == target.GetTargetActor() descending
                        select actorAbility).Where(delegate (ReturnFireAbility returnFireAbility)
                        {
                            // Bash ripostes skip the shooting checks. Any other ability needs an
                            // attack target usable from the actor's current position without
                            // stepping, no neutral or friendly actor in the way, floor support
                            // where it stands and a visible line to the shooter.
                            if (returnFireAbility.ReturnFireDef.RiposteWithBashAbility)
                            {
                                return true;
                            }
                            ShootAbility shootAbility = returnFireAbility.GetDefaultShootAbility();
                            TacticalAbilityTarget attackActorTarget = shootAbility.GetAttackActorTarget(shooter, AttackType.ReturnFire);
                            if (attackActorTarget == null || !Utl.Equals(attackActorTarget.ShootFromPos, shootAbility.Actor.Pos, 1E-05f))
                            {
                                return false;
                            }
                            TacticalActor tacticalActor;
                            return !returnFireAbility.TacticalActor.TacticalPerception.CheckFriendlyFire(returnFireAbility.Weapon, attackActorTarget.ShootFromPos, attackActorTarget, out tacticalActor, FactionRelation.Neutral | FactionRelation.Friend) && returnFireAbility.TacticalActor.TacticalPerception.HasFloorSupportAt(returnFireAbility.TacticalActor.Pos) && TacticalFactionVision.CheckVisibleLineBetweenActors(returnFireAbility.TacticalActor, returnFireAbility.TacticalActor.Pos, shooter, false, null, 0.5f);
                        }).ToList<ReturnFireAbility>();
            }
        }

        /// <summary>
        /// Runs after a shot. It waits for projectiles to land, gathers the return fire abilities
        /// and slows the shooter by ReturnFireTimeScale. It then waits for the camera and a short
        /// delay, and executes each enabled retaliation ability in order. The slowdown is removed
        /// when this coroutine stops, through the OnStop handler.
        /// </summary>
        public IEnumerator<NextUpdate> ReturnFire(TacticalActor shooter, WeaponDef weaponDef, TacticalAbilityTarget target)
        {
            if (!this.IsReturnFireEnabled)
            {
                yield break;
            }
            while (this.Map.HasActiveProjectiles)
            {
                yield return NextUpdate.NextFrame;
            }
            List<ReturnFireAbility> returnFireAbilities = this.GetReturnFireAbilities(shooter, weaponDef, target);
            if ((returnFireAbilities?.Count ?? 0) == 0)
            {
                yield break;
            }
            shooter.TimingScale.AddScale(this.ReturnFireTimeScale, this);
            yield return this.Timing.Call(this.View.CameraDirector.WaitWhileBusy(), null);
            // The delay is 0.5 times the shooter's cumulative timing scale.
            yield return NextUpdate.Seconds(0.5f * shooter.Timing.CumulativeScale);
            TimingScheduler.CurrentScheduler.CurrentUpdateable.OnStop += delegate (IUpdateable u)
            {
                shooter.TimingScale.RemoveScale(this.ReturnFireTimeScale, this);
            };
            this.View.SetOverwatchVisuals(false, false, false);
            foreach (ReturnFireAbility returnFireAbility in returnFireAbilities)
            {
                TacticalAbility retaliationAbility = returnFireAbility.GetRetaliationAbility() as TacticalAbility;
                // A retaliation runs only if IsEnabled returns true under ReactiveShotFilter,
                // which ignores the states listed in that filter. A null ability or a false result
                // skips it.
                if (retaliationAbility?.IsEnabled(ReactiveShotFilter) != true)
                {
                    continue;
                }
                TacticalAbilityTarget returnFireTarget = ((IAttackAbility)retaliationAbility).GetAttackActorTarget(shooter, AttackType.ReturnFire);
                if (returnFireTarget == null)
                {
                    continue;
                }
                yield return this.Timing.Call(this.View.CameraDirector.WaitWhileBusy(), null);
                yield return this.Timing.Call(retaliationAbility.Execute(returnFireTarget), null);
            }
            // Overwatch visuals are turned off before the retaliations and set back afterwards,
            // this time with the third flag true.
            this.View.SetOverwatchVisuals(false, false, true);
            yield return this.Timing.Call(this.View.CameraDirector.WaitWhileBusy(), null);
        }

        /// <summary>
        /// Runs a full weapon firing sequence. It maps projectile origins from the shoot animation,
        /// steps out to the shoot position if needed and plays aim-start. It fires through
        /// ShootAndWaitRF, which also handles return fire, and then plays the end animation. It
        /// steps back or waits for map updates, and finally releases slowdowns and waits for
        /// projectiles and the camera. The deactivateSlowdown handler makes sure cleanup still
        /// happens when the coroutine is stopped early.
        /// </summary>
        public IEnumerator<NextUpdate> FireWeaponAtTargetCrt(Weapon weapon, TacticalAbilityTarget abilityTarget, ShootAbility shootAbility)
        {
            TacticalActor tacticalActor = weapon.TacticalActor;
            tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() started", true);
            weapon.ProjectileOrigins.Clear();
            DamagePayload weaponPayload = weapon.GetDamagePayload();
            TacActorShootAnimActionDef.ShootContext shootContext = TacActorShootAnimActionDef.MakeContext(tacticalActor, weapon, null, default(Vector3), null);
            // Origins come from "OnAnimEvent" events in the shoot pose whose string starts with
            // "ShootShot", ignoring case. The first string parameter of each is taken, and
            // duplicates are dropped.
            IEnumerable<string> shotOrigins = (from x in tacticalActor.ActorAnimActions.GetAnimAction<TacActorShootAnimActionDef>(shootContext).ShootPose.events
                                               where x.functionName == "OnAnimEvent" && x.stringParameter.StartsWith("ShootShot", StringComparison.OrdinalIgnoreCase)
                                               select AnimEventReceiver.GetEventStringParams(x).FirstOrDefault<string>() into x
                                               where x != null
                                               select x).Distinct<string>();
            foreach (string origin in shotOrigins)
            {
                // Each origin name maps to a TransformTrack for every weapon transform with that
                // name. A name with no matching transforms maps to an empty array.
                weapon.ProjectileOrigins[origin] = (from x in weapon.FindTransforms(origin)
                                                    select new TransformTrack { Transform = x }).ToArray<TransformTrack>();
            }
            // The payload's default origin is added if the animation did not name it. When no
            // transform carries it, an error is logged and firing still continues.
            if (!weapon.ProjectileOrigins.ContainsKey(weaponPayload.ProjectileOrigin))
            {
                weapon.ProjectileOrigins[weaponPayload.ProjectileOrigin] = (from x in weapon.FindTransforms(weaponPayload.ProjectileOrigin)
                                                                            select new TransformTrack { Transform = x }).ToArray<TransformTrack>();
            }
            if (weapon.ProjectileOrigins[weaponPayload.ProjectileOrigin].Length == 0)
            {
                Debug.LogError(string.Format("Can't find {0} projectile origin for {1}. ", weaponPayload.ProjectileOrigin, weapon), weapon.VisualRoot);
            }
            // With zero or fewer shots the coroutine ends before any slowdown, lock or handler is
            // set up, so there is nothing to undo.
            int totalShots = weapon.GetNumberOfShots(abilityTarget.AttackType, shootAbility.ShootAbilityDef.ExecutionsCount);
            if (totalShots <= 0)
            {
                yield break;
            }
            // A step-out is needed when the shoot position is more than 0.1 units from the actor
            // (squared distance over 0.01). Example: 0.2 units gives 0.04, so the actor steps out.
            bool stepOutNeeded = Vector3.SqrMagnitude(tacticalActor.Pos - abilityTarget.ShootFromPos) > 0.01f;
            // Return fire must be shot from where the actor stands, which GetReturnFireAbilities
            // checks. A return fire that would need a step-out is logged and abandoned.
            if (stepOutNeeded && abilityTarget.AttackType == AttackType.ReturnFire)
            {
                Debug.LogError(string.Format("{0} return fire ability started with stepout, which shouldn't happen for {1}. {2} at {3}", tacticalActor, weapon, shootAbility.ShootAbilityDef.name, abilityTarget));
                yield break;
            }
            Animator animator = tacticalActor.Animator;
            Timing timing = tacticalActor.Timing;
            TimingScaleCombiner timingScale = tacticalActor.TimingScale;
            // A FireTargetTimeScale that this actor applied to itself, because it was a damage
            // receiver in an earlier shot, is removed before it shoots. The same check repeats
            // after movement.
            if (timingScale.ScaleApplications.Any((TimingScaleCombiner.ScaleApplication sa) => (sa.Source as TacticalActor) == tacticalActor))
            {
                timingScale.RemoveScale(this.FireTargetTimeScale, tacticalActor);
            }
            bool useAimIK = weapon.TrySetupAimIK(abilityTarget);
            TacActorShootAnimActionDef shootAnimAction = tacticalActor.ActorAnimActions.ActivateShootingClips(weapon, abilityTarget, abilityTarget.ShootFromPos, shootAbility);
            if (shootAnimAction.SubAnimParam != null)
            {
                weapon.ActivateEquipmentShootingClips();
            }
            TacticalActorBase damageReceiverActor = abilityTarget.DamageReceiver?.GetActor();
            TacticalActorBase damageReceiverMount = damageReceiverActor?.Status?.GetStatus<MountedStatus>()?.VehicleActorBase;
            // Shooting oneself skips the global firing slowdown and the receiver slowdowns, and
            // the cleanup checks the same flag so that it undoes only what was done.
            bool shootingSelf = damageReceiverActor == tacticalActor;
            if (!shootingSelf)
            {
                this.ActivateFiringSlowdown(true);
                damageReceiverActor?.TimingScale.AddScale(this.FireTargetTimeScale, damageReceiverActor);
                damageReceiverMount?.TimingScale.AddScale(this.FireTargetTimeScale, damageReceiverMount);
            }
            MultiForceTargetableLock targetableLock = new MultiForceTargetableLock(this.Map.GetActors<TacticalActorBase>(null));
            bool stepoutHint = false;
            // The cleanup closure reads stepoutHint when it runs, so it removes the camera hint
            // only if one is still active. It releases the targetable lock in all cases.
            Action<IUpdateable> deactivateSlowdown = delegate (IUpdateable u)
            {
                if (!shootingSelf)
                {
                    this.ActivateFiringSlowdown(false);
                    damageReceiverActor?.TimingScale.RemoveScale(this.FireTargetTimeScale, damageReceiverActor);
                    damageReceiverMount?.TimingScale.RemoveScale(this.FireTargetTimeScale, damageReceiverMount);
                }
                if (stepoutHint)
                {
                    tacticalActor.CameraDirector.RemoveHint(CameraDirectorHint.Shoot);
                }
                targetableLock.Dispose();
            };
            // Registered on the running updateable, so stopping the coroutine still runs the
            // cleanup. On the normal path it is unregistered before being called directly, which
            // keeps it from running twice.
            TimingScheduler.CurrentScheduler.CurrentUpdateable.OnStop += deactivateSlowdown;
            if (abilityTarget.AttackType != AttackType.Synced)
            {
                weapon.PrepareToShootCameraAndObstructs(abilityTarget);
            }
            // Any navigation still in progress must finish before the actor moves to the shoot
            // position.
            while (tacticalActor.TacticalNav.IsNavigating)
            {
                yield return NextUpdate.NextFrame;
            }
            // The pre-step-out position is saved so that the step-back later returns the actor to
            // it.
            Vector3 actorStepBackPos = tacticalActor.Pos;
            PhoenixPoint.Tactical.Entities.NavigationSettings fireStartNavSettings = weapon.GetFireStartNavigationSettings(abilityTarget, stepOutNeeded);
            // Stepping out first disables the actor's nav obstacle, then gives the camera a shoot
            // hint for the stepout position, then navigates there.
            if (stepOutNeeded)
            {
                tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait while [NAV_OBSTACLE_IS_BEING_DISABLED]", true);
                yield return timing.Call(tacticalActor.TacticalNav.NavObstacleEnable(false), null);
                tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait ended [NAV_OBSTACLE_IS_BEING_DISABLED]", true);
                tacticalActor.CameraDirector.Hint(CameraDirectorHint.Shoot, new TacOrbitCamDirectorParams
                {
                    Actor = tacticalActor,
                    AbilityTarget = abilityTarget,
                    StepoutPosition = abilityTarget.ShootFromPos
                });
                stepoutHint = true;
                tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() started [STEPPING_OUT]", true);
                yield return timing.Call(tacticalActor.TacticalNav.NavigateAndWaitUntilFinished(abilityTarget.ShootFromPos, fireStartNavSettings), null);
                tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() finished [STEPPING_OUT]", true);
            }
            else
            {
                // Without a step-out, the shoot position lies within 0.1 units of the actor. The
                // actor navigates there only when the animation wants to face the enemy. Aim IK is
                // then given full weight, and one frame passes.
                if (shootAnimAction.FaceEnemy)
                {
                    yield return timing.Call(tacticalActor.TacticalNav.NavigateAndWaitUntilFinished(abilityTarget.ShootFromPos, fireStartNavSettings), null);
                }
                if (useAimIK)
                {
                    tacticalActor.AimIK.solver.IKPositionWeight = 1f;
                }
                yield return NextUpdate.NextFrame;
            }
            if (timingScale.ScaleApplications.Any((TimingScaleCombiner.ScaleApplication sa) => (sa.Source as TacticalActor) == tacticalActor))
            {
                timingScale.RemoveScale(this.FireTargetTimeScale, tacticalActor);
            }
            // Aim-start plays only for aiming animations, without a step-out, and when the actor
            // is not already aiming. With an "AimStart" checkpoint it waits until the checkpoint
            // clears. Otherwise it waits 0.2 seconds and then until the current animation time
            // reaches 0.95.
            if (shootAnimAction.UseAiming && !stepOutNeeded && !tacticalActor.CurrentlyAiming)
            {
                AnimatorStateCheckpoint aimStartCheckpoint = animator.GetBehaviours<AnimatorStateCheckpoint>().FirstOrDefault((AnimatorStateCheckpoint x) => x.Name == "AimStart");
                if (aimStartCheckpoint != null)
                {
                    aimStartCheckpoint.ActiveCheckpoint = true;
                    PathProcessorUtils.SetAimParams(animator, AimSegmentType.AimStart);
                    tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait while [AIM_START_ANIMATION_IS_ACTIVE]", true);
                    while (aimStartCheckpoint.ActiveCheckpoint)
                    {
                        yield return NextUpdate.NextFrame;
                    }
                }
                else
                {
                    PathProcessorUtils.SetAimParams(animator, AimSegmentType.AimStart);
                    yield return NextUpdate.Seconds(0.2f);
                    tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait while [AIM_START_ANIMATION_IS_ACTIVE]", true);
                    while (animator.GetCurrentAnimTime() < 0.95f)
                    {
                        yield return NextUpdate.NextFrame;
                    }
                }
                tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait ended [AIM_START_ANIMATION_IS_ACTIVE]", true);
            }
            // If the weapon has lost its owner or is unusable, no shots are fired, and the
            // end-of-shoot clips use whatever equipment is now selected.
            Equipment selectedEquipment = weapon;
            if (weapon.TacticalActor == null || !weapon.IsUsable)
            {
                totalShots = 0;
                selectedEquipment = tacticalActor.Equipments.SelectedEquipment;
            }
            else
            {
                yield return timing.Call(this.ShootAndWaitRF(tacticalActor, shootAbility, shootAnimAction, weapon, timing, animator, abilityTarget, weaponPayload, totalShots, useAimIK), null);
            }
            // The sequence counts as final when no shots were fired, for return fire, when the
            // shoot ability is now disabled, or for AI-controlled actors. Otherwise the animator
            // is left in the WaitForReturnFire segment and aim IK stays on.
            bool finalShot = totalShots == 0 || abilityTarget.AttackType == AttackType.ReturnFire || shootAbility.GetDisabledState(null) != AbilityDisabledState.NotDisabled || tacticalActor.IsControlledByAI;
            if (finalShot || stepOutNeeded)
            {
                // The ShootEnd checkpoint is waited on only when the animation has a FireEnd and
                // shots were fired. Otherwise the animator's navigation parameters are reset at
                // once.
                if (shootAnimAction.FireEnd != null && totalShots > 0)
                {
                    AnimatorStateCheckpoint shootEndCheckpoint = animator.GetBehaviours<AnimatorStateCheckpoint>().FirstOrDefault((AnimatorStateCheckpoint x) => x.Name == "ShootEnd");
                    shootEndCheckpoint.ActiveCheckpoint = true;
                    PathProcessorUtils.SetShootParams(animator, ShootSegmentType.ShootingEnd);
                    tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait while [ACTIVE_CHECKPOINT]", true);
                    while (shootEndCheckpoint.ActiveCheckpoint)
                    {
                        yield return NextUpdate.NextFrame;
                    }
                    tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait ended [ACTIVE_CHECKPOINT]", true);
                }
                else
                {
                    PathProcessorUtils.SetNullNavParams(animator);
                }
            }
            else
            {
                PathProcessorUtils.SetShootParams(animator, ShootSegmentType.WaitForReturnFire);
            }
            // Shooting clips are reset to the selected equipment with no target, ahead of the
            // step-back or idle.
            tacticalActor.ActorAnimActions.ActivateShootingClips(selectedEquipment, null, default(Vector3), shootAbility);
            // The step-back does not cost action points and does not update the perception range.
            // It uses StepBackPathProcessor, and because TriggerOverwatch is on, the return move
            // can trigger enemy overwatch.
            if (stepOutNeeded)
            {
                PhoenixPoint.Tactical.Entities.NavigationSettings stepBackSettings = new PhoenixPoint.Tactical.Entities.NavigationSettings();
                stepBackSettings.CostsAPToActor = false;
                stepBackSettings.UpdateNavigationPerceptionRange = false;
                stepBackSettings.SetPathProcessors(new TacticalPathProcessor[]
                {
                    new StepBackPathProcessor(abilityTarget, selectedEquipment)
                });
                stepBackSettings.TriggerOverwatch = true;
                tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() started [STEPPING_IN]", true);
                yield return timing.Call(tacticalActor.TacticalNav.NavigateAndWaitUntilFinished(actorStepBackPos, stepBackSettings), null);
                tacticalActor.CameraDirector.RemoveHint(CameraDirectorHint.Shoot);
                stepoutHint = false;
                tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() finished [STEPPING_IN]", true);
            }
            else
            {
                // Without a step-back, the coroutine waits for any map update in progress to
                // finish before continuing.
                tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait while [MAP_UPDATE_IN_PROGRESS]", true);
                while (tacticalActor.Map.IsMapUpdateInProgress)
                {
                    yield return NextUpdate.NextFrame;
                }
                tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait ended [MAP_UPDATE_IN_PROGRESS]", true);
            }
            if (finalShot || stepOutNeeded)
            {
                PathProcessorUtils.SetNullNavParams(animator);
            }
            if (finalShot && useAimIK)
            {
                tacticalActor.AimEnable(false, null);
            }
            // A throwable weapon is destroyed after its throw.
            if (weapon != null && weapon.IsThrowable)
            {
                weapon.Destroy();
            }
            // The wait for projectiles and camera is skipped only for overwatch, and for a
            // non-final shot that stepped out. Those paths just run the cleanup.
            if ((finalShot || !stepOutNeeded) && abilityTarget.AttackType != AttackType.Overwatch)
            {
                tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait while [ANY_PROJECTILE_STILL_ACTIVE]", true);
                while (this.Map.HasActiveProjectiles)
                {
                    yield return NextUpdate.NextFrame;
                }
                tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait ended [ANY_PROJECTILE_STILL_ACTIVE]", true);
                TimingScheduler.CurrentScheduler.CurrentUpdateable.OnStop -= deactivateSlowdown;
                deactivateSlowdown(null);
                while (tacticalActor.CameraDirector.Busy)
                {
                    yield return NextUpdate.NextFrame;
                }
                // The closing delay is 0.5 divided by the actor's cumulative timing scale.
                // Example: a scale of 0.5 gives 1.
                yield return NextUpdate.Seconds(0.5f / timing.CumulativeScale);
            }
            else
            {
                TimingScheduler.CurrentScheduler.CurrentUpdateable.OnStop -= deactivateSlowdown;
                deactivateSlowdown(null);
            }
            tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() finished", true);
        }

        /// <summary>
        /// Fires the shots. It first waits while this actor is an overwatch target or projectiles
        /// are in flight. Each "ShootShot" animation event then releases one shot, until totalShots
        /// is reached or the weapon runs out of charges. Hit reporting is started as a separate
        /// coroutine, and the method finishes by running ReturnFire.
        /// </summary>
        private IEnumerator<NextUpdate> ShootAndWaitRF(TacticalActor tacticalActor, ShootAbility shootAbility, TacActorShootAnimActionDef shootAnimAction, Weapon weapon, Timing timing, Animator animator, TacticalAbilityTarget abilityTarget, DamagePayload weaponPayload, int totalShots, bool useAimIK)
        {
            if (shootAnimAction.SubAnimParam != null)
            {
                // The sub-animation parameter is set on each item's side animator that has this
                // parameter, so attached items animate along with the shot.
                foreach (TacticalItem tacticalItem in tacticalActor.AddonsManager.RootAddon.OfType<TacticalItem>())
                {
                    if (tacticalItem.SideAnimator != null && shootAnimAction.SubAnimParam.AnimatorHasParam(tacticalItem.SideAnimator))
                    {
                        shootAnimAction.SubAnimParam.SetAnimatorParam(tacticalItem.SideAnimator);
                    }
                }
            }
            tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait while [PROJECTILES_ARE_ACTIVE]", true);
            while (this.OverwatchTarget == tacticalActor || this.Map.HasActiveProjectiles)
            {
                yield return NextUpdate.NextFrame;
            }
            tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait ended [PROJECTILES_ARE_ACTIVE]", true);
            PathProcessorUtils.SetShootParams(animator, ShootSegmentType.ShootLoop);
            // The shared report container is emptied before firing, and emptied again in the hit
            // callback once its reports have been raised.
            this.TacticalAbilityReports.Clear();
            List<Projectile> projectilesFired = new List<Projectile>();
            // GetBurstTargets must give at least totalShots entries in MultiAbilityTargets,
            // because each shot reads its entry by index.
            TacticalAbilityTarget subTargets = weapon.GetBurstTargets(abilityTarget, totalShots);
            tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() started [SHOOTING]", true);
            using (AnimEventQueue shotQueue = new AnimEventQueue("ShootShot", tacticalActor.AnimEvents))
            {
                int shotsFired = 0;
                while (shotsFired < totalShots && weapon.HasCharges)
                {
                    TacticalAbilityTarget subTarget = subTargets.MultiAbilityTargets[shotsFired];
                    // For a sub-target without an actor, the aim IK target is moved to that
                    // sub-target's working position before the shot.
                    if (subTarget.Actor == null && useAimIK)
                    {
                        tacticalActor.AimIK.solver.target.position = subTarget.GetWorkingPosition();
                    }
                    yield return timing.Call(shotQueue.WaitEventPresent(10f), null);
                    string[] eventParams = AnimEventReceiver.GetEventStringParams(shotQueue.Events.Last<AnimationEvent>());
                    string projectileOrigin = weaponPayload.ProjectileOrigin;
                    // An event with exactly one string parameter overrides the payload's origin
                    // for this shot. Other parameter counts keep the default origin.
                    if (eventParams.Length == 1)
                    {
                        projectileOrigin = eventParams[0];
                    }
                    shotQueue.PopEvent();
                    // Each shot fires ProjectilesPerShot projectiles, with indices starting at 0.
                    // Example: 3 shots with 2 projectiles each add up to 6 projectiles to the
                    // list.
                    for (int i = 0; i < weapon.ProjectilesPerShot; i++)
                    {
                        projectilesFired.Add(weapon.FireProjectile(tacticalActor, subTarget, shootAbility, projectileOrigin, i));
                    }
                    yield return NextUpdate.NextFrame;
                    shotsFired++;
                }
            }
            tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() finished [SHOOTING]", true);
            // This coroutine is started, not waited on. When all fired projectiles have hit, it
            // raises the shooting and damage events from the collected reports and clears them.
            timing.Start(weapon.WaitForProjectilesToHit(projectilesFired, delegate
            {
                TacticalActor reportTarget = abilityTarget.GetTargetActor() as TacticalActor;
                TacticalAbilityReport.RaiseSoldierShootingEvents(weapon, abilityTarget.AttackType, tacticalActor, reportTarget, this.TacticalAbilityReports);
                TacticalAbilityReport.RaiseDamageEvents(this.TacticalAbilityReports.Reports);
                this.TacticalAbilityReports.Clear();
            }), null);
            // When the pose has a single shot event, the coroutine waits until the animation
            // reaches 0.9 of its time before moving to return fire.
            if (shootAnimAction.ShootPose.events.Count((AnimationEvent ei) => ei.functionName == "OnAnimEvent" && ei.stringParameter.StartsWith("ShootShot", StringComparison.OrdinalIgnoreCase)) == 1)
            {
                tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait while [SHOOT_ANIMATION_IS_ACTIVE]", true);
                while (animator.GetCurrentAnimTime() < 0.9f)
                {
                    yield return NextUpdate.NextFrame;
                }
                tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait ended [SHOOT_ANIMATION_IS_ACTIVE]", true);
            }
            PathProcessorUtils.SetShootParams(animator, ShootSegmentType.WaitForReturnFire);
            tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait while [RETURN_FIRE]", true);
            yield return timing.Call(this.ReturnFire(tacticalActor, weapon.WeaponDef, abilityTarget), null);
            tacticalActor.SetDebugInfoState("FireWeaponAtTargetCrt() wait ended [RETURN_FIRE]", true);
            yield break;
        }

        /// <summary>
        /// Polls each frame until no map actor reports an executing ability. Which ability and
        /// whether reactions count are left to HasExecutingAbility with the given arguments.
        /// </summary>
        public IEnumerator<NextUpdate> WaitWhileExecutingAbilitiesCrt(TacticalAbility ignoreAbility = null, bool ignoreReactions = false)
        {
            IEnumerable<TacticalActor> actors = this.Map.GetActors<TacticalActor>(null);
            while (actors.Any((TacticalActor a) => a.HasExecutingAbility(ignoreAbility, ignoreReactions)))
            {
                yield return NextUpdate.NextFrame;
            }
            yield break;
        }

        /// <summary>
        /// Handler for map updates. Every actor whose fall-without-support ability is enabled has
        /// it activated. The list is then narrowed each frame by IsExecuting, so the coroutine ends
        /// once every fall has finished. With no such actors it ends at once.
        /// </summary>
        private IEnumerator<NextUpdate> OnMapUpdate(Bounds bounds)
        {
            List<FallNoSupportAbility> fallAbilities = (from actor in this.Map.GetActors<TacticalActor>(null)
                                                        select new { actor, ability = actor.GetAbility<FallNoSupportAbility>() } into a
                                                        where a.ability != null && a.ability.IsEnabled(null)
                                                        select a.ability).ToList<FallNoSupportAbility>();
            if (fallAbilities.Count == 0)
            {
                yield break;
            }
            foreach (FallNoSupportAbility fallAbility in fallAbilities)
            {
                fallAbility.Activate(null);
            }
            while (fallAbilities.Count > 0)
            {
                yield return NextUpdate.NextFrame;
                fallAbilities.Filter((FallNoSupportAbility a) => a.IsExecuting);
            }
            yield break;
        }

        /// <summary>
        /// Every frame, after updates, each map actor that has a perception component and an addons
        /// manager refreshes its collider mode.
        /// </summary>
        private void LateUpdate()
        {
            (from a in this.Map.GetActors<TacticalActorBase>(null)
             where a.TacticalPerceptionBase && a.AddonsManager != null
             select a).ForEach(delegate (TacticalActorBase a)
             {
                 a.TacticalPerceptionBase.RefreshCollidersMode();
             });
        }

        /// <summary>
        /// Writes a text dump of the level. When the current level uses tactical game params, the
        /// map plot, its scene and the sorted parcel scenes come first, plus generation data if
        /// any. Then follow the current faction index and def, every faction with a deeper indent,
        /// the mission if set, and the timing.
        /// </summary>
        public void WriteDebugInfo(TextWriter writer, string prefix)
        {
            writer.WriteLine(prefix + "[TacticalLevel]");
            PhoenixPoint.Common.Levels.Params.TacticalGameParams tacticalGameParams;
            if ((tacticalGameParams = (GameUtl.CurrentLevel()?.LevelParams as PhoenixPoint.Common.Levels.Params.TacticalGameParams)) != null)
            {
                MapPlotDef mapPlotDef;
                if (tacticalGameParams == null)
                {
                    mapPlotDef = null;
                }
                else
                {
                    MapPlotInstanceData mapPlotInstanceData = tacticalGameParams.MapPlotInstanceData;
                    mapPlotDef = ((mapPlotInstanceData != null) ? mapPlotInstanceData.MapPlotDef : null);
                }
                if (mapPlotDef != null)
                {
                    writer.WriteLine(prefix + "  Plot: " + mapPlotDef);
                    writer.WriteLine(prefix + "  Plot Scene: " + mapPlotDef.Scene.ScenePath);
                    List<MapParcelInstance> parcelInstances;
                    if (tacticalGameParams == null)
                    {
                        parcelInstances = null;
                    }
                    else
                    {
                        MapPlotInstanceData mapPlotInstanceData = tacticalGameParams.MapPlotInstanceData;
                        parcelInstances = ((mapPlotInstanceData != null) ? mapPlotInstanceData.ParcelInstances : null);
                    }
                    if (parcelInstances != null && parcelInstances.Count > 0)
                    {
                        // Parcels without a def are listed as "<invalid>". The names are sorted so
                        // the dump is ordered the same way for the same parcels.
                        IEnumerable<string> parcelSceneNames = from p in parcelInstances
                                                         select p.MapParcelDef?.Scene.SceneName ?? "<invalid>" into nm
                                                         orderby nm
                                                         select nm;
                        writer.WriteLine(prefix + "  Parcels and PCPs: " + string.Join(", ", parcelSceneNames));
                        MapPlotGenerationData mapPlotGenerationData = tacticalGameParams.MapPlotGenerationData;
                        if (mapPlotGenerationData != null)
                        {
                            writer.WriteLine(prefix + "  Plot Gen. Data: " + mapPlotGenerationData.Dump());
                        }
                    }
                }
            }
            writer.WriteLine(string.Format("{0}  CurrentFaction: {1} ({2})", prefix, this._currentFactionIndex, this.CurrentFaction?.TacticalFactionDef));
            writer.WriteLine(string.Format("{0}  Factions: {1}", prefix, this.Factions.Count));
            foreach (TacticalFaction faction in this.Factions)
            {
                faction.WriteDebugInfo(writer, prefix + "    ");
            }
            TacMission tacMission = this.TacMission;
            if (tacMission != null)
            {
                tacMission.WriteDebugInfo(writer, prefix);
            }
            this.Timing.WriteDebugInfo(writer, prefix);
        }

        /// <summary>
        /// Set from the game object in Awake and used to instantiate missions and factions.
        /// </summary>
        public DefRepository Repo;

        /// <summary>
        /// Supplies the participant turn order, the default mission, the environment and wild beast
        /// factions, and the parcel names excluded from the waypoint check.
        /// </summary>
        public TacticalLevelControllerDef TacticalLevelControllerDef;

        public LoadingTipsController LoadingTips;

        /// <summary>
        /// Index into Factions of the faction whose turn it is. It is set to 0 in CreateFactions,
        /// restored from saves and advanced with wrap-around in NextTurnCrt.
        /// </summary>
        private int _currentFactionIndex;

        /// <summary>
        /// Created in OnLevelStart and finished in OnLevelEnd.
        /// </summary>
        public TacSituationCache SituationCache;

        protected int _firingSlowdownRefCount;

        /// <summary>
        /// Handle of the running turn loop, which OnLevelEnd stops. TurnIsPlaying reads it.
        /// </summary>
        private IUpdateable _nextTurnUpdateable;

        private TacMissionResult _missionResult;

        /// <summary>
        /// The single path request reused by GetAiPathRequest.
        /// </summary>
        private TacticalPathRequest _pathRequest;

        /// <summary>
        /// Factions in turn order, with the environment and wild beast factions last. Filled during
        /// loading and cleared at level end.
        /// </summary>
        public List<TacticalFaction> Factions { get; } = new List<TacticalFaction>();

        /// <summary>
        /// The controller's own timing. Turn play, overwatch and weapon coroutines run on it, and
        /// Awake chains it under the game timing.
        /// </summary>
        public Timing Timing { get; } = new Timing();

        public TacticalAbilityReportContainer TacticalAbilityReports { get; private set; } = new TacticalAbilityReportContainer();

        /// <summary>
        /// Runtime defs of these types are cleared from the repository at level end.
        /// </summary>
        private static readonly Type[] _clearRuntimeDefs = new Type[]
        {
            typeof(ViewElementDef),
            typeof(CharacterBodyStateDef),
            typeof(ComponentSetDef),
            typeof(InventorySupplementComponentDef)
        };

        /// <summary>
        /// Retaliation abilities are checked with these disabled states ignored. A return fire can
        /// therefore happen even with no uses left this turn, too few action points, no valid
        /// target, unselected equipment or unmet requirements.
        /// </summary>
        public static readonly IgnoredAbilityDisabledStatesFilter ReactiveShotFilter = new IgnoredAbilityDisabledStatesFilter(new AbilityDisabledState[]
        {
            AbilityDisabledState.NoMoreUsesThisTurn,
            AbilityDisabledState.NotEnoughActionPoints,
            AbilityDisabledState.NoValidTarget,
            AbilityDisabledState.EquipmentNotSelected,
            AbilityDisabledState.RequirementsNotMet
        });

        /// <summary>
        /// Timing scale added to the shooter while return fire plays, and removed when the
        /// ReturnFire coroutine stops.
        /// </summary>
        public float ReturnFireTimeScale = 0.03f;

        /// <summary>
        /// When false, ReturnFire ends at once and no retaliation runs.
        /// </summary>
        public bool IsReturnFireEnabled { get; set; } = true;

        /// <summary>
        /// Added to the overwatch target's timing for the whole overwatch sequence.
        /// </summary>
        public float OverwatchTimeScale = 0.1f;

        /// <summary>
        /// Added to the damage receiver, and to the vehicle it is mounted on, while a shot at it
        /// plays.
        /// </summary>
        public float FireTargetTimeScale = 0.1f;

        public float FirstPersonShootingTimeScale = 0.1f;

        /// <summary>
        /// Replaced from save data when the save has statistics. Bodypart damage figures for the
        /// mission result are read from it.
        /// </summary>
        public TacticalGameplayStatistics GameplayStatistics = new TacticalGameplayStatistics();

        public RefCountedBool AnyTerrainMovingInYuggothMission { get; private set; } = new RefCountedBool();

        public delegate void ActorDeathHandler(DeathReport deathReport);

        public delegate void ActorMovedHandler(TacticalActorBase actor, Vector3 prevPos, Quaternion prevRot);

        public delegate void ActorMovedInNewTileHandler(TacticalActorBase actor, Vector3 oldTilePos, Vector3 newTilePost);

        public delegate void ActorEventHandler(TacticalActor actor);

        public delegate void GameOverEventHandler(TacticalLevelController level);

        public delegate void NewTurnEventHandler(TacticalFaction prevFaction, TacticalFaction nextFaction);

        public delegate void AbilityEventHandler(TacticalAbility ability, object parameter);

        public delegate void OverwatchExecutedHandler(TacticalAbilityTarget overwatchTarget, GameObject overwatchActor);

        public delegate void ActorEnteringPlayHandler(TacticalActorBase actor);

        public delegate void ActorExitedPlayHandler(TacticalActorBase actor);

        public delegate void ActorFactionChangedHandler(TacticalActorBase actor, TacticalFaction prevFaction);

        public delegate void ObjectiveTriggeredHandler(TacticalObjective objective, TacticalActorBase actor);

        public delegate void FactionKnowledgeChangedHandler(TacticalFaction faction);

        public delegate void ActorItemHandler(PhoenixPoint.Tactical.Entities.Equipments.TacticalItem item, TacticalActor actor);

        /// <summary>
        /// Receives the flag passed to ActivateFiringSlowdown, not the reference-counted state.
        /// </summary>
        public delegate void FiringSlowdownActivatedHandler(bool activated);
    }
}
