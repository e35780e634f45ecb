/*
 * Assembles a tactical map from parcel scenes while the level loads. Initialize registers this
 * component as a level state listener and queues the LoadParcels coroutine on the level, either at
 * once or on the NotLoaded to Loading step. LoadParcels first fills
 * TacGameParams.MapPlotInstanceData, through the Phoenix base path, by validating existing data,
 * or by generating new data. It then loads each parcel scene additively, instantiates parcels at
 * their placeholders, merges scene object ids into the plot scene and unloads the source scenes.
 * Last, it sets the playable bounds and the map border. The console command LoadMap builds
 * tactical params and hands them to the game to start a level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Levels.Nav;
using Base.Levels.SceneObjectIds;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game.LevelParams.Defs;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using UnityEngine;
using UnityEngine.SceneManagement;
using GameConsole = Base.Utils.GameConsole;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
    /// <summary>
    /// Initialize tags the GameObject with "MapPlot" so FindInScene can locate it. UpdatableBounds
    /// and GetDefaultBounds expose the plot's playable area to the required BoundsUpdater.
    /// </summary>
    [RequireComponent(typeof(BoundsUpdater))]
    public class MapPlot : DefineableBehavior, IBoundsUpdatable, ILevelStateListener, Base.Core.IValidated
    {
        /// <summary>
        /// Initialize assigns this from the level that owns the GameObject. TacGameParams and
        /// PlotGeneration dereference it, so they fail if used before Initialize.
        /// </summary>
        [NonSerialized]
        public Level Level;

        /// <summary>
        /// Set to the layout's BreachingPoints only when Phoenix base plot generation returned
        /// instance data; otherwise it keeps its previous value.
        /// </summary>
        [NonSerialized]
        public int RemainingBreachPoints;

        public MapPlotDef MapPlotDef => this.Def<MapPlotDef>();

        /// <summary>
        /// The cast assumes the level was started with TacticalGameParams; any other params type
        /// throws InvalidCastException.
        /// </summary>
        public TacticalGameParams TacGameParams => (TacticalGameParams)Level.LevelParams;

        public MapPlotGenerationData PlotGeneration => TacGameParams.MapPlotGenerationData;

        /// <summary>
        /// Initialization is held back until the game has at least one level.
        /// </summary>
        protected override bool CanInitialize() => GameUtl.GameComponent<Base.Core.Game>().HasAnyLevels;

        public override void Initialize()
        {
            base.Initialize();

            this.gameObject.tag = Tag;

            Level = GameUtl.LevelComponentOf(gameObject);         
            Level.AddLevelStateListener(this);

            ShouldGeneratePhoenixBase();

            if (Level.CurrentState == Level.State.Loading)
            {
                AddLoadParcelsWaitToLevel(Level);
            }
        }

        public override void Done()
        {
            // LoadParcels clears _loadParcelsCrt as soon as it starts running, so a non-null value
            // means the coroutine is queued but not started, and only then is the wait cancelled.
            if (_loadParcelsCrt != null)
            {
                Level.CancelWaiting(_loadParcelsCrt);
            }

            // Unregistering stops state changes that come after teardown from queueing parcel
            // loading on this component.
            Level.RemoveLevelStateListener(this);
            base.Done();
        }

        /// <summary>
        /// With -1, each load draws its seed from SharedData.Random. Any other value feeds
        /// System.Random directly, so generation and validation repeat the same choices on every
        /// load.
        /// </summary>
        [GameConsole.ConsoleVariable(Description = "Sets the seed for random map generation. Set to -1 for random seed.")]
        public static int RandomMapSeed = -1;

        /// <summary>
        /// A negative value keeps the generation data's local time. Values 0 to 23 set that hour on
        /// a fixed date. Values above 23 make the DateTime constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        [GameConsole.ConsoleVariable(Description = "Sets the hour of day for random map generation.")]
        public static int PlotHourOfDay = -1;

        private static string Tag = "MapPlot";

        /// <summary>
        /// Returns null when no object carries the tag. If several do, FindWithTag returns only one
        /// of them.
        /// </summary>
        public static MapPlot FindInScene()
        {
            var go = GameObject.FindWithTag(Tag);
            return go == null ? null : go.GetComponent<MapPlot>();
        }

        private IEnumerator<NextUpdate> _loadParcelsCrt;

        #region ILevelStateListener

        public int LevelListenerPriority => -1000;

        public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
        {
            // Parcel loading is queued only on the NotLoaded to Loading step; Initialize covers a
            // level that is already Loading.
            if (newState != Level.State.Loading || prevState != Level.State.NotLoaded) return;
            AddLoadParcelsWaitToLevel(level);
        }

        #endregion

        private void AddLoadParcelsWaitToLevel(Level level)
        {
            // The same iterator is stored and queued, so Done can pass it to CancelWaiting.
            level.WaitFor(_loadParcelsCrt = LoadParcels(), -1500);
        }

        // we know we will need this so lets wrap it into one place for ease of changing
        public List<MapParcelPositionComponent> GetMapParcelPositionComponents()
        {
            // Objects that carry the placeholder tag but lack the component are dropped. The order
            // is whatever FindGameObjectsWithTag returns.
            return GameObject.FindGameObjectsWithTag(MapParcelPositionComponent.Tag)
                .Select(go => new {go, parcelPos = go.GetComponent<MapParcelPositionComponent>()})
                .Where(a => a.parcelPos != null)
                .Select(a => a.parcelPos)
                .ToList();
        }

        /// <summary>
        /// Three cases. Existing instance data is rebuilt as a Phoenix base plot when the mission
        /// asks for one, then validated with the seeded rng. Without existing data, the seed and
        /// optional hour are written to the generation data, and then either a base plot is built
        /// or MapPlotDef generates fresh instance data.
        /// </summary>
        private void GenerateInstanceData()
        {
            //Randomize seed with some entropy, so we dont get the same level
            var sd = GameUtl.GameComponent<SharedData>();
            // For example, RandomMapSeed 42 gives System.Random(42) on every load, so every load
            // produces the same plot.
            var seed = RandomMapSeed == -1 ? sd.Random.Next() : RandomMapSeed;

            var rng = new System.Random(seed);

            if (TacGameParams.MapPlotInstanceData != null)
            {
                if (ShouldGeneratePhoenixBase())
                {
                    SetupPhoenixBasePlot(rng);
                }
                MapPlotDef.ValidateInstanceData(TacGameParams.MapPlotInstanceData, TacGameParams.MapPlotGenerationData, rng);
                return;
            }

            var genData = PlotGeneration;
            genData.RandomSeed = seed;
            if (PlotHourOfDay >= 0)
            {
                // With PlotHourOfDay 18, local time becomes 18:00 on a fixed date; only the hour
                // is controlled.
                genData.LocalTime = (UnityDateTime)new DateTime(2008, 6, 1, PlotHourOfDay, 0, 0);
            }

            if (ShouldGeneratePhoenixBase())
            {
                SetupPhoenixBasePlot(rng);
                return;
            }

            TacGameParams.MapPlotInstanceData = MapPlotDef.GenerateInstanceData(genData, rng);
        }

        /// <summary>
        /// The layout comes from GetPhoenixBaseLayout, which may first regenerate it. If the
        /// generator returns null, RemainingBreachPoints keeps its previous value.
        /// </summary>
        private void SetupPhoenixBasePlot(System.Random rng)
        {
            var layout = GetPhoenixBaseLayout();
            TacGameParams.MapPlotInstanceData = PhoenixBasePlotGenerationDef.GeneratePlotInCurrentScene(layout, this, rng);
            if (TacGameParams.MapPlotInstanceData != null)
            {
                RemainingBreachPoints = layout.BreachingPoints;
            }
        }

        /// <summary>
        /// All placeholder transforms are gathered first, so each enabled IPlotLoadable below any
        /// placeholder receives the complete list along with its own placeholder. The cast means
        /// each loadable must be a Behaviour.
        /// </summary>
        private void OnAllParcelsLoaded()
        {
            var allPosComponents = this.GetMapParcelPositionComponents();
            var parcelTransforms = new List<Transform>();
            for (var i = 0; i < allPosComponents.Count; i++)
            {
                parcelTransforms.Add(allPosComponents[i].transform);
            }

            foreach (var parcelTransform in parcelTransforms)
            {
                foreach (var loadable in parcelTransform.GetComponentsInChildren<IPlotLoadable>())
                {
                    if (((Behaviour)loadable).enabled)
                    {
                        loadable.OnAllPlotParcelsLoaded(parcelTransforms, parcelTransform, this);
                    }
                }
            }
        }

        private IEnumerator<NextUpdate> LoadParcels()
        {
            // Clearing the field at the first step tells Done that the wait no longer needs
            // cancelling.
            _loadParcelsCrt = null;
            GenerateInstanceData();

            // ToDictionary throws on a duplicate PositionId, so two placeholders sharing an id
            // stop loading here.
            var parcelPositions = GetMapParcelPositionComponents()
                .ToDictionary(comp => comp.PositionId);

            foreach (var parcelPos in parcelPositions.Values)
            {
                // GetComponentsInChildren also returns the placeholder's own component, which the
                // reference check skips. Any other id target below a placeholder is logged as an
                // error.
                foreach (var positionTarget in parcelPos.GetComponentsInChildren<ISceneObjectIdTarget>())
                {
                    if (!ReferenceEquals(positionTarget, parcelPos))
                    {
                        Debug.LogError($"Parcel placeholder {parcelPos.gameObject.name} contains gameplay component {positionTarget}. That will cause problems.", (UnityEngine.Object)positionTarget);
                    }
                }
            }

            // Every parcel instance must name an existing placeholder; otherwise the exception
            // ends the coroutine. TargetInPlot binds each instance to its placeholder for later
            // instantiation.
            foreach (var parcelInst in TacGameParams.MapPlotInstanceData.ParcelInstances)
            {
                if (!parcelPositions.ContainsKey(parcelInst.MapParcelPositionId))
                {
                    throw new Exception($"MapParcelPositionId {parcelInst.MapParcelPositionId} for parcel '{parcelInst.MapParcelDef}' not found! Has the plot/parcel been modified without saving the plot?");
                }

                parcelInst.TargetInPlot = parcelPositions[parcelInst.MapParcelPositionId];
            }

            //Get scene names and add them to Level additional scenes
            var sceneNames =
                TacGameParams.MapPlotInstanceData.ParcelInstances.Select(
                        parcelInst => parcelInst.MapParcelDef.Scene.SceneName)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
            // Names are deduplicated case-insensitively, so a scene used by several parcel
            // instances loads once. They stay registered as additional level scenes until all
            // parcels are built.
            Level.AdditionalSceneNames.AddRange(sceneNames);

            // Unity puts objects created without an explicit scene into the active scene, so this
            // keeps them out of parcel scenes that are unloaded below.
            SceneManager.SetActiveScene(gameObject.scene);

            INavMesh navMesh = Level.GetComponent<NavMeshMap>().INavMesh;
            SceneObjectIdsComponent plotSceneObjectIds =
                SceneObjectIdsComponent.GetForScene(gameObject.scene, false);

            foreach (var sceneName in sceneNames)
            {
                var scene = SceneManager.GetSceneByName(sceneName);
                // A scene that is already loaded is reused. Otherwise it is loaded additively and
                // looked up again, because the handle fetched before loading is stale.
                if (!scene.isLoaded)
                {
                    Debug.Log($"Loading scene {sceneName} {LoadSceneMode.Additive}");
                    yield return Timing.Current.WaitFor(SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive));
                    scene = SceneManager.GetSceneByName(sceneName);
                }

                var parcelOriginal = UnityUtil.GetComponent<MapParcel>(scene, false);
                if (parcelOriginal == null)
                {
                    Debug.Log($"{sceneName} does not have a map parcel");
                }

                // Navigation is generated once per parcel scene, and only when at least one
                // instance of its def sits at a placeholder whose position is not Fake.
                if (TacGameParams.MapPlotInstanceData.ParcelInstances.Any(
                        inst => inst.MapParcelDef == parcelOriginal.MapParcelDef &&
                                !inst.TargetInPlot.ParcelPosition.Fake))

                {
                    yield return Timing.Current.Call(parcelOriginal.GenerateParcelNavigation(navMesh));
                }

                var parcelInstances = new List<MapParcelInstance>();
                SceneObjectIdsComponent parcelSceneObjectIds =
                    SceneObjectIdsComponent.GetForScene(parcelOriginal.gameObject.scene, true);
                if (parcelSceneObjectIds != null)
                {
                    parcelSceneObjectIds.transform.SetParent(parcelOriginal.gameObject.transform);
                }

                // Every instance whose def uses this scene is built from the same loaded original,
                // one per placeholder.
                foreach (var parcelInst in from parcelInst in TacGameParams.MapPlotInstanceData.ParcelInstances
                                           where sceneName.Equals(parcelInst.MapParcelDef.Scene.SceneName, StringComparison.OrdinalIgnoreCase)
                                           select parcelInst)
                {
                    //generate the actual instance of the parcel based on the instance data given to us
                    parcelOriginal.Instantiate(PlotGeneration, parcelInst, navMesh);

                    // An id component that ends up under the placeholder is merged into the plot
                    // scene's ids, together with the placeholder's own id, and then destroyed.
                    // This leaves one id table for the plot scene.
                    SceneObjectIdsComponent sceneObjectIdsComponentInParcel = parcelInst.TargetInPlot.GetComponentInChildren<SceneObjectIdsComponent>();
                    if (sceneObjectIdsComponentInParcel != null)
                    {
                        var objIdOfComponent = SceneObjectIdsComponent.GetIdInScene(
                            parcelInst.TargetInPlot.gameObject,
                            parcelInst.TargetInPlot.gameObject.scene,
                            false);

                        plotSceneObjectIds.MergeWith(sceneObjectIdsComponentInParcel, objIdOfComponent);
                        Destroy(sceneObjectIdsComponentInParcel.gameObject);
                    }

                    parcelInstances.Add(parcelInst);
                }

                // The condition matches ShouldGeneratePhoenixBase. Facility ids are assigned per
                // scene, using only the instances created from that scene.
                if (TacGameParams?.MissionDef?.MissionData?.UsePhoenixBaseLayout == true)
                {
                    PhoenixBasePlotGenerationDef.AssignStructuralTargetsFacilityID(TacGameParams.MissionDef.MissionData.PhoenixBaseLayout, parcelInstances);
                }

                // The source scene is unloaded only after every instance of it has been created.
                yield return Timing.Current.WaitFor(SceneManager.UnloadSceneAsync(sceneName));
            }

            //Remove additional scenes from level
            Level.AdditionalSceneNames.RemoveAll(s => sceneNames.Contains(s, StringComparer.OrdinalIgnoreCase));

            OnAllParcelsLoaded();
            var baseMap = Level.GetComponent<BaseMap>();

            // For Phoenix base missions the playable area is recomputed from all placeholder
            // bounds. Assigning through UpdatableBounds also moves the border.
            if (ShouldGeneratePhoenixBase())
            {
                var parcelPositionsList = new List<MapParcelPosition>();
                foreach (var parcelPosition in GetMapParcelPositionComponents())
                {
                    parcelPositionsList.Add(parcelPosition.ParcelPosition);
                }

                UpdatableBounds = MapPlotDef.GetParcelBounds(parcelPositionsList);
            }

            // Only x and z are rounded to whole units before the base map gets the area. The
            // border is then refreshed from the def's area.
            Bounds playableArea = AlignBounds(MapPlotDef.PlayableArea);
            baseMap.SetBounds(playableArea);
            UpdateMapBorder();
        }

        /// <summary>
        /// Mathf.Round rounds halves to even. For example, min (0.4, 2, -3.6) and max (10.5, 8,
        /// 7.2) become min (0, 2, -4) and max (10, 8, 7).
        /// </summary>
        public static Bounds AlignBounds(Bounds bounds)
        {
            bounds.min = new Vector3(Mathf.Round(bounds.min.x), bounds.min.y, Mathf.Round(bounds.min.z));
            bounds.max = new Vector3(Mathf.Round(bounds.max.x), bounds.max.y, Mathf.Round(bounds.max.z));

            return bounds;
        }

        private void SchedulerKillOnException(IUpdateable upd, Exception e)
        {
            Debug.Log("Loading exception FIX: " + e.ToString() + " at " + e.Source);
            
            Debug.LogError("Map load failed! Everything will likely be broken now!! Trying to exit");
        }

        /// <summary>
        /// When the id is unknown, a new position gets a freshly created id and the requested id is
        /// discarded. Callers must read the returned position's Id. Non-temporary positions are
        /// also added to the def's list.
        /// </summary>
        public MapParcelPosition GetParcelPositionForId(SceneObjectId positionId, bool isTemporaryPosition = false)
        {
            var position = MapPlotDef.ParcelPositions.FirstOrDefault(p => p.Id == positionId);
            if (position == null)
            {
                // create a temporary position
                positionId = SceneObjectId.CreateNew();
                position = new MapParcelPosition { Id = positionId };
                position.Validate();

                if (!isTemporaryPosition)
                    MapPlotDef.ParcelPositions.Add(position);
            }

            return position;
        }

        /// <summary>
        /// The value is stored on MapPlotDef, so every plot sharing that def sees it. Equal values
        /// are ignored, so the border moves only on a real change.
        /// </summary>
        public Bounds UpdatableBounds
        {
            get => MapPlotDef.PlayableArea;
            set
            {
                if (MapPlotDef.PlayableArea == value) return;
                MapPlotDef.PlayableArea = value;
                UpdateMapBorder();
            }
        }

        public Bounds GetDefaultBounds()
        {
            return MapPlotDef.GetParcelBounds();
        }

        /// <summary>
        /// The border is placed at the max x, min z corner and scaled to the footprint, keeping its
        /// own y. For example, min (0,0,0) and max (40,5,30) give position (40, y, 0) and scale
        /// (40, y, 30). A null result from FindOrCreate leaves everything unchanged.
        /// </summary>
        private void UpdateMapBorder()
        {
            var bounds = MapPlotDef.PlayableArea;
            var border = UnityUtil.FindOrCreate("/Map_Border", false)?.transform;

            if (border == null)
            {
                return;
            }

            border.position = new Vector3(bounds.max.x, border.position.y, bounds.min.z);
            border.localScale = new Vector3(bounds.size.x, border.localScale.y, bounds.size.z);
        }

        /// <summary>
        /// The scene argument is matched against build paths as a lowercase suffix, so "abc"
        /// matches any path ending in "abc.unity". The mission comes from the first tactical params
        /// def whose name contains the argument, falling back to the default level params. The
        /// current level then finishes with a request to load the new one.
        /// </summary>
        [GameConsole.ConsoleCommand(Command = "loadmap", Description = "(scene name) (random seed) [plot/parcel tags] - loads a level from the specified scene name")]
        public static void LoadMap(GameConsole.IConsole console, string sceneName, int randomSeed,
            params string[] tags)
        {
            var target = Path.ChangeExtension(sceneName, ".unity").ToLowerInvariant();

            string fullPath = null;
            for (var i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
            {
                var path = SceneUtility.GetScenePathByBuildIndex(i);
                if (path?.ToLowerInvariant().EndsWith(target) == true)
                {
                    fullPath = path;
                    break;
                }
            }

            if (fullPath == null)
            {
                throw new GameConsole.ConsoleCommandException("Scene '" + sceneName + "' is not in the project build settings");
            }

            var sharedData = GameUtl.Game().GetComponent<PhoenixPoint.Common.Core.SharedData>();

            var levelParamsDef = GameUtl.GameComponent<DefRepository>().GetAllDefs<TacticalLevelParamsDef>()
                .Where(tlp => tlp.name.ToLowerInvariant().Contains(sceneName.ToLowerInvariant())).ToList();

            var tlpParams = (TacticalGameParams)sharedData.TacticalLevelDef?.DefaultLevelParamsDef?.LevelParams;

            var tacGameParams = new TacticalGameParams
            {
                MissionDef = levelParamsDef.Count > 0
                    ? levelParamsDef[0].TacticalGameParams.MissionDef
                    : tlpParams?.MissionDef,
                MapPlotGenerationData = new MapPlotGenerationData()
            };

            var genData = tacGameParams.MapPlotGenerationData;
            genData.RandomSeed = randomSeed;
            // Tags are replaced by the command arguments. Local time is copied from the default
            // params when they exist.
            genData.Tags.Clear();
            genData.Tags.AddRange(tags);
            if (tlpParams?.MapPlotGenerationData != null)
            {
                genData.LocalTime = tlpParams.MapPlotGenerationData.LocalTime;
            }

            var bindings = new LevelSceneBinding
            {
                LevelDef = sharedData.TacticalLevelDef,
                LevelScenes = new List<SceneReference>
                {
                    new SceneReference
                    {
                        ScenePath = sceneName
                    }
                },
                LevelParams = tacGameParams
            };

            GameUtl.GameComponent<Game.PhoenixGame>()
                .FinishLevel(new LoadLevelGameResult(bindings));
        }

        private bool ShouldGeneratePhoenixBase()
        {
            return TacGameParams?.MissionDef?.MissionData?.UsePhoenixBaseLayout == true;
        }

        /// <summary>
        /// An invalid layout is replaced by a generated one and stored back in the mission data, so
        /// later calls reuse it. Returns null when there is no mission data.
        /// </summary>
        private PhoenixBaseLayoutData GetPhoenixBaseLayout()
        {
            var missionData = TacGameParams?.MissionDef?.MissionData;
            if (missionData != null)
            {
                if (!missionData.PhoenixBaseLayout.IsValidLayout)
                {
                    missionData.PhoenixBaseLayout = GeneratePhoneixBaseTacticalLayout();
                }

                return missionData.PhoenixBaseLayout;
            }

            return null;
        }

        /// <summary>
        /// The layout is built from the base template using the generation data's seed, then
        /// converted to tactical data with the GenerateFakes setting.
        /// </summary>
        private PhoenixBaseLayoutData GeneratePhoneixBaseTacticalLayout()
        {
            return TacGameParams.BaseTemplate
                .CreateBaseLayout(TacGameParams.BaseLayoutDef, TacGameParams.MapPlotGenerationData.RandomSeed)
                .GenerateTacticalLayoutData(TacGameParams.GenerateFakes);
        }
    }
}
