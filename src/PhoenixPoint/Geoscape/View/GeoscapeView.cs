/*
 * Runs the globe view: InitView builds one GeoscapeViewContext, subscribes to map, log, timing,
 * tutorial and viewer-faction events, and re-raises most of them as this class's own events for UI
 * modules. Screens are GeoscapeViewState objects kept on a StateStack. The To… methods push,
 * replace or clear that stack directly, while modals, cutscenes, tutorial steps and geoscape
 * events are queued on a GeoscapeViewSwitchQuery that Update drains before updating the stack.
 * Each frame Update also raycasts the cursor onto the globe to track the hovered site, shows a
 * coloured link marker from the selected vehicle, and refreshes the level when the field of view
 * changes. Vehicle routes are drawn as pooled link objects kept per vehicle. InitView must run
 * before the other members, and CleanupView unwires everything and drops the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Eventus;
using Base.Input;
using Base.Lighting;
using Base.UI;
using Base.UI.VideoPlayback;
using Base.Utils;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using Base.View;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Geoscape.Cameras;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers;
using PhoenixPoint.Geoscape.View.ViewControllers.Modal;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using PhoenixPoint.Geoscape.View.ViewModules;
using PhoenixPoint.Geoscape.View.ViewStates;
using PhoenixPoint.Tactical.Entities.Equipments;
using ValneTix.ConsoleCursors;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PhoenixPoint.Geoscape.View
{
    public class GeoscapeView : GameView
    {
        /// <summary>
        /// The vehicle events below are forwarded only from the faction currently wired by
        /// SetViewerFactionWiring, so they stop when the viewer faction is replaced or the view is
        /// cleaned up.
        /// </summary>
        public event Action<GeoVehicle> FactionVehicleSiteVisited;

        public event Action<GeoVehicle, bool> FactionVehicleArrived;

        public event Action<GeoVehicle> FactionVehicleAdded;

        public event Action<GeoVehicle> FactionVehicleRemoved;

        public event Action<GeoVehicle> FactionVehicleTravelStarted;

        public event Action<GeoVehicle> FactionVehicleRefill;

        /// <summary>
        /// Raised with no arguments whenever the sites a vehicle can reach may have changed: when
        /// ConsiderBuildingRefuelStation is set, when a vehicle reaches its maintenance limit and
        /// when a repair completes.
        /// </summary>
        public event Action ForceVehicleReachableSitesUpdate;

        public event Action<GeoSite> SiteMissionChanged;

        public event Action<GeoFaction> FactionObjectivesChanged;

        public event Action<GeoSite, GeoFaction, GeoFaction> FactionSiteOwnerChanged;

        public event Action<GeoSite, GeoSiteAddonDef> FactionSiteAddonsChanged;

        /// <summary>
        /// Raised only for sites the viewer faction can see; SiteVisiblityChanged is raised only
        /// when the inspector passed by the map is the level's viewer faction.
        /// </summary>
        public event Action<GeoSite> SiteStateChanged;

        public event Action<GeoSite> SiteVisiblityChanged;

        /// <summary>
        /// Raised once per change of hovered site, not every frame, and with null when the cursor
        /// leaves all sites.
        /// </summary>
        public event Action<GeoSite> SiteMouseHover;

        public event Action<Wallet, ResourcePack, OperationReason> FactionResourcesChanged;

        public event Action FactionIncomeChanged;

        public event Action<ModalType> OnModalClosed;

        /// <summary>
        /// This event and OnHideViewState relay the state stack's enter and exit callbacks, with
        /// each state cast to GeoscapeViewState.
        /// </summary>
        public event Action<GeoscapeViewState, StateStackSwitchReason> OnShowViewState;

        public event Action<GeoscapeViewState, StateStackSwitchReason> OnHideViewState;

        /// <summary>
        /// Arguments are old value, new value and modification, passed on unchanged from the alien
        /// faction.
        /// </summary>
        public event Action<int, int, int> SDIChanged;

        [HeaderAttribute("General visuals")]
        public string TimeFormat = "hh\\:mm";

        public bool SkipnDeployemntScreen;

        public GeoscapeLogMessagesDef LogMessagesDef;

        public InputSetDef LoadingScreenInputSet;

        [HideInInspector]
        public GeoscapeModulesData GeoscapeModules;

        [HideInInspector]
        public CommonModulesData CommonModules;

        public VideoPlaybackSourceDef IntroCinematicDef;

        public VideoPlaybackSourceDef AlienVictoryCinematicDef;

        public VideoPlaybackSourceDef BasesLostCinematicDef;

        /// <summary>
        /// Evaluated at the camera's current field of view to get the search radius, in EarthUnits,
        /// that proximity selection uses for joystick input.
        /// </summary>
        public AnimationCurve InteractableFoV;

        public GeoscapeMissionCinematicSettingsDef MissionCinematicsSettingsDef;

        [HeaderAttribute("Lighting Settings")]
        public LightingSettingsDef EditSolderLightingSettings;

        [HeaderAttribute("Site visual elements")]
        [LinkableUIAsset]
        public GeoSiteDetailsVisualsController SiteDetailsPrefab;

        [LinkableUIAsset]
        public FactionFunctionalityTagDef HavenDetailsFactionFunctionalityTagDef;

        public ResourcesUIDataDef ResourcesUI;
        public GeoMap Map { get; private set; }

        public GeoscapeGlobeMarkers Markers { get; private set; }

        public GeoActor SelectedActor { get; private set; }

        /// <summary>
        /// SDI and MaxSDI read through _context, so they are valid only between InitView and
        /// CleanupView.
        /// </summary>
        public int SDI => _context.Level.AlienFaction.SDI;

        public int MaxSDI => _context.Level.AlienFaction.MaxSDI;

        public LightingSettingsDef DefaultLightingSettings { get; private set; }

        public bool HavenDetailsFunctionalityUnlocked => _context.ViewerFaction.GameTags.Contains(HavenDetailsFactionFunctionalityTagDef);

        /// <summary>
        /// Evaluates to false when the viewer faction is not a GeoPhoenixFaction.
        /// </summary>
        public bool HavenRecruitFunctionalityUnlocked => (_context.ViewerFaction as GeoPhoenixFaction)?.RecruitmentFunctionalityUnlocked ?? false;

        public bool ConsiderBuildingRefuelStation
        {
            get
            {
                return _considerBuildingRefuelStation;
            }
            set
            {
                // Every assignment raises ForceVehicleReachableSitesUpdate, even when the new
                // value equals the old one.
                _considerBuildingRefuelStation = value;
                ForceVehicleReachableSitesUpdate?.Invoke();
            }
        }

        /// <summary>
        /// When true, research completion still pauses the game but opens no modal, and raised
        /// geoscape events queue no event state.
        /// </summary>
        public bool SuppressEvents;

        private bool _considerBuildingRefuelStation;

        /// <summary>
        /// Holds the data of the latest research-complete modal; each modal's callback writes its
        /// own data back here before the handler reads it.
        /// </summary>
        private GeoResearchCompleteData _researchCompleteData;

        public IEnumerable<GeoscapeTimedEvent> TimedEventMessageCache => _context.Level.Log.TimedEvents;

        public GeoscapeViewState CurrentViewState => _statesStack.CurrentState as GeoscapeViewState;

        /// <summary>
        /// When true, the hover link starts from the selected vehicle's last queued destination and
        /// uses the range left after its queued route.
        /// </summary>
        public bool VehicleChainTravelInitiated;

        /// <summary>
        /// Set to true by ToDeploymentState and back to false by ResetViewState.
        /// </summary>
        public bool SetUiInDeploymentMode;

        private GeoscapeViewContext _context;

        /// <summary>
        /// Link objects pooled per vehicle: they are deactivated rather than destroyed and are
        /// reused by index when a route is drawn again.
        /// </summary>
        private readonly Dictionary<GeoVehicle, List<GameObject>> _vehicleTravelPaths = new Dictionary<GeoVehicle, List<GameObject>>();

        /// <summary>
        /// Starts at -1 so that the first Update always sees a change and calls UpdateForFov.
        /// </summary>
        private float _lastFrameFov = -1f;

        private StateStack<GeoscapeViewContext> _statesStack;

        /// <summary>
        /// Root canvases holding some UIModuleBehavior, gathered once in InitView; BindFields and
        /// the help-screen lookup search only these.
        /// </summary>
        private IList<Canvas> _topLevelCanvasesCache;

        private UIModuleHelpScreen _helpScreenModule;

        private FreeCursorController _freeCursorController;

        /// <summary>
        /// An index into the viewer faction's vehicle list as rebuilt on each call, not a vehicle
        /// reference, so after the list changes it can point at a different vehicle.
        /// </summary>
        private int _lastSelectedVehicle;

        private GeoSite _lastHighlightedSite;

        /// <summary>
        /// One pre-created hover marker for each of the three link types: out of reach, safe and
        /// unsafe.
        /// </summary>
        private Dictionary<GlobeMarkerType, GameObject> _highlightedPathsMarkers;

        /// <summary>
        /// The hover marker shown on the previous frame; SiteHover hides it on every call before it
        /// may show one again.
        /// </summary>
        private GameObject _lastHighlightedPath;

        private bool _showGeoscapeHelpScreen;

        /// <summary>
        /// Remembered so that its subscriptions can be removed when the viewer faction is replaced
        /// or cleared.
        /// </summary>
        private GeoFaction _currentWiredViewerFaction;

        private GeoSiteDetailsVisualsController _siteDetailsController;

        /// <summary>
        /// Holds prioritized state-switch requests until Update applies them, before the stack's
        /// own update.
        /// </summary>
        private GeoscapeViewSwitchQuery _viewSwichQuery;

        /// <summary>
        /// Non-null while a pause coroutine is pending, so repeated RequestGamePause calls start
        /// only one.
        /// </summary>
        private IUpdateable _requestPauseUpdateable;

        protected override void Awake()
        {
            base.Awake();
            // Map and Markers are taken from this object in Awake, so Markers exists before
            // InitView calls Markers.Initialize.
            Map = GetComponent<GeoMap>();
            Markers = GetComponent<GeoscapeGlobeMarkers>();
        }

        protected override void InitView()
        {
            base.InitView();
            GeoLevelController levelController = GetComponent<GeoLevelController>();
            GeoscapeEventSystem eventSystem = GetComponent<GeoscapeEventSystem>();
            // Removed again in CleanupView; the curtain callback ends the loading input override
            // that this method sets at its end.
            GameUtl.GameComponent<LevelSwitchCurtainController>().OnCurtainLifted += new Action(this.OnCurtainLifted);
            Markers.Initialize(levelController.SceneReferences.MarkersContainer);
            // Every view state on the stack, the sound component and the help-screen module share
            // this one context, so it must exist before any of them is set up.
            _context = new GeoscapeViewContext
            {
                Input = GameUtl.Game().GetComponent<InputController>(),
                Eventus = GameUtl.Game().GetComponent<EventusManager>(),
                Map = Map,
                View = this,
                CameraDirector = CameraDirector,
                Level = levelController,
                LevelStarted = true,
                LightingManager = GameUtl.Game().GetComponent<LightingManager>(),
                Sound = gameObject.GetComponent<GeoscapeSound>(),
                GeoscapeEventSystem = eventSystem
            };
            _context.Sound.InitSound(_context);
            LightingSettings lightingSettings = FindObjectOfType<LightingSettings>();
            DefaultLightingSettings = lightingSettings.LightingSettingsDef;
            this.CameraDirector.Hint(CameraHint.SwitchCamera, InitialCamera);
            this.CameraDirector.Hint(CameraHint.Orbit, levelController.SceneReferences.GlobeCollider.transform);
            GameObject geoscapeModulesInstance = MainUILayerDef.GeoscapeModulesUsed.GetIngameInstance(false);
            GeoscapeModules = geoscapeModulesInstance.GetComponent<GeoscapeModulesData>();
            GameObject commonModulesInstance = MainUILayerDef.CommonModulesUsed.GetIngameInstance(false);
            CommonModules = commonModulesInstance.GetComponent<CommonModulesData>();
            // The viewer faction is wired only after _context exists, because the wiring updates
            // _context.Level.Log.
            SetViewerFactionWiring(_context.Level.ViewerFaction);
            _context.Level.Map.SiteOwnerChanged += OnFactionSiteOwnerChanged;
            _context.Level.Map.SiteStateChanged += OnSiteStateChanged;
            _context.Level.Map.SiteVisibilityChanged += OnFactionSiteVisibilityChanged;
            _context.Level.Map.SiteMissionStarted += OnSiteMissionStarted;
            _context.Level.Map.SiteMissionEnded += OnSiteMissionEnded;
            _context.Level.Log.OnNewEntry += OnLogNewEntry;
            _context.Level.Log.OnNewTimedEvent += OnNewTimedEvent;
            _context.Level.Timing.OnPausedEvent += OnGamePaused;
            _context.Level.AlienFaction.SDIChanged += OnSDIChanged;
            _context.Level.Tutorial.OnShowTutorialStep += OnShowTutorialStep;
            _context.GeoscapeEventSystem.GeoscapeEventRaised += OnGeoscapeEventRaised;
            // The paths container parents these hover markers, and SiteHover only repositions and
            // toggles them, so no objects are created per frame.
            _highlightedPathsMarkers = new Dictionary<GlobeMarkerType, GameObject>();
            _highlightedPathsMarkers.Add(GlobeMarkerType.OutOfReachSiteLink, Instantiate(Instantiate(Markers.GetMarkerPrefab(GlobeMarkerType.OutOfReachSiteLink), Vector3.zero, default(Quaternion), _context.Level.SceneReferences.PathsContainer)));
            _highlightedPathsMarkers.Add(GlobeMarkerType.SafeSiteLink, Instantiate(Instantiate(Markers.GetMarkerPrefab(GlobeMarkerType.SafeSiteLink), Vector3.zero, default(Quaternion), _context.Level.SceneReferences.PathsContainer)));
            _highlightedPathsMarkers.Add(GlobeMarkerType.UnsafeSiteLink, Instantiate(Instantiate(Markers.GetMarkerPrefab(GlobeMarkerType.UnsafeSiteLink), Vector3.zero, default(Quaternion), _context.Level.SceneReferences.PathsContainer)));
            // Vehicle animations start in step with the current pause state; from then on
            // OnGamePaused keeps them in step.
            PauseVehicleAnimations(_context.Level.Timing.Paused);
            OptionsComponent optionsComponent = GameUtl.GameComponent<OptionsComponent>();
            // The help screen shows at boot unless the saved option turns it off; a missing option
            // counts as true.
            _showGeoscapeHelpScreen = optionsComponent.Options.Get("ShowGeoscapeHelpScreenOnBoot", defaultVal: true);
            _topLevelCanvasesCache = new List<Canvas>();
            Canvas[] canvases = FindObjectsOfType<Canvas>();
            // Only root canvases that contain at least one UI module are cached.
            foreach (Canvas canvas in canvases)
            {
                if (canvas.isRootCanvas && (UnityEngine.Object)canvas.GetComponentInChildren<UIModuleBehavior>() != null)
                {
                    ((ICollection<Canvas>)_topLevelCanvasesCache).Add(canvas);
                }
            }
            foreach (Canvas canvas in _topLevelCanvasesCache)
            {
                // Only the direct children of each cached canvas are checked, so a help-screen or
                // actions-bar module placed deeper is not found.
                foreach (Transform child in canvas.transform)
                {
                    if ((UnityEngine.Object)((Component)child).GetComponent<UIModuleHelpScreen>() != null)
                    {
                        _helpScreenModule = ((Component)child).GetComponent<UIModuleHelpScreen>();
                        _helpScreenModule.Context = _context;
                        _helpScreenModule.ShowHelpScreen(_showGeoscapeHelpScreen);
                    }
                    if ((UnityEngine.Object)((Component)child).GetComponent<UIModuleActionsBar>() != null)
                    {
                        ((Component)child).GetComponent<UIModuleActionsBar>().HelpButtonPressed += OnActionsHelpButtonPressed;
                    }
                }
            }
            if ((UnityEngine.Object)_freeCursorController == (UnityEngine.Object)null)
            {
                _freeCursorController = GameUtl.GetFreeCursorController();
            }
            if ((UnityEngine.Object)_freeCursorController == (UnityEngine.Object)null)
            {
                Debug.Log("Crosshair module in the GeoscapeView couldn't be found.");
            }
            // The free cursor is on only for joystick input; ToggleGamePadCursor switches it
            // later.
            _freeCursorController.SetFreeCursorActive(_context.Input.InputType == InputType.Joystick);
            // Routes that viewer-owned vehicles already have queued are drawn at start.
            foreach (GeoVehicle vehicle in _context.Map.Vehicles)
            {
                if (vehicle.Owner == _context.Level.ViewerFaction)
                {
                    DrawVehiclePathLinks(vehicle);
                }
            }
            // The stack and the switch query are created last; Update leaves both alone until the
            // stack holds a state.
            _statesStack = new StateStack<GeoscapeViewContext>(_context);
            _viewSwichQuery = new GeoscapeViewSwitchQuery(this, _statesStack);
            _statesStack.OnEnterState += StatesStack_OnEnterState;
            _statesStack.OnExitState += StatesStack_OnExitState;
            _siteDetailsController = Instantiate(SiteDetailsPrefab, _context.Level.SceneReferences.MarkersContainer);
            _siteDetailsController.gameObject.SetActive(value: false);
            // Input stays on the loading-screen set until the level curtain lifts and
            // OnCurtainLifted clears the override.
            _context.Input.RequestOverrideInputSet(LoadingScreenInputSet);
        }

        /// <summary>
        /// Moves every viewer-faction subscription from the previously wired faction to
        /// viewerFaction; passing null only removes them, as CleanupView does. _context must be
        /// set, because the level log's viewer faction is updated on every call, null included.
        /// </summary>
        internal void SetViewerFactionWiring(GeoFaction viewerFaction)
        {
            if (_currentWiredViewerFaction != null)
            {
                _currentWiredViewerFaction.VehicleVisitedSite -= OnFactionVehicleSiteVisited;
                _currentWiredViewerFaction.VehicleArrived -= OnFactionVehicleArrived;
                _currentWiredViewerFaction.VehicleRefill -= OnFactionVehicleRefill;
                _currentWiredViewerFaction.VehicleAdded -= OnFactionVehicleAdded;
                _currentWiredViewerFaction.VehicleRemoved -= OnFactionVehicleRemoved;
                _currentWiredViewerFaction.VehicleTravelStarted -= OnFactionVehicleTravelStarted;
                _currentWiredViewerFaction.VehicleReachingMaintenanceLimit -= OnFactionVehicleMaintenanceLimit;
                _currentWiredViewerFaction.VehicleRepairComplete -= OnVehicleRepairComplete;
                _currentWiredViewerFaction.Wallet.ResourcesChanged -= OnFactionResourcesChanged;
                _currentWiredViewerFaction.IncomeChanged -= OnFactionIncomeChanged;
                _currentWiredViewerFaction.ScannerAdded -= OnScannerAdded;
                _currentWiredViewerFaction.ResearchCompletedEventHandler -= OnFactionResearchCompleted;
                _currentWiredViewerFaction.ObjectivesChanged -= OnFactionObjectivesChanged;
                // Facility state changes exist only on GeoPhoenixFaction, so that handler is wired
                // apart from the others.
                if (_currentWiredViewerFaction is GeoPhoenixFaction oldPhoenixFaction)
                {
                    oldPhoenixFaction.OnFactionFacilityStateChanged -= OnFacilityStateChanged;
                }
            }
            _currentWiredViewerFaction = viewerFaction;
            if (_currentWiredViewerFaction != null)
            {
                _currentWiredViewerFaction.VehicleVisitedSite += OnFactionVehicleSiteVisited;
                _currentWiredViewerFaction.VehicleArrived += OnFactionVehicleArrived;
                _currentWiredViewerFaction.VehicleRefill += OnFactionVehicleRefill;
                _currentWiredViewerFaction.VehicleAdded += OnFactionVehicleAdded;
                _currentWiredViewerFaction.VehicleRemoved += OnFactionVehicleRemoved;
                _currentWiredViewerFaction.VehicleTravelStarted += OnFactionVehicleTravelStarted;
                _currentWiredViewerFaction.VehicleReachingMaintenanceLimit += OnFactionVehicleMaintenanceLimit;
                _currentWiredViewerFaction.VehicleRepairComplete += OnVehicleRepairComplete;
                _currentWiredViewerFaction.Wallet.ResourcesChanged += OnFactionResourcesChanged;
                _currentWiredViewerFaction.IncomeChanged += OnFactionIncomeChanged;
                _currentWiredViewerFaction.ScannerAdded += OnScannerAdded;
                _currentWiredViewerFaction.ResearchCompletedEventHandler += OnFactionResearchCompleted;
                _currentWiredViewerFaction.ObjectivesChanged += OnFactionObjectivesChanged;
            }
            // A null faction fails this type pattern, so clearing the wiring adds no handler here.
            if (_currentWiredViewerFaction is GeoPhoenixFaction newPhoenixFaction)
            {
                newPhoenixFaction.OnFactionFacilityStateChanged += OnFacilityStateChanged;
            }
            _context.Level.Log.SetViewerFaction(_currentWiredViewerFaction);
        }

        /// <summary>
        /// Clears the whole stack, pushes a fresh initial state and leaves deployment mode.
        /// </summary>
        public void ResetViewState(UIStateInitial.Params prms = null)
        {
            SetUiInDeploymentMode = false;
            _statesStack.SwitchToState(new UIStateInitial(prms), StateStackAction.ClearStackAndPush);
        }

        /// <summary>
        /// Yields skin data lazily: nothing is read until the caller enumerates, and the faction as
        /// it is at that moment is used. No duplicates are removed, so the same skin data can come
        /// out more than once.
        /// </summary>
        public IEnumerable<AddonSkinDataBase> GetAllItemsToBeLoaded(bool includeSoldiers = true, bool includeVehicles = true, bool includeStorageItems = true, bool includeCapturedCharacters = true)
        {
            foreach (GeoCharacter character in _context.ViewerFaction.Characters)
            {
                // A human passes only when includeSoldiers is true and a non-human only when
                // includeVehicles is true; for example, a human with includeSoldiers false is
                // skipped before either check on its items.
                if (!character.ClassDef.IsHuman || includeSoldiers)
                {
                    if (character.ClassDef.IsHuman || includeVehicles)
                    {
                        // Template body parts come from the class definition; after them the worn
                        // armour, equipment and inventory items are flattened into their item
                        // definitions.
                        foreach (AddonDef bodyPart in character.ClassDef.GetTemplateBodyparts().SelectMany((TacticalItemDef def) => def))
                        {
                            if (bodyPart.SkinData != null)
                            {
                                yield return bodyPart.SkinData;
                            }
                        }
                        IEnumerable<AddonDef> items = character.ArmourItems.Concat<GeoItem>((IEnumerable<GeoItem>)character.EquipmentItems).Concat<GeoItem>((IEnumerable<GeoItem>)character.InventoryItems).SelectMany((GeoItem geoItem) => geoItem.ItemDef);
                        foreach (AddonDef addon in items)
                        {
                            if (addon.SkinData != null)
                            {
                                yield return addon.SkinData;
                            }
                        }
                    }
                }
            }
            if (includeStorageItems)
            {
                // Storage items are keyed by definition, so each stored definition is flattened
                // once, however many copies are held.
                foreach (ItemDef storageItem in _context.ViewerFaction.ItemStorage.Items.Keys.SelectMany((ItemDef def) => def))
                {
                    if (storageItem.SkinData != null)
                    {
                        yield return storageItem.SkinData;
                    }
                }
            }
            // Captured units exist only on a GeoPhoenixFaction; for other factions, or when
            // captured characters are excluded, the sequence ends here.
            GeoPhoenixFaction geoPhoenixFaction = _context.ViewerFaction as GeoPhoenixFaction;
            if (!includeCapturedCharacters || geoPhoenixFaction == null)
            {
                yield break;
            }
            foreach (GeoTacUnit capturedUnit in geoPhoenixFaction.CapturedUnits)
            {
                foreach (AddonDef bodyPart in capturedUnit.ClassDef.GetTemplateBodyparts().SelectMany((TacticalItemDef def) => def))
                {
                    if (bodyPart.SkinData != null)
                    {
                        yield return bodyPart.SkinData;
                    }
                }
                // Captured units that are not GeoCharacter contribute only the body parts of their
                // class.
                if (!(capturedUnit is GeoCharacter capturedCharacter))
                {
                    continue;
                }
                IEnumerable<AddonDef> items = capturedCharacter.ArmourItems.Concat<GeoItem>((IEnumerable<GeoItem>)capturedCharacter.EquipmentItems).Concat<GeoItem>((IEnumerable<GeoItem>)capturedCharacter.InventoryItems).SelectMany((GeoItem geoItem) => geoItem.ItemDef);
                foreach (AddonDef addon in items)
                {
                    if (addon.SkinData != null)
                    {
                        yield return addon.SkinData;
                    }
                }
            }
        }

        /// <summary>
        /// With no characters given, all human characters in the viewer's vehicles and functioning
        /// sites are used, and an empty set makes the call do nothing. The requested action is
        /// honoured only when coming from the roster or the deployment roster; from any other state
        /// the new state replaces the top.
        /// </summary>
        public void ToCustomizeSoldierState(GeoCharacter initCharacter = null, IEnumerable<GeoCharacter> characters = null, StateStackAction action = StateStackAction.PushOnTop)
        {
            if (characters == null)
            {
                characters = GetFactionCharacters((GeoCharacter c) => c.ClassDef.CheckIsHuman());
            }
            if (characters.Count() == 0)
            {
                return;
            }
            if (_statesStack.CurrentState is UIStateGeoRoster || _statesStack.CurrentState is UIStateRosterDeployment)
            {
                _statesStack.SwitchToState(new UIStateCustomization(characters, initCharacter), action);
            }
            else
            {
                _statesStack.SwitchToState(new UIStateCustomization(characters, initCharacter), StateStackAction.ReplaceTop);
            }
        }

        public void ToEquipSoldierState(GeoCharacter initCharacter = null, IEnumerable<GeoCharacter> characters = null, StateStackAction action = StateStackAction.PushOnTop)
        {
            // The pause is requested before any check, so it takes effect even when the method
            // returns early.
            RequestGamePause();
            // Needs a human initCharacter, and a supplied list is also narrowed to humans, unlike
            // in ToCustomizeSoldierState.
            if (initCharacter == null)
            {
                return;
            }
            if (!initCharacter.ClassDef.CheckIsHuman())
            {
                return;
            }
            if (characters == null)
            {
                characters = GetFactionCharacters((GeoCharacter c) => c.ClassDef.CheckIsHuman());
            }
            else
            {
                // Where is lazy, so Count() below and the new state each run the filter over the
                // list separately.
                characters = characters.Where((GeoCharacter c) => c.ClassDef.CheckIsHuman());
            }
            if (characters.Count() == 0)
            {
                return;
            }
            if (_statesStack.CurrentState is UIStateGeoRoster || _statesStack.CurrentState is UIStateRosterDeployment)
            {
                _statesStack.SwitchToState(new UIStateEquipSoldier(characters, initCharacter), action);
            }
            else
            {
                _statesStack.SwitchToState(new UIStateEquipSoldier(characters, initCharacter), StateStackAction.ReplaceTop);
            }
        }

        public void ToCharacterProgressionState(GeoCharacter initCharacter, IEnumerable<GeoCharacter> characters = null, StateStackAction action = StateStackAction.PushOnTop)
        {
            // initCharacter may be null; only a non-human one stops the switch.
            if (initCharacter != null && !initCharacter.ClassDef.CheckIsHuman())
            {
                return;
            }
            if (characters == null)
            {
                characters = GetFactionCharacters((GeoCharacter c) => c.ClassDef.CheckIsHuman());
            }
            if (characters.Count() == 0)
            {
                return;
            }
            if (_statesStack.CurrentState is UIStateGeoRoster || _statesStack.CurrentState is UIStateRosterDeployment)
            {
                _statesStack.SwitchToState(new UIStateCharacterProgression(characters, initCharacter), action);
            }
            else
            {
                _statesStack.SwitchToState(new UIStateCharacterProgression(characters, initCharacter), StateStackAction.ReplaceTop);
            }
        }

        public void ToMutateState(GeoCharacter initCharacter, IEnumerable<GeoCharacter> characters = null, StateStackAction action = StateStackAction.PushOnTop)
        {
            // Follows the same rules as ToCharacterProgressionState but opens the mutation state.
            if (initCharacter != null && !initCharacter.ClassDef.CheckIsHuman())
            {
                return;
            }
            if (characters == null)
            {
                characters = GetFactionCharacters((GeoCharacter c) => c.ClassDef.CheckIsHuman());
            }
            if (characters.Count() == 0)
            {
                return;
            }
            if (_statesStack.CurrentState is UIStateGeoRoster || _statesStack.CurrentState is UIStateRosterDeployment)
            {
                _statesStack.SwitchToState(new UIStateMutate(characters, initCharacter), action);
            }
            else
            {
                _statesStack.SwitchToState(new UIStateMutate(characters, initCharacter), StateStackAction.ReplaceTop);
            }
        }

        public void ToRosterState(GeoRosterFilterMode filterMode, bool replaceTop = false)
        {
            // The roster receives every viewer vehicle and functioning site; the preselected
            // container is the selected actor when it is a character container, and null
            // otherwise.
            List<IGeoCharacterContainer> characterContainers = new List<IGeoCharacterContainer>();
            characterContainers.AddRange(_context.ViewerFaction.Vehicles);
            characterContainers.AddRange(_context.ViewerFaction.Sites.Where((GeoSite s) => s.State == GeoSiteState.Functioning));
            IGeoCharacterContainer selectedContainer = SelectedActor as IGeoCharacterContainer;
            if (replaceTop)
            {
                _statesStack.SwitchToState(new UIStateGeoRoster(filterMode, characterContainers, selectedContainer), StateStackAction.ReplaceTop);
            }
            else
            {
                _statesStack.SwitchToState(new UIStateGeoRoster(filterMode, characterContainers, selectedContainer), StateStackAction.PushOnTop);
            }
        }

        public void ToCreditsState()
        {
            _statesStack.SwitchToState(new UIStateCredits(), StateStackAction.PushOnTop);
        }

        public void ToDeploymentState(GeoMission mission, IGeoCharacterContainer container, bool shouldResetStateOnReturn = true)
        {
            SetUiInDeploymentMode = true;
            _statesStack.SwitchToState(new UIStateRosterDeployment(mission, _context.ViewerFaction, container, shouldResetStateOnReturn), StateStackAction.PushOnTop);
        }

        public void ToAlienContainmentState(bool replaceTop = false)
        {
            // The viewer faction must be a GeoPhoenixFaction here. With no captured units the
            // soldier roster opens instead, and it always replaces the top, whatever replaceTop
            // says.
            if ((_context.ViewerFaction as GeoPhoenixFaction).CapturedUnits.Count > 0)
            {
                if (replaceTop)
                {
                    _statesStack.SwitchToState(new UIStateRosterAliens(), StateStackAction.ReplaceTop);
                }
                else
                {
                    _statesStack.SwitchToState(new UIStateRosterAliens(), StateStackAction.PushOnTop);
                }
            }
            else
            {
                ToRosterState(GeoRosterFilterMode.Soldiers, replaceTop: true);
            }
        }

        public void ToFacilityRosterState(UseSoldiersFacilityComponent component, UseSoldiersFacilityComponent.SlotType slotType, bool replaceTop = false)
        {
            if (replaceTop)
            {
                _statesStack.SwitchToState(new UIStatePhoenixFacilityRosterAssignment(component, slotType), StateStackAction.ReplaceTop);
            }
            else
            {
                _statesStack.SwitchToState(new UIStatePhoenixFacilityRosterAssignment(component, slotType), StateStackAction.PushOnTop);
            }
        }

        public void SetNothingState()
        {
            // The stack is cleared first and the selection after it; a null actor returns from
            // SetSelectedActor before any camera chase.
            _statesStack.SwitchToState(new UIStateNothingSelected(), StateStackAction.ClearStackAndPush);
            SetSelectedActor(null);
        }

        public void ToGameOverState(bool palaceEnd)
        {
            // palaceEnd true picks the alien-victory cinematic; false picks the bases-lost one.
            VideoPlaybackSourceDef cutsceneDef = palaceEnd ? AlienVictoryCinematicDef : BasesLostCinematicDef;
            // Warm-up and the stop on object rendering happen right away, even though the queued
            // cutscene may be applied only in a later Update.
            cutsceneDef.StartWarmUp();
            _context.CameraDirector.Manager.PauseObjectRendering = true;
            // The cutscene gets EndFromGameOver as its callback and is told not to return to the
            // previous state.
            _viewSwichQuery.QueryStateSwitch(new GeoscapeViewStateSwitchRequest(new UIStateGeoCutscene(cutsceneDef, EndFromGameOver, returnToPreviousState: false), 0)
            {
                PauseGame = true
            });
        }

        public void ToCutsceneState(VideoPlaybackSourceDef cutsceneDef, int priority = 0)
        {
            // The game is paused twice over: by a pause request now and by PauseGame on the queued
            // request.
            RequestGamePause();
            _viewSwichQuery.QueryStateSwitch(new GeoscapeViewStateSwitchRequest(new UIStateGeoCutscene(cutsceneDef), priority)
            {
                PauseGame = true
            });
        }

        public override void SwitchToSystemUIState()
        {
            _statesStack.SwitchToState(new UIStateSystemCanvas(), StateStackAction.PushOnTop);
        }

        public void ToBaseLayoutState(GeoPhoenixBase pxBase = null)
        {
            if (pxBase == null)
            {
                // With no base given, the viewer's Phoenix base nearest to the selected actor is
                // picked; FirstOrDefault gives null when the faction has no bases.
                pxBase = (_context.ViewerFaction as GeoPhoenixFaction).Bases.OrderBy(p => GeoMap.Distance(SelectedActor.WorldPosition, p.Site.WorldPosition)).FirstOrDefault();
            }
            _statesStack.SwitchToState(new UIStatePhoenixBaseLayout(pxBase), StateStackAction.ReplaceTop);
        }

        public void ToLoadingState()
        {
            _statesStack.SwitchToState(new UIStateLoading(), StateStackAction.ClearStackAndPush);
        }

        public void ToResearchState()
        {
            _statesStack.SwitchToState(new UIStateResearch(), StateStackAction.ReplaceTop);
        }

        /// <summary>
        /// push sets both the flag given to the state and the stack action: true pushes the state,
        /// false replaces the top.
        /// </summary>
        public void ToManufacturingState(Predicate<IManufacturable> filter = null, Func<IManufacturable, IComparable> order = null, bool push = false)
        {
            if (push)
            {
                _statesStack.SwitchToState(new UIStateManufacturing(filter, order, true), StateStackAction.PushOnTop);
            }
            else
            {
                _statesStack.SwitchToState(new UIStateManufacturing(filter, order, false), StateStackAction.ReplaceTop);
            }
        }

        public void ToGeoscapeLog()
        {
            _statesStack.SwitchToState(new UIStateGeoscapeLog(), StateStackAction.ReplaceTop);
        }

        public void ToDiplomacyState()
        {
            _statesStack.SwitchToState(new UIStateDiplomacy(), StateStackAction.ReplaceTop);
        }

        public void ToPhoenixpediaState()
        {
            _statesStack.SwitchToState(new UIStatePhoenixpedia(), StateStackAction.ReplaceTop);
        }

        public void ToHavenDetailState(GeoSite site)
        {
            _statesStack.SwitchToState(new UIStateHavenDetailsScreen(site), StateStackAction.ReplaceTop);
        }

        public void SetCameraInputEnabled(bool enabled)
        {
            // Only a current camera behaviour of type GeoscapeCamera is affected; with any other
            // behaviour the call does nothing.
            GeoscapeCamera geoscapeCamera = CameraDirector.Manager.CurrentBehavior as GeoscapeCamera;
            if (geoscapeCamera != null)
            {
                geoscapeCamera.InputEnabled = enabled;
            }
        }

        public void ModalClosed(ModalType modalType)
        {
            this.OnModalClosed?.Invoke(modalType);
        }

        public void OpenModal(ModalType modalType, DialogCallback dialogHandler = null, object modalData = null)
        {
            UIStateGeoModal state = new UIStateGeoModal(modalType, dialogHandler, modalData);
            // Modals are queued at priority 100 with the game paused; dialogHandler receives the
            // result when the modal closes.
            _viewSwichQuery.QueryStateSwitch(new GeoscapeViewStateSwitchRequest(state, 100)
            {
                PauseGame = true
            });
        }

        public GeoscapeViewState GetProperViewStateForSelectedActor(GeoActor actor, bool chaseTarget)
        {
            // Only a vehicle owned by the viewer gets a selection state; sites, other factions'
            // vehicles and null all fall back to nothing selected.
            if (actor is GeoVehicle && (actor as GeoVehicle).Owner == _context.ViewerFaction)
            {
                return new UIStateVehicleSelected(actor as GeoVehicle, chaseTarget);
            }
            return new UIStateNothingSelected();
        }

        public void BindFields(GeoscapeViewState viewState)
        {
            // The state's fields are bound against each cached top-level canvas in turn.
            foreach (Canvas topLevelCanvases in _topLevelCanvasesCache)
            {
                Binder.BindFields(viewState, topLevelCanvases.gameObject);
            }
        }

        public bool IsCursorOverGui()
        {
            return EventSystem.current.IsPointerOverGameObject();
        }

        public TActor SelectActorAtCursor<TActor>() where TActor : GeoActor
        {
            // Uses the raw mouse position, not the input controller's cursor, and casts up to
            // 10000 units against the globe layer only; a hit while the pointer is over GUI counts
            // as no hit and returns null.
            if (Physics.Raycast(CameraDirector.Camera.ScreenPointToRay(UnityEngine.Input.mousePosition), out RaycastHit hitInfo, 10000f, (int)UnityLayers.Globe) && !IsCursorOverGui())
            {
                return Map.PickObjectOnPosition<TActor>(hitInfo.point, true);
            }
            return default(TActor);
        }

        public GeoscapeSelectionInfo SelectAtCursor(bool selectWithProximation = false)
        {
            // A miss, or a pointer over GUI, leaves GlobePos as the NaN vector and Actor as null,
            // which callers can test for.
            GeoscapeSelectionInfo result = new GeoscapeSelectionInfo
            {
                GlobePos = Utl.Vector3NaN,
                Actor = null
            };
            if (Physics.Raycast(CameraDirector.Camera.ScreenPointToRay(_context.Input.CursorPosition), out RaycastHit hitInfo, 10000f, (int)UnityLayers.Globe) && !IsCursorOverGui())
            {
                result.GlobePos = hitInfo.point;
                if (selectWithProximation)
                {
                    // The radius comes from InteractableFoV at the current field of view, and the
                    // first site returned by GetSitesInRange wins.
                    IEnumerable<GeoActor> sitesInRange = GeoMap.GetSitesInRange(result.GlobePos, new EarthUnits(InteractableFoV.Evaluate(CameraDirector.Camera.fieldOfView)), true);
                    if (sitesInRange.Count() > 0)
                    {
                        result.Actor = sitesInRange.First();
                    }
                }
                else
                {
                    GeoActor geoActor = Map.PickObjectOnPosition(result.GlobePos);
                    if ((UnityEngine.Object)geoActor != (UnityEngine.Object)null)
                    {
                        result.Actor = geoActor;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Like SelectAtCursor without proximity, but it reads the raw mouse position and picks
        /// only sites.
        /// </summary>
        public GeoscapeSelectionInfo SelectSiteAtCursor()
        {
            GeoscapeSelectionInfo result = new GeoscapeSelectionInfo
            {
                GlobePos = Utl.Vector3NaN,
                Actor = null
            };
            if (Physics.Raycast(CameraDirector.Camera.ScreenPointToRay(UnityEngine.Input.mousePosition), out RaycastHit hitInfo, 10000f, (int)UnityLayers.Globe) && !IsCursorOverGui())
            {
                result.GlobePos = hitInfo.point;
                GeoSite geoSite = Map.PickObjectOnPosition<GeoSite>(result.GlobePos, false);
                if ((UnityEngine.Object)geoSite != (UnityEngine.Object)null)
                {
                    result.Actor = geoSite;
                }
            }
            return result;
        }

        /// <summary>
        /// The actor is stored first, so a null actor still clears the selection before the early
        /// return. A chase happens when the mode asks for it, when the same actor is selected
        /// again, or in the default mode when the actor lies inside the viewport but within 15% of
        /// an edge.
        /// </summary>
        public void SetSelectedActor(GeoActor actor, SelectActorCameraChaseMode chaseMode = SelectActorCameraChaseMode.DetermineIfChaseIsNeeded)
        {
            bool sameActor = (UnityEngine.Object)SelectedActor == (UnityEngine.Object)actor;
            SelectedActor = actor;
            if ((UnityEngine.Object)actor == (UnityEngine.Object)null)
            {
                return;
            }
            if (chaseMode != SelectActorCameraChaseMode.DontDoCameraChase)
            {
                bool doChase = chaseMode == SelectActorCameraChaseMode.DoCameraChase || chaseMode == SelectActorCameraChaseMode.InstantCameraChase || sameActor;
                if (!doChase)
                {
                    // For example, viewport point (0.1, 0.5) lies inside the view and x < 0.15, so
                    // the camera chases; (0.5, 0.5) is inside but away from every edge, so it does
                    // not.
                    Vector3 viewportPos = _context.CameraDirector.Camera.WorldToViewportPoint(actor.WorldPosition);
                    if (viewportPos.x > 0f && viewportPos.x < 1f && viewportPos.y > 0f && viewportPos.y < 1f)
                    {
                        float edgeMargin = 0.15f;
                        doChase = (viewportPos.x < edgeMargin || viewportPos.x > 1f - edgeMargin || viewportPos.y < edgeMargin || viewportPos.y > 1f - edgeMargin);
                    }
                }
                bool instant = chaseMode == SelectActorCameraChaseMode.InstantCameraChase;
                if (doChase)
                {
                    ChaseTarget(actor, instant);
                }
            }
        }

        protected override void CleanupView()
        {
            // Removes the level, map, timing and viewer-faction handlers, clears the stack and
            // drops _context; SetViewerFactionWiring(null) runs before _context is nulled because
            // it uses the level log. After this, Update returns at once.
            base.CleanupView();
            _context.Level.Map.SiteOwnerChanged -= OnFactionSiteOwnerChanged;
            _context.Level.Map.SiteStateChanged -= OnSiteStateChanged;
            _context.Level.Map.SiteVisibilityChanged -= OnFactionSiteVisibilityChanged;
            _context.Level.Map.SiteMissionStarted -= OnSiteMissionStarted;
            _context.Level.Map.SiteMissionEnded -= OnSiteMissionEnded;
            _context.GeoscapeEventSystem.GeoscapeEventRaised -= OnGeoscapeEventRaised;
            _context.Level.Timing.OnPausedEvent -= OnGamePaused;
            SetViewerFactionWiring(null);
            _statesStack.Clear();
            _context = null;
            GameUtl.GameComponent<LevelSwitchCurtainController>().OnCurtainLifted -= new Action(this.OnCurtainLifted);
        }

        public void ChaseTarget(GeoActor target, bool instant = false)
        {
            // Camera focus goes through the director hint on the target's globe position; instant
            // asks for an instant chase instead of a moving one.
            _context.CameraDirector.Hint(CameraDirectorHint.GeoscapeFocus, new GeoCamDirectorParams
            {
                TargetPosition = target.GlobePosition.WorldPosition,
                Unmanaged = true,
                InstantChase = instant
            });
        }

        public void SelectVehicleIndexRotation(bool increment)
        {
            // The list is rebuilt on each call; the bound check below skips the switch when the
            // faction has no vehicles.
            List<GeoVehicle> vehicles = _context.Level.ViewerFaction.Vehicles.ToList();
            if (increment)
            {
                _lastSelectedVehicle = Global.IncRotate(_lastSelectedVehicle, vehicles.Count);
            }
            else
            {
                _lastSelectedVehicle = Global.DecRotate(_lastSelectedVehicle, vehicles.Count);
            }
            if (_lastSelectedVehicle < vehicles.Count)
            {
                _statesStack.SwitchToState(new UIStateVehicleSelected(vehicles[_lastSelectedVehicle]));
            }
        }

        public void SelectLastSelectedVehicle(bool replaceStack = false)
        {
            List<GeoVehicle> vehicles = _context.Level.ViewerFaction.Vehicles.ToList();
            if (_lastSelectedVehicle < vehicles.Count)
            {
                _statesStack.SwitchToState(new UIStateVehicleSelected(vehicles[_lastSelectedVehicle]), replaceStack ? StateStackAction.ReplaceTop : StateStackAction.PushOnTop);
            }
        }

        public void QuickSaveGame()
        {
            // Opens the save state with a coroutine that pauses level timing, waits for the quick
            // save to finish, then restores the earlier pause state.
            _statesStack.SwitchToState(new UIStateSaveLoad(saving: true, SaveGameCrt()));
        }

        private IEnumerator<NextUpdate> SaveGameCrt()
        {
            // The previous pause state is saved first, so a game that was already paused stays
            // paused afterwards.
            bool wasPaused = _context.Level.Timing.Paused;
            _context.Level.Timing.Paused = true;
            PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();
            yield return game.Timing.Call(game.SaveManager.QuickSave());
            _context.Level.Timing.Paused = wasPaused;
        }

        public void QuickLoadGame()
        {
            // Nothing opens when the save manager reports that no quick load is possible.
            if (GameUtl.GameComponent<PhoenixGame>().SaveManager.CanQuickLoad())
            {
                _statesStack.SwitchToState(new UIStateSaveLoad(saving: false, LoadGameCrt()));
            }
        }

        private IEnumerator<NextUpdate> LoadGameCrt()
        {
            // The level is left paused; unlike SaveGameCrt, this coroutine restores no earlier
            // pause state.
            _context.Level.Timing.Paused = true;
            PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();
            yield return game.Timing.Call(game.SaveManager.QuickLoad(true));
        }

        public void ClearPathLinksFor(GeoVehicle vehicle)
        {
            // Deactivates every pooled link of the vehicle but keeps them for reuse; a vehicle
            // with no pool is ignored.
            if (_vehicleTravelPaths.TryGetValue(vehicle, out List<GameObject> links))
            {
                foreach (GameObject item in links)
                {
                    item.SetActive(value: false);
                }
            }
        }

        public void SwitchVehiclePathLinksTransparency(List<GameObject> paths, float transparency)
        {
            foreach (GameObject path in paths)
            {
                Decal decal = path.GetComponent<Decal>();
                // Only the alpha of each decal's albedo colour changes; every object in paths
                // needs a Decal component.
                decal.AlbedoColor = new Color(decal.AlbedoColor.r, decal.AlbedoColor.g, decal.AlbedoColor.b, transparency);
            }
        }

        public void DrawVehiclePathLinks(GeoVehicle vehicle, IList<Vector3> path)
        {
            // Draws one link for each pair of neighbouring points and reuses pooled links by
            // index. For example, three points fill links 0 and 1, and any older links past these
            // stay hidden by the clear; an empty path only clears.
            ClearPathLinksFor(vehicle);
            if (path.Count == 0)
            {
                return;
            }
            List<GameObject> links = null;
            if (!_vehicleTravelPaths.TryGetValue(vehicle, out links))
            {
                links = new List<GameObject>();
                _vehicleTravelPaths[vehicle] = links;
            }
            Transform parent = _context.Level.SceneReferences.PathsContainer.transform;
            for (int i = 1; i < path.Count; i++)
            {
                GameObject reuseLink = (links.Count > i - 1) ? links[i - 1] : null;
                GameObject link = DrawVehiclePathLink(GlobeMarkerType.ConfirmedSiteLink, path[i - 1], path[i], parent, reuseLink);
                if (link != reuseLink)
                {
                    Global.AddNotContained(links, link);
                }
            }
        }

        public void AppendLastVehiclePathLinkFor(GeoVehicle vehicle)
        {
            if (!_vehicleTravelPaths.TryGetValue(vehicle, out List<GameObject> links))
            {
                links = new List<GameObject>();
                _vehicleTravelPaths.Add(vehicle, links);
            }
            // Draws only the newest leg, ending at FinalDestination: it starts at the vehicle when
            // one destination is queued, otherwise at the second-to-last destination. For example,
            // with three destinations it starts at destination 1 and reuses link 2.
            Vector3 fromPosition = (vehicle.DestinationSites.Count == 1) ? vehicle.WorldPosition : vehicle.DestinationSites[vehicle.DestinationSites.Count - 2].WorldPosition;
            Transform parent = _context.Level.SceneReferences.PathsContainer;
            GameObject reuseLink = (links.Count > vehicle.DestinationSites.Count - 1) ? links[vehicle.DestinationSites.Count - 1] : null;
            GameObject link = DrawVehiclePathLink(GlobeMarkerType.ConfirmedSiteLink, fromPosition, vehicle.FinalDestination.WorldPosition, parent, reuseLink);
            if (link != reuseLink)
            {
                Global.AddNotContained(links, link);
            }
        }

        public void SetHelpScreenSetting(bool showScreen)
        {
            // The saved option and the cached flag are always set together.
            GameUtl.GameComponent<OptionsComponent>().Options.Set("ShowGeoscapeHelpScreenOnBoot", showScreen);
            _showGeoscapeHelpScreen = showScreen;
        }

        public void ShowHelpScreen()
        {
            // Toggles the help screen to the opposite of its current visibility.
            _helpScreenModule.ShowHelpScreen(!_helpScreenModule.HelpScreenRoot.gameObject.activeSelf);
        }

        public void RequestGamePause()
        {
            // At most one pause coroutine runs at a time; it pauses level timing after its first
            // yield, clears this guard and updates the time-control display.
            if (_requestPauseUpdateable == null)
            {
                _requestPauseUpdateable = _context.Level.GameTiming.Start(RequestPauseCrt());
            }
        }

        public ResourceViewElementDef GetProperResourceViewElementDef(ResourceType resourceType)
        {
            // Linear search that returns the first entry whose type matches, or null when none
            // does.
            ResourceViewElementDef[] resources = ResourcesUI.Resources;
            foreach (ResourceViewElementDef resourceViewElementDef in resources)
            {
                if (resourceViewElementDef.Type == resourceType)
                {
                    return resourceViewElementDef;
                }
            }
            return null;
        }

        private IEnumerator<NextUpdate> RequestPauseCrt()
        {
            yield return NextUpdate.ThisFrame;
            _context.Level.Timing.Paused = true;
            _requestPauseUpdateable = null;
            GeoscapeModules.TimeControlModule.SetTimeState(_context.Level.Timing.Paused);
        }

        public void ToggleGamePadCursor(InputType type)
        {
            _freeCursorController.SetFreeCursorActive(type == InputType.Joystick);
        }

        public void PrepareDeployAsset(GeoFaction faction, GeoCharacter character, ComponentSetDef aircraft, ItemDef relatedItemDef)
        {
            // Asset deployment opens only for the viewer faction, and only when that faction is a
            // GeoPhoenixFaction.
            if (faction != _context.ViewerFaction || !(faction is GeoPhoenixFaction))
            {
                return;
            }
            UIStateAssetDeployment state = new UIStateAssetDeployment(new GeoDeployAssetFactionCharacterBind
            {
                Faction = faction as GeoPhoenixFaction,
                Asset = character,
                Aircraft = aircraft,
                RelatedItemDef = relatedItemDef
            });
            _statesStack.SwitchToState(state, StateStackAction.PushOnTop);
        }

        public void DeployAsset(GeoSite site, GeoCharacter character, ComponentSetDef aircraft)
        {
            // A null character means deploying the aircraft as a new vehicle at the site;
            // otherwise the character joins the site. Either way the stack then goes back to the
            // previous state.
            if (character == null)
            {
                _context.ViewerFaction.CreateVehicle(site, aircraft);
            }
            else
            {
                site.AddCharacter(character);
            }
            _statesStack.SwitchToPreviousState();
        }

        public void ForceJoystickCursorToPosition(UINavigationalElementsHolder navigationHolder, bool selectFirstElement)
        {
            // Moves the joystick cursor to the holder's first or last selectable element.
            if (selectFirstElement)
            {
                _freeCursorController.ForceCursorPosition(navigationHolder.GetFirstSelectable());
            }
            else
            {
                _freeCursorController.ForceCursorPosition(navigationHolder.GetLastSelectable());
            }
        }

        private void Update()
        {
            // Returns until InitView has set _context, and again after CleanupView has cleared it.
            if (_context == null)
            {
                return;
            }
            if (_statesStack != null && !_statesStack.IsEmpty)
            {
                // Queued switches are applied before the stack updates, so a modal or event state
                // queued earlier becomes current before the states run.
                _viewSwichQuery.ProcessQueriedStateSwitch();
                _statesStack.Update();
            }
            // Joystick input selects by proximity around the cursor; mouse input uses the exact
            // pick under the cursor.
            GeoscapeSelectionInfo geoscapeSelectionInfo = (_context.Input.InputType != InputType.Joystick) ? SelectAtCursor() : SelectAtCursor(true);
            GeoSite geoSite = geoscapeSelectionInfo.Actor as GeoSite;
            // Sites the viewer cannot see, and destroyed sites, do not count as hovered.
            if (geoSite != null && (!geoSite.GetVisible(_context.Level.ViewerFaction) || geoSite.State == GeoSiteState.Destroyed))
            {
                geoSite = null;
            }
            // Hovering a vehicle falls back to a site: the site under the cursor when the vehicle
            // is travelling, or the vehicle's current site when it is parked.
            if (geoSite == null && geoscapeSelectionInfo.Actor is GeoVehicle)
            {
                GeoVehicle geoVehicle = geoscapeSelectionInfo.Actor as GeoVehicle;
                if (geoVehicle.Travelling)
                {
                    GeoSite siteUnderCursor = SelectActorAtCursor<GeoSite>();
                    if ((UnityEngine.Object)siteUnderCursor != (UnityEngine.Object)null)
                    {
                        geoSite = siteUnderCursor;
                    }
                }
                else
                {
                    geoSite = geoVehicle.CurrentSite;
                }
            }
            SiteHover(geoSite, _context.ViewerFaction);
            float fieldOfView = CameraDirector.Camera.fieldOfView;
            // The level is refreshed only when the field of view changes by more than 1e-5.
            if (!Utl.Equals(_lastFrameFov, fieldOfView, 1E-05f))
            {
                _lastFrameFov = fieldOfView;
                _context.Level.UpdateForFov(fieldOfView);
            }
        }

        private void SiteHover(GeoSite site, GeoFaction viewerFaction)
        {
            // The previous link marker is hidden on every call and shown again only while a site
            // is hovered with a vehicle selected, so the marker follows the cursor frame by frame.
            if ((UnityEngine.Object)_lastHighlightedPath != (UnityEngine.Object)null)
            {
                _lastHighlightedPath.SetActive(value: false);
            }
            if ((UnityEngine.Object)site != (UnityEngine.Object)null && SelectedActor is GeoVehicle)
            {
                GetSiteLinkMarker(site);
            }
            // The rest runs only when the hovered site changes: the old site loses its highlight,
            // the new one plays the hover sound and gains the highlight, and listeners are told.
            if (!((UnityEngine.Object)site == (UnityEngine.Object)_lastHighlightedSite))
            {
                if ((UnityEngine.Object)_lastHighlightedSite != (UnityEngine.Object)null)
                {
                    _lastHighlightedSite.RefreshSiteAnimations(isHighlighted: false);
                }
                if (!((UnityEngine.Object)site == (UnityEngine.Object)null))
                {
                    _context.Sound.OnSiteHover();
                    site.RefreshSiteAnimations(isHighlighted: true);
                }
                _lastHighlightedSite = site;
                // Becomes null when no site is hovered.
                _freeCursorController.CurrentWorldSpaceInteractableHover = ((Component)site)?.gameObject;
                this.SiteMouseHover?.Invoke(site);
            }
        }

        private void GetSiteLinkMarker(GeoSite site)
        {
            // Called only from SiteHover, after checking that SelectedActor is a GeoVehicle.
            GeoVehicle geoVehicle = (GeoVehicle)(object)SelectedActor;
            EarthUnits maxSpeed;
            Vector3 position;
            if (VehicleChainTravelInitiated)
            {
                // For chain travel the range is what remains after the queued route, and the link
                // starts from the last queued destination, or from the vehicle when nothing is
                // queued.
                maxSpeed = _context.ViewerFaction.CalculateRemainingPossibleRange(geoVehicle, geoVehicle.WorldPosition, geoVehicle.DestinationSites);
                if (geoVehicle.DestinationSites.Count == 0)
                {
                    position = geoVehicle.WorldPosition;
                }
                else
                {
                    position = geoVehicle.DestinationSites[geoVehicle.DestinationSites.Count - 1].WorldPosition;
                }
            }
            else
            {
                maxSpeed = _context.ViewerFaction.CalculateRemainingPossibleRange(geoVehicle, geoVehicle.WorldPosition, new GeoSite[0]);
                position = geoVehicle.WorldPosition;
            }
            EarthUnits earthUnits = GeoMap.Distance(position, site.WorldPosition);
            // maxSpeed now holds the range left after reaching the hovered site. For example, 40
            // units of range and a 30-unit distance leave 10, which is above 5 × EarthUnits.One,
            // so the refill check runs; a 36-unit distance leaves 4, which marks the link out of
            // reach.
            maxSpeed -= earthUnits;
            if (maxSpeed <= 5f * EarthUnits.One)
            {
                ChangeLastHighlightedSite(GlobeMarkerType.OutOfReachSiteLink, position, site.GlobePosition.WorldPosition, _context.Level.SceneReferences.PathsContainer);
                return;
            }
            if (!GeoNavComponent.InfFuel)
            {
                // Counts inspected sites that have a refill addon within the leftover range around
                // the hovered site; none makes the link unsafe, one or more makes it safe.
                int count = GeoMap.GetSitesInRange(site, maxSpeed, true, false).Where(delegate (GeoSite s)
                {
                    bool inspected = s.GetInspected(_context.ViewerFaction);
                    IEnumerable<GeoSiteAddonDef> addons = s.Addons;
                    return inspected && addons.Any(delegate (GeoSiteAddonDef p)
                    {
                        return p.Refill;
                    });
                }).Count();
                if (count == 0)
                {
                    ChangeLastHighlightedSite(GlobeMarkerType.UnsafeSiteLink, position, site.GlobePosition.WorldPosition, _context.Level.SceneReferences.PathsContainer);
                }
                else
                {
                    ChangeLastHighlightedSite(GlobeMarkerType.SafeSiteLink, position, site.GlobePosition.WorldPosition, _context.Level.SceneReferences.PathsContainer);
                }
            }
            else
            {
                ChangeLastHighlightedSite(GlobeMarkerType.SafeSiteLink, position, site.GlobePosition.WorldPosition, _context.Level.SceneReferences.PathsContainer);
            }
        }

        private void DrawVehiclePathLinks(GeoVehicle vehicle)
        {
            // The route is rebuilt from the vehicle's own queue: the first leg runs from its
            // current site, or from its position when it is not at a site, to the first
            // destination, then one leg joins each pair of neighbouring destinations. For example,
            // three destinations use links 0, 1 and 2.
            ClearPathLinksFor(vehicle);
            if (vehicle.DestinationSites.Count == 0)
            {
                return;
            }
            List<GameObject> links = null;
            if (!_vehicleTravelPaths.TryGetValue(vehicle, out links))
            {
                links = new List<GameObject>();
                _vehicleTravelPaths[vehicle] = links;
            }
            Transform parent = _context.Level.SceneReferences.PathsContainer.transform;
            Vector3 fromPosition = (vehicle.CurrentSite != null) ? vehicle.CurrentSite.WorldPosition : vehicle.WorldPosition;
            GameObject reuseLink = links.FirstOrDefault();
            GameObject link = DrawVehiclePathLink(GlobeMarkerType.ConfirmedSiteLink, fromPosition, vehicle.DestinationSites[0].WorldPosition, parent, reuseLink);
            if (link != reuseLink)
            {
                Global.AddNotContained(links, link);
            }
            for (int i = 1; i < vehicle.DestinationSites.Count; i++)
            {
                reuseLink = ((links.Count > i) ? links[i] : null);
                link = DrawVehiclePathLink(GlobeMarkerType.ConfirmedSiteLink, vehicle.DestinationSites[i - 1].WorldPosition, vehicle.DestinationSites[i].WorldPosition, parent, reuseLink);
                if (link != reuseLink)
                {
                    Global.AddNotContained(links, link);
                }
            }
        }

        public GeoVehicle GetVehicleOnSite(GeoSite site)
        {
            // The selected vehicle wins when it is parked at the site; otherwise the first parked
            // viewer-owned vehicle there is returned, or null.
            if (SelectedActor is GeoVehicle)
            {
                GeoVehicle geoVehicle = (GeoVehicle)(object)SelectedActor;
                if (!geoVehicle.Travelling && (UnityEngine.Object)geoVehicle.CurrentSite == (UnityEngine.Object)site)
                {
                    return geoVehicle;
                }
            }
            return site.Vehicles.FirstOrDefault((GeoVehicle v) => v.IsOwnedByViewer && !v.Travelling);
        }

        private GameObject DrawVehiclePathLink(GlobeMarkerType linkType, Vector3 fromPosition, Vector3 toPosition, Transform parent, GameObject reuseLink = null)
        {
            // The marker is centred on the midpoint with its forward axis toward the globe centre
            // and its up axis equal to the cross product of that axis and the segment, so its
            // local x axis runs along the segment. That is why x is scaled to the straight-line
            // length, with a fixed 0.011 thickness.
            float magnitude = (toPosition - fromPosition).magnitude;
            Vector3 midpoint = Vector3.Lerp(fromPosition, toPosition, 0.5f);
            Vector3 toGlobeCenter = GlobeUnits.GlobeCenter - midpoint;
            Vector3 direction = toPosition - fromPosition;
            Quaternion rotation = Quaternion.LookRotation(toGlobeCenter, Vector3.Cross(toGlobeCenter, direction));
            // A given reuseLink is reparented, moved and reactivated; only when none is given is a
            // new object made from the prefab for linkType.
            GameObject link = reuseLink;
            if (link == null)
            {
                link = GameObject.Instantiate(Markers.GetMarkerPrefab(linkType), midpoint, rotation, parent);
            }
            else
            {
                link.transform.SetParent(parent);
                link.transform.SetPositionAndRotation(midpoint, rotation);
                link.gameObject.SetActive(value: true);
            }
            link.transform.localScale = new Vector3(magnitude, 0.011f, 1f);
            return link;
        }

        private void ChangeLastHighlightedSite(GlobeMarkerType linkType, Vector3 fromPosition, Vector3 toPosition, Transform parent)
        {
            // Applies the same geometry as DrawVehiclePathLink to the pre-created hover marker;
            // linkType must be one of the three types in _highlightedPathsMarkers, since any other
            // leaves _lastHighlightedPath null.
            float magnitude = (toPosition - fromPosition).magnitude;
            Vector3 midpoint = Vector3.Lerp(fromPosition, toPosition, 0.5f);
            Vector3 toGlobeCenter = GlobeUnits.GlobeCenter - midpoint;
            Vector3 direction = toPosition - fromPosition;
            Quaternion rotation = Quaternion.LookRotation(toGlobeCenter, Vector3.Cross(toGlobeCenter, direction));
            _highlightedPathsMarkers.TryGetValue(linkType, out _lastHighlightedPath);
            _lastHighlightedPath.transform.position = midpoint;
            _lastHighlightedPath.transform.rotation = rotation;
            _lastHighlightedPath.transform.localScale = new Vector3(magnitude, 0.011f, 1f);
            _lastHighlightedPath.gameObject.SetActive(value: true);
        }

        private void OnNewTimedEvent(GeoscapeTimedEvent ev, GeoActor actor)
        {
            GeoscapeModules.StatusBarMessagesModule.ShowTimedEventMessage(ev, actor);
        }

        private void OnLogNewEntry(GeoscapeLogEntry entry, GeoActor actor)
        {
            // High-priority entries request a pause before the message is shown.
            if (entry.HighPriority)
            {
                RequestGamePause();
            }
            GeoscapeModules.StatusBarMessagesModule.ShowEventMessage(entry, actor);
        }

        public void VehicleNeedsAttention(GeoVehicle vehicle)
        {
            // Acts only when a vehicle is already selected: it then pauses and clears the stack
            // down to a selection of this vehicle; in any other state it does nothing.
            if (CurrentViewState is UIStateVehicleSelected)
            {
                RequestGamePause();
                _statesStack.SwitchToState(new UIStateVehicleSelected(vehicle), StateStackAction.ClearStackAndPush);
            }
        }

        private void PauseVehicleAnimations(bool paused)
        {
            // Covers every vehicle on the map, not only the viewer's.
            foreach (GeoVehicle vehicle in _context.Level.Map.Vehicles)
            {
                if (paused)
                {
                    vehicle.Animator.SetFloat("AnimationSpeed", 0f);
                }
                else
                {
                    vehicle.Animator.SetFloat("AnimationSpeed", 1f);
                }
            }
        }

        private void StatesStack_OnEnterState(IState<GeoscapeViewContext> state, StateStackSwitchReason reason)
        {
            this.OnShowViewState?.Invoke((GeoscapeViewState)state, reason);
        }

        private void StatesStack_OnExitState(IState<GeoscapeViewContext> state, StateStackSwitchReason reason)
        {
            this.OnHideViewState?.Invoke((GeoscapeViewState)state, reason);
        }

        private void OnShowTutorialStep(GeoscapeTutorialStep step, int priority)
        {
            _viewSwichQuery.QueryStateSwitch(new GeoscapeViewStateSwitchRequest(new UIStateGeoscapeTutorial(step), priority)
            {
                PauseGame = true
            });
        }

        private void OnActionsHelpButtonPressed()
        {
            _helpScreenModule.ShowHelpScreen(!_helpScreenModule.HelpScreenRoot.gameObject.activeSelf);
            if (!_helpScreenModule.HelpScreenRoot.gameObject.activeSelf)
            {
                SetHelpScreenSetting(showScreen: false);
            }
        }

        private void OnFactionObjectivesChanged(GeoFaction controller)
        {
            this.FactionObjectivesChanged?.Invoke(controller);
        }

        private void OnFactionVehicleArrived(GeoFaction controller, GeoVehicle vehicle, bool justPassing)
        {
            this.FactionVehicleArrived?.Invoke(vehicle, justPassing);
        }

        private void OnFactionVehicleSiteVisited(GeoFaction controller, GeoVehicle vehicle)
        {
            this.FactionVehicleSiteVisited?.Invoke(vehicle);
        }

        private void OnFactionVehicleTravelStarted(GeoFaction controller, GeoVehicle vehicle)
        {
            this.FactionVehicleTravelStarted?.Invoke(vehicle);
        }

        private void OnFactionVehicleRemoved(GeoFaction controller, GeoVehicle vehicle)
        {
            this.FactionVehicleRemoved?.Invoke(vehicle);
        }

        private void OnFactionVehicleAdded(GeoFaction controller, GeoVehicle vehicle)
        {
            this.FactionVehicleAdded?.Invoke(vehicle);
        }

        private void OnFactionVehicleRefill(GeoFaction controller, GeoVehicle vehicle)
        {
            this.FactionVehicleRefill?.Invoke(vehicle);
        }

        private void OnFactionVehicleMaintenanceLimit(GeoFaction controller, GeoVehicle vehicle)
        {
            // Listeners are told that reachability changed, the vehicle's navigation is cancelled
            // and its drawn route is hidden.
            this.ForceVehicleReachableSitesUpdate?.Invoke();
            vehicle.Navigation.CancelNavigation();
            ClearPathLinksFor(vehicle);
        }

        private void OnVehicleRepairComplete(GeoFaction controller, GeoVehicle vehicle)
        {
            this.ForceVehicleReachableSitesUpdate?.Invoke();
        }

        private void OnFactionSiteOwnerChanged(GeoSite site, GeoFaction prevValue, GeoFaction value)
        {
            this.FactionSiteOwnerChanged?.Invoke(site, prevValue, value);
        }

        private void OnFactionSiteVisibilityChanged(GeoSite site, GeoFaction inspector)
        {
            // Visibility changes found by other factions are not forwarded.
            if (inspector == _context.Level.ViewerFaction)
            {
                this.SiteVisiblityChanged?.Invoke(site);
            }
        }

        private void OnSiteStateChanged(GeoSite site)
        {
            if (site.GetVisible(_context.ViewerFaction))
            {
                this.SiteStateChanged?.Invoke(site);
            }
        }

        private void OnSiteMissionStarted(GeoSite site, GeoMission mission)
        {
            // A haven defence start only notifies listeners; a Phoenix base defence opens the
            // briefing with the first viewer vehicle at the site, which is null when none is
            // there.
            if (mission is GeoHavenDefenseMission)
            {
                this.SiteMissionChanged?.Invoke(site);
            }
            else if (mission is GeoPhoenixBaseDefenseMission)
            {
                GeoVehicle ownedVehicle = site.Vehicles.FirstOrDefault((GeoVehicle v) => v.Owner == _context.ViewerFaction);
                ShowMissionBriefing(mission, ownedVehicle);
            }
        }

        public void ShowMissionBriefing(GeoMission mission, GeoVehicle vehicle)
        {
            // Other mission types show nothing. For an ambush, vehicle must be non-null because
            // the handler reads vehicle.Owner.
            if (mission is GeoPhoenixBaseDefenseMission geoPhoenixBaseDefenseMission)
            {
                OpenModal(ModalType.GeoPhoenixBaseDefenseBrief, delegate (ModalResult result)
                {
                    PhoenixBaseDefenseModalHandler(geoPhoenixBaseDefenseMission, result);
                }, geoPhoenixBaseDefenseMission);
            }
            else if (mission is GeoAmbushMission geoAmbushMission)
            {
                OpenModal(ModalType.GeoAmbushBrief, delegate (ModalResult result)
                {
                    AmbushModalHandler(geoAmbushMission, vehicle, result);
                }, geoAmbushMission);
            }
        }

        private void OnSiteMissionEnded(GeoSite site, GeoMission mission)
        {
            // Reported only for a haven defence the viewer can see and has inspected, and only
            // when the defenders won.
            if (mission is GeoHavenDefenseMission geoHavenDefenseMission && site.GetVisible(_context.ViewerFaction) && site.GetInspected(_context.ViewerFaction) && geoHavenDefenseMission.Status == GeoscapeMissionStatus.DefendersWon)
            {
                this.SiteMissionChanged?.Invoke(site);
            }
        }

        private void OnFactionIncomeChanged(GeoFaction faction)
        {
            this.FactionIncomeChanged?.Invoke();
        }

        private void OnScannerAdded(GeoFaction controller, GeoScanner scanner)
        {
            // The null-conditional lets the call return quietly when _context is null;
            // OnScannerSiteReveal below does the same.
            _context?.Sound.OnScannerStarted();
        }

        private void OnFacilityStateChanged(GeoFaction faction, GeoPhoenixFacility facility, GeoPhoenixFacility.FacilityState prevState)
        {
        }

        public void OnScannerSiteReveal(GeoSite site)
        {
            _context?.Sound.OnSiteReveal(site);
        }

        private void OnFactionResourcesChanged(Wallet wallet, ResourcePack diff, OperationReason reason)
        {
            this.FactionResourcesChanged?.Invoke(wallet, diff, reason);
        }

        private void OnFactionResearchCompleted(GeoFaction faction, ResearchElement research)
        {
            // The pause happens even when SuppressEvents blocks the modal.
            RequestGamePause();
            if (!SuppressEvents)
            {
                GeoResearchCompleteData researchCompleteData = new GeoResearchCompleteData();
                researchCompleteData.ResearchElement = research;
                researchCompleteData.SwitchToResearchState = false;
                _researchCompleteData = researchCompleteData;
                // The data object is stored now and written back in the callback, so if another
                // completion replaces _researchCompleteData while this modal waits, the handler
                // still reads this modal's data.
                OpenModal(ModalType.GeoResearchComplete, delegate (ModalResult result)
                {
                    _researchCompleteData = researchCompleteData;
                    ResearchCompleteModalHandler(result);
                }, researchCompleteData);
            }
        }

        private void OnGeoscapeEventRaised(GeoscapeEvent geoEvent)
        {
            if (!SuppressEvents)
            {
                // A viewer-owned vehicle in the event's context may first take over the selection
                // through VehicleNeedsAttention; the event state is then queued with the game
                // paused.
                if (geoEvent.Context.Vehicle != null && geoEvent.Context.Vehicle.IsOwnedByViewer)
                {
                    VehicleNeedsAttention(geoEvent.Context.Vehicle);
                }
                UIStateGeoscapeEvent state = new UIStateGeoscapeEvent(geoEvent);
                _viewSwichQuery.QueryStateSwitch(new GeoscapeViewStateSwitchRequest(state)
                {
                    PauseGame = true
                });
            }
        }

        public void QueueReplenishState()
        {
            UIStateReplenish state = new UIStateReplenish();
            // Queued at priority 0 without a pause flag.
            _viewSwichQuery.QueryStateSwitch(new GeoscapeViewStateSwitchRequest(state, 0));
        }

        private void OnGamePaused(Timing timing, bool paused)
        {
            PauseVehicleAnimations(paused);
        }

        private void OnSDIChanged(int oldValue, int newValue, int modification)
        {
           this.SDIChanged?.Invoke(oldValue, newValue, modification);
        }

        private void PhoenixBaseDefenseModalHandler(GeoPhoenixBaseDefenseMission phoenixBaseDefense, ModalResult result)
        {
            // Confirm launches a squad from the mission's default setup for the site owner; any
            // other result cancels the mission.
            if (result == ModalResult.Confirm)
            {
                GeoSquad squad = new GeoSquad(phoenixBaseDefense.GetDefaultDeploymentSetup(phoenixBaseDefense.Site.Owner));
                phoenixBaseDefense.Launch(squad);
            }
            else
            {
                phoenixBaseDefense.Cancel();
            }
        }

        private void AmbushModalHandler(GeoAmbushMission ambushMission, GeoVehicle vehicle, ModalResult result)
        {
            // Confirm launches a squad from the default setup for the vehicle's owner and vehicle;
            // any other result cancels the ambush.
            if (result == ModalResult.Confirm)
            {
                GeoSquad squad = new GeoSquad(ambushMission.GetDefaultDeploymentSetup(vehicle.Owner, vehicle));
                ambushMission.Launch(squad);
            }
            else
            {
                ambushMission.Cancel();
            }
        }

        private void ResearchCompleteModalHandler(ModalResult result)
        {
            // A research cutscene is queued at priority 100 before any switch to the research
            // screen.
            if (_researchCompleteData.ResearchElement.ResearchDef.TriggerCutscene != null)
            {
                ToCutsceneState(_researchCompleteData.ResearchElement.ResearchDef.TriggerCutscene, 100);
            }
            if (_researchCompleteData.SwitchToResearchState)
            {
                ToResearchState();
            }
        }

        private List<IGeoCharacterContainer> GetAllFactionContainers()
        {
            // Viewer vehicles plus the viewer's functioning sites.
            List<IGeoCharacterContainer> containers = new List<IGeoCharacterContainer>();
            containers.AddRange(_context.ViewerFaction.Vehicles);
            containers.AddRange(_context.ViewerFaction.Sites.Where((GeoSite s) => s.State == GeoSiteState.Functioning));
            return containers;
        }

        private IEnumerable<GeoCharacter> GetFactionCharacters(Func<GeoCharacter, bool> filter)
        {
            // All characters from every container are gathered into one list; a null filter
            // returns that list, and any other filter returns a lazy Where over it.
            List<GeoCharacter> characters = new List<GeoCharacter>();
            foreach (IGeoCharacterContainer container in GetAllFactionContainers())
            {
                characters.AddRange(container.GetAllCharacters());
            }
            if (filter == null)
            {
                return characters;
            }
            return characters.Where(filter);
        }

        public void QueueLogSound(GeoscapeLogEntry entry, AK.Wwise.Event sound)
        {
            _context.Sound.QueueSound(entry, sound);
        }

        private void EndFromGameOver()
        {
            // The stack is cleared first, so no state is left when the main UI layer switches to
            // its game-over state and the level closes to the lobby.
            _statesStack.Clear();
            _context.View.MainUILayer.SetActiveState("GameOver");
            GameUtl.GameComponent<PhoenixGame>().FinishLevelAndGoToLobby(MenuEnterReason.None);
        }

        private void OnCurtainLifted()
        {
            // Ends the loading-screen input override set in InitView and turns sound on.
            _context.Input.ClearOverrideInputSet();
            _context.Sound.SetEnabled(true);
        }

        public void FinishQueriedState()
        {
            // Tells the switch query that the state it last applied has finished.
            _viewSwichQuery.FinishCurrentStateSwitch();
        }

        [ConsoleCommand(Command = "play_cutscene", Description = "Plays cutscene in the geoscape game.")]
        public static void PlayCutscene(IConsole console, string videoNameDef)
        {
            // Matching ignores case and takes the first def whose name starts with the argument;
            // for example, "ab" matches a def named "AbCd". A geoscape level must be loaded to
            // play it.
            videoNameDef = videoNameDef.ToLowerInvariant();
            List<VideoPlaybackSourceDef> videoDefs = GameUtl.GameComponent<DefRepository>().GetAllDefs<VideoPlaybackSourceDef>().ToList();
            if (videoDefs.Count == 0)
            {
                console.WriteLine("No video playback defs found.");
                return;
            }
            VideoPlaybackSourceDef videoPlaybackSourceDef = videoDefs.FirstOrDefault((VideoPlaybackSourceDef p) => p.name.ToLowerInvariant().StartsWith(videoNameDef));
            if (videoPlaybackSourceDef == null)
            {
                console.WriteLine("Video def not found: " + videoNameDef);
            }
            else
            {
                GeoLevelController._ConsoleGetLevelController().View.ToCutsceneState(videoPlaybackSourceDef);
            }
        }

        [ConsoleCommand(Command = "focus_pos", Description = "Focus camera at position")]
        public static void FocusPosition(IConsole console, float x, float y, float z)
        {
            // Focuses the camera on world-space coordinates with a non-instant chase, going
            // through the loaded level's view and its private _context.
            Vector3 targetPosition = new Vector3(x, y, z);
            GeoLevelController._ConsoleGetLevelController().View._context.CameraDirector.Hint(CameraDirectorHint.GeoscapeFocus, new GeoCamDirectorParams
            {
                TargetPosition = targetPosition,
                Unmanaged = true,
                InstantChase = false
            });
        }
    }
}
