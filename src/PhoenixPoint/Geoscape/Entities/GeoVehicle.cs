/*
 * A Geoscape actor that carries tactical units between sites, spending fuel range, building up
 * maintenance points, and optionally exploring the site it is parked at. StartTravel queues the
 * destination sites and gives their positions, in the same order, to the navigation component.
 * Each arrival the navigator reports reaches OnArrived, which removes the matching site from the
 * front of the queue and notifies the site and listeners. Exploration runs as a Timing callback,
 * with progress visuals placed on the site, and EndExploreCurrentSite tears both down.
 * RecordInstanceData and ProcessInstanceData save and restore this state, including a running
 * exploration. Static console commands act on the selected vehicle.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Levels;
using Base.UI;
using Base.Utils.GameConsole;

using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View;
using PhoenixPoint.Geoscape.View.ViewControllers;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Base.Serialization.General;
using Base.UI.MessageBox;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Events;
using UnityEngine;
using static UnityEngine.UI.CanvasScaler;

namespace PhoenixPoint.Geoscape.Entities
{
    /// <summary>
    /// Implements IGeoCharacterContainer so characters can move between this vehicle and a site, or
    /// another vehicle at the same site, as CanTransferBetweenContainer allows.
    /// </summary>
    [SerializeType(InheritCustomCreateFrom = typeof(GeoActor))]
    public class GeoVehicle : GeoActor, IGeoCharacterContainer
    {
        public delegate void VehicleEventHandler(GeoVehicle vehicle);
        /// <summary>
        /// justPassing comes from the navigator's Arrived callback; when it is true, OnArrived
        /// leaves the animator in its current state instead of switching to idle.
        /// </summary>
        public delegate void VehicleArrivedEventHandler(GeoVehicle vehicle, bool justPassing);
        /// <summary>
        /// oldValue and newValue are the maintenance points before and after a change, truncated to
        /// int.
        /// </summary>
        public delegate void VehicleMaintenanceEventHandler(GeoVehicle vehicle, int oldValue, int newValue);

        public event VehicleEventHandler TravelStartedEvent;
        public event VehicleArrivedEventHandler ArrivedAtDestinationEvent;
        public event VehicleEventHandler RefilledEvent;
        public event CharacterContainerChangedHandler OnCharacterAdded;
        public event CharacterContainerChangedHandler OnCharacterRemoved;
        public event VehicleEventHandler SiteExplored;

        public GeoVehicleDef VehicleDef => this.Def<GeoVehicleDef>();

        public override Transform Surface { get; protected set; }

        /// <summary>
        /// Ordered travel queue: index 0 is the next site the navigator should reach and the last
        /// entry is FinalDestination; OnArrived removes entries from the front.
        /// </summary>
        private readonly List<GeoSite> _destinationSites = new List<GeoSite>();
        private readonly IList<GeoTacUnit> _tacUnits = new List<GeoTacUnit>();
        /// <summary>
        /// Static, so it is shared by every vehicle; the toggle_vehicles command flips it, and
        /// while it is set RefreshVisibility shows every vehicle whatever its owner.
        /// </summary>
        private static bool _alwaysShow;

        private GeoFaction _owner;

        public GeoNavComponent Navigation;
        public GeoVehicleStats Stats;

        private GeoVehicleVisuals _visuals;
        /// <summary>
        /// Only stored, saved and restored in this class.
        /// </summary>
        private TimeUnit _scheduledRepair;
        /// <summary>
        /// A positive value means a repair is pending, which is what IsRepairing checks;
        /// ScheduleRepair sets it and resets it to 0.
        /// </summary>
        private float _maintenancePointsToRepair;

        public int VehicleID;

        /// <summary>
        /// Image of the vehicle
        /// </summary>
        public Sprite Image => VehicleDef.ViewElement?.LargeIcon;

        /// <summary>
        /// Maximum space for units
        /// </summary>
        public int MaxCharacterSpace => VehicleDef.BaseStats.SpaceForUnits;

        /// <summary>
        /// Current space taken by units
        /// </summary>
        public int UsedCharacterSpace => this.Characters.Sum((GeoCharacter p) => p.ClassDef.Volume);

        /// <summary>
        /// Current space free for units
        /// </summary>
        public int FreeCharacterSpace => MaxCharacterSpace - this.Characters.Sum((GeoCharacter p) => p.ClassDef.Volume);

        public int CurrentOccupiedSpace => UsedCharacterSpace;

        /// <summary>
        /// Faction that owns the vehicle
        /// </summary>
        public GeoFaction Owner
        {
            get => _owner;
            set
            {
                _owner = value;
                // _visuals is found in Initialize, so Owner must not be assigned before Initialize
                // has run.
                _visuals.SetOwnerVisuals(_owner);
            }
        }

        public bool IsOwnedByViewer => Owner == GeoLevel.ViewerFaction;

        public event VehicleEventHandler OnReachingMaintenanceLimit;
        public event VehicleEventHandler OnRepairComplete;
        public event VehicleMaintenanceEventHandler OnMaintenanceChanged;

        /// <summary>
        /// Vehicle name
        /// </summary>
        public string Name
        {
            get
            {
                // The localized display name is used as a format string whose {0} receives
                // VehicleID.
                return string.Format(VehicleDef.ViewElement.DisplayName1.Localize(null), VehicleID);
            }
        }

        /// <summary>
        /// Example: with MaxMaintenancePoints 100, a vehicle at 100 points and no pending repair
        /// needs repair; once a repair is pending it no longer reports this.
        /// </summary>
        public bool RequiresRepair => Stats.MaintenancePoints >= Stats.MaxMaintenancePoints && !IsRepairing;
        public bool IsRepairing => _maintenancePointsToRepair > 0;

        /// <summary>
        /// Current assigned AI
        /// </summary>
        public AICoreType AssignedAI { get; private set; } = AICoreType.None;

        /// <summary>
        /// Current vehicle range thing
        /// </summary>
        public GeoRangeComponent Range
        {
            get;
            private set;
        }

        public EarthUnits RangeRemaining
        {
            get
            {
                return Range.Range;
            }
            set
            {
                Range.Range = value;
            }
        }

        public float RangeToMaintenance {
            get
            {
                // Kilometres left until the maintenance limit, found by dividing the remaining
                // points by the cost per km: max 100, current 40 and 2 per km give 30.
                return (Stats.MaxMaintenancePoints - Stats.MaintenancePoints) / Stats.MaintenancePointsPerKm;
            }
        }

        /// <summary>
        /// Current site the vehicle is on
        /// </summary>
        public GeoSite CurrentSite { get; private set; }

        /// <summary>
        /// All sites that the vehicle is moving to
        /// </summary>
        public ReadOnlyCollection<GeoSite> DestinationSites => _destinationSites.AsReadOnly();

        public bool IsVisible
        {
            get
            {
                // Reads activeInHierarchy, so the vehicle also counts as hidden when a parent of
                // the visuals root is inactive.
                return VisualsRoot.activeInHierarchy;
            }
            set
            {
                // Skipping an unchanged value avoids a redundant SetActive call.
                if (IsVisible == value)
                {
                    return;
                }

                VisualsRoot.SetActive(value);
            }
        }

        /// <summary>
        /// Site that is the final destiantion
        /// </summary>
        public GeoSite FinalDestination
        {
            get
            {
                if (_destinationSites.Count == 0)
                {
                    return null;
                }

                // The last queued site; null when the queue is empty.
                return _destinationSites[_destinationSites.Count - 1];
            }
        }

        private bool _traveling = false;

        /// <summary>
        /// Whether or not the vehicle is travelling
        /// </summary>
        public bool Travelling
        {
            get
            {
                return _traveling;
            }
            set
            {
                if (_traveling == value)
                {
                    return;
                }
                _traveling = value;

                // Switching to travelling while at a site tells that site the vehicle left and
                // clears CurrentSite, so CurrentSite stays null for the whole journey until
                // OnArrived sets it again; switching back to false restores nothing.
                if (_traveling && CurrentSite != null)
                {
                    CurrentSite.VehicleLeft(this);
                    CurrentSite = null;
                }
            }
        }

        /// <summary>
        /// Add-ons can only be built while the vehicle is stationary.
        /// </summary>
        public bool CanBuildAddons => !Travelling;

        private Transform _rangeIndicator;

        /// <summary>
        /// Animator of the model
        /// </summary>
        public Animator Animator;

        /// <summary>
        /// Model root
        /// </summary>
        public GameObject VisualsRoot;

        public GameObject VisualsMeshRoot;

        public GameObject MeshRoot;

        /// <summary>
        /// Kept so that a save can restore where the exploration progress bar started.
        /// </summary>
        private TimeUnit StartedExplorationAt;
        private IUpdateable _explorationUpdateable;
        private GeoActorProgressionVisualController _explorationVisuals;

        /// <summary>
        /// Is currently exploring the current site
        /// </summary>
        public bool IsExploringSite => _explorationUpdateable != null;

        /// <summary>
        /// Units transported
        /// </summary>
        public IEnumerable<GeoTacUnit> TacUnits => _tacUnits;

        public IEnumerable<GeoCharacter> Characters => _tacUnits.OfType<GeoCharacter>();
        /// <summary>
        /// A character whose class is neither human nor vehicle appears in Characters but in
        /// neither of these filters.
        /// </summary>
        public IEnumerable<GeoCharacter> Soldiers => Characters.Where((GeoCharacter p) => p.ClassDef.IsHuman);
        public IEnumerable<GeoCharacter> GroundVehicles => Characters.Where((GeoCharacter p) => p.ClassDef.IsVehicle);

        /// <summary>
        /// Must run before Owner is assigned or any travel starts, because it finds the child
        /// transforms and sibling components the rest of the class uses. Surface is the pivot's
        /// "GlobeOffset" child, and its first child is the mesh root.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            Surface = PivotTransform.Find("GlobeOffset");

            VisualsRoot = Surface.gameObject;
            MeshRoot = VisualsRoot.transform.GetChild(0).gameObject;
            _rangeIndicator = Surface.Find("RangeIndicator");
            Navigation = GetComponent<GeoNavComponent>();

            // This subscription routes every arrival the navigator reports into OnArrived.
            Navigation.Arrived += this.OnArrived;
            Range = GetComponent<GeoRangeComponent>();
            _visuals = GetComponent<GeoVehicleVisuals>();

            // The animator comes from the first child of the vehicle's own transform, not from
            // MeshRoot under Surface.
            Animator = transform.GetChild(0).GetComponent<Animator>();
        }

        private void OnArrived(Vector3 position, bool justPassing)
        {
            // Only a site the owner can see counts, so an arrival at a position without such a
            // site changes nothing.
            GeoSite site = GeoLevel.Map.PickObjectsOnPosition<GeoSite>(position).FirstOrDefault((st) => st.GetVisible(Owner));

            if (!site)
            {
                return;
            }

            // The navigator's path was built from _destinationSites in order, so each arrival must
            // match the head of the queue; a mismatch throws instead of corrupting the queue.
            if (site != _destinationSites[0])
            {
                throw new Exception("Sites desynchronized?!?");
            }

            CurrentSite = site;
            // Removing the head makes the next arrival line up with the next queued site.
            _destinationSites.RemoveAt(0);

            if (!justPassing)
            {
                // Idle
                Animator.SetInteger("State", 0);
            }
            // Arriving at a site the viewer has inspected can make a vehicle owned by another
            // faction visible.
            RefreshVisibility();

            CurrentSite.VehicleArrived(this);
            ArrivedAtDestinationEvent?.Invoke(this, justPassing);
        }

        /// <summary>
        /// A vehicle loaded while travelling resumes navigation through its remaining queued sites;
        /// a stationary vehicle does nothing here.
        /// </summary>
        public override void OnLevelStart()
        {

            if (Travelling)
            {
                // Create full path
                List<Vector3> path = _destinationSites.Select(d => d.WorldPosition).ToList();
                Navigation.Navigate(path);
            }
        }

        /// <summary>
        /// The navigator is bound to this vehicle before it enters play, and the range indicator
        /// starts hidden.
        /// </summary>
        protected override void PrepareEnterPlay()
        {
            Range.RangeIndicatorVisible = false;
            Navigation.Init(this);
        }

        protected override void OnEnterPlay()
        {
            base.OnEnterPlay();

            // Matched by UnregisterVehicle in OnExitPlay.
            Owner.RegisterVehicle(this);
            RefreshVisibility();
        }

        public override void OnExitPlay()
        {
            // Navigation is cancelled first so that no arrival callback runs on a vehicle that is
            // leaving play; the exploration timer is stopped next.
            Navigation.CancelNavigation();

            base.OnExitPlay();

            _explorationUpdateable?.Stop(null);
            _explorationUpdateable = null;

            Owner.UnregisterVehicle(this);
        }

        /// <summary>
        /// Exploring needs at least one carried character whose class is a tactical standalone
        /// actor.
        /// </summary>
        public bool CanExploreSites => Characters.Any(c => c.ClassDef.IsTacticalStandaloneActor);
        public void StartExploringCurrentSite()
        {
            // Any exploration already running is cancelled first. A site with zero exploration
            // time raises SiteExplored at once, even without a capable crew; otherwise the timer
            // only starts when CanExploreSites holds, and nothing happens if it does not.
            // CurrentSite must be set.
            EndExploreCurrentSite();

            if (CurrentSite.ExplorationTime == TimeUnit.Zero)
            {
                SiteExplored?.Invoke(this);
            }
            else if (CanExploreSites)
            {
                StartedExplorationAt = Timing.Now;
                ExploreCurrentSite(StartedExplorationAt, Timing.Now + CurrentSite.ExplorationTime);
            }
        }

        /// <summary>
        /// The callback fires at an absolute time, so a restored exploration keeps its saved end.
        /// The visuals are instantiated under the site's surface only when none exist, and are
        /// otherwise reused.
        /// </summary>
        private void ExploreCurrentSite(TimeUnit start, TimeUnit end)
        {
            // The timer ends at the given end time, so a loaded exploration keeps its saved end.
            _explorationUpdateable = Timing.Start(this.SiteExplorationCompleted, NextUpdate.Absolute(end));

            if (_explorationVisuals == null)
            {
                _explorationVisuals = UnityEngine.Object.Instantiate(VehicleDef.ExplorationVisualsPrefab, CurrentSite.Surface);
            }

            _explorationVisuals.SetProgression(start, end, Timing);
            _explorationVisuals.gameObject.SetActive(true);

        }
        private void EndExploreCurrentSite()
        {
            // With no timer running, the visuals are left as they are.
            if (_explorationUpdateable == null)
            {
                return;
            }

            if (_explorationVisuals != null)
            {
                UnityEngine.Object.Destroy(_explorationVisuals.gameObject);
                _explorationVisuals = null;
            }

            _explorationUpdateable.Stop(null);
            _explorationUpdateable = null;
        }

        /// <summary>
        /// EndExploreCurrentSite runs first so IsExploringSite is already false when SiteExplored
        /// listeners run; returning Never keeps the timer from rescheduling.
        /// </summary>
        private NextUpdate SiteExplorationCompleted(Timing timing)
        {
            this.EndExploreCurrentSite();
            this.SiteExplored?.Invoke(this);
            return NextUpdate.Never;
        }

        public IEnumerable<GeoSite> GetReachableSites(IList<GeoSite> pendingDestinations)
        {
            // The owner works out how much range would be left after the pending destinations; a
            // negative value means none of the sites can be reached.
            EarthUnits remainingPossibleRange = Owner.CalculateRemainingPossibleRange(this, WorldPosition, pendingDestinations);
            if (remainingPossibleRange < EarthUnits.Zero)
            {
                return Enumerable.Empty<GeoSite>();
            }

            Vector3 worldPosition = this.WorldPosition;
            // Keeps sites within that range that the owner can see and whose state is not None,
            // then drops any site that would leave less than 5 EarthUnits of range. With 100 units
            // left, a site 97 away leaves 3 and is dropped; one 90 away leaves 10 and is kept.
            List<GeoSite> result =
                (from site in GeoMap.GetSitesInRange(worldPosition, remainingPossibleRange, true).Where((GeoSite site) => site.GetVisible(this.Owner)).Where((GeoSite site) => site.State != GeoSiteState.None)
                 where !(remainingPossibleRange - GeoMap.Distance(worldPosition, site.WorldPosition) < 5f * EarthUnits.One)
                 select site).ToList<GeoSite>();

            return result;
        }

        /// <summary>
        /// Moves the vehicle instantly by copying the site's pivot rotation. It cancels exploration
        /// and navigation, empties the queue, marks the site visible to the owner, and reports a
        /// full (not passing) arrival.
        /// </summary>
        public void TeleportToSite(GeoSite site)
        {
            this.EndExploreCurrentSite();
            Navigation.CancelNavigation();

            _destinationSites.Clear();

            PivotTransform.localRotation = site.PivotTransform.localRotation;

            this.CurrentSite = site;
            site.SetVisible(this.Owner, true);

            // Idle
            this.Animator.SetInteger("State", 0);

            this.CurrentSite.VehicleArrived(this);
            this.ArrivedAtDestinationEvent?.Invoke(this, false);
        }

        public void StartTravel(List<GeoSite> path)
        {
            // An empty path throws ArgumentException before any state changes.
            if (path.Count == 0)
            {
                throw new ArgumentException("No destinations to travel to.");
            }

            this.EndExploreCurrentSite();

            _destinationSites.Clear();
            // The queue is replaced, not extended, and the navigator gets positions in the same
            // order, which the desync check in OnArrived relies on.
            _destinationSites.AddRange(path);

            // Create full path
            List<Vector3> fullPath = _destinationSites.Select(d => d.WorldPosition).ToList();
            Navigation.Navigate(fullPath);
        }

        /// <summary>
        /// Only sets the animator to its driving state and raises TravelStartedEvent.
        /// </summary>
        public void InitiateTravelling()
        {
            // Driving...
            Animator.SetInteger("State", 1);
            TravelStartedEvent?.Invoke(this);
        }

        public void Refill()
        {
            // Refuelling restores the full MaximumRange from Stats.
            RangeRemaining = Stats.MaximumRange;
            RefilledEvent?.Invoke(this);
        }

        /// <summary>
        /// OnExitPlay runs first to cancel navigation and exploration and to unregister from the
        /// owner; only then is the GameObject destroyed.
        /// </summary>
        public void Destroy()
        {
            OnExitPlay();
            Destroy(gameObject);
        }

        public void RefreshVisibility()
        {

            // A vehicle owned by another faction is only shown while it is parked at a site the
            // viewer has inspected, so one that is travelling (CurrentSite null) stays hidden
            // unless the global override is on.
            IsVisible = _alwaysShow || IsOwnedByViewer;

            if (!IsVisible && CurrentSite != null)
            {
                IsVisible = CurrentSite.GetInspected(GeoLevel.ViewerFaction);
            }
        }

        /// <summary>
        /// Assigns new AI
        /// </summary>
        public void AssignAI(AICoreType aICoreType)
        {
            // The current type is read before AssignedAI is reset, because GetAssignedAIType
            // depends on it. An assigned core goes back to the wallet as scrap, and a new core is
            // taken only when the request is not None. Passing None just removes the current core.
            ResourceType currentAIType = GetAssignedAIType();
            if (AssignedAI != AICoreType.None)
            {
                Owner.Wallet.Give(new ResourceUnit(currentAIType, 1f), OperationReason.Scrap);
                AssignedAI = AICoreType.None;
            }

            if (aICoreType != AICoreType.None)
            {
                ResourceUnit gain = new ResourceUnit(ResourceType.AICore1, 1f);
                Owner.Wallet.Take(gain, OperationReason.None);
                AssignedAI = aICoreType;
            }
        }

        /// <summary>
        /// Unknown levels map to ResourceType.None, the same as no core.
        /// </summary>
        private ResourceType GetAssignedAIType()
        {
            switch (AssignedAI)
            {
            case AICoreType.None:
                return ResourceType.None;
            case AICoreType.Level1:
                return ResourceType.AICore1;
            case AICoreType.Level2:
                return ResourceType.AICore2;
            case AICoreType.Level3:
                return ResourceType.AICore3;
            default:
                return ResourceType.None;
            }
        }

        public void ActivateFactionControl(VehicleFactionControllerDef def)
        {
            // Calling this again on a vehicle that already has a controller does nothing.
            if (gameObject.GetComponent<VehicleFactionController>() != null)
            {
                return;
            }
            VehicleFactionController vehicleController =
                GameUtl.GameComponent<DefRepository>().Instantiate<VehicleFactionController>((BaseDef)def, this.gameObject, null, null, false);

            vehicleController.OnActorInitialized(this);

            // gvData holds the last data recorded or processed, so after a load the saved
            // controller state is applied only if ProcessInstanceData ran first.
            if (gvData?.VehicleControllerInstanceData != null)
            {
                gameObject.GetComponent<VehicleFactionController>()
                    .ProcessInstanceData(gvData.VehicleControllerInstanceData);
            }
            // Order is instantiate, initialize with the actor, apply saved data, then enter play.
            vehicleController.OnActorEnteredPlay(this);
        }

        public override string ToString()
        {
            return Name;
        }


        [ConsoleCommand(Command = "tpv", Description = "Teleport the selected vehicle to the site under cursor")]
        public static void TeleportVehicle(IConsole console)
        {
            GeoscapeView view = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().View;

            GeoVehicle geoVehicle = view.SelectedActor as GeoVehicle;
            if (geoVehicle != null)
            {
                // The cast throws if the actor under the cursor is not a GeoSite.
                GeoSite geoSite = (GeoSite)view.SelectSiteAtCursor().Actor;
                if (geoSite != null)
                {
                    geoVehicle.TeleportToSite(geoSite);
                }
            }
        }

        [ConsoleCommand(Command = "rangev", Description = "Set vehicle's remaining fuel range")]
        public static void RangeVehicle(IConsole console, params string[] parameters)
        {
            GeoVehicle geoVehicle = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().View.SelectedActor as GeoVehicle;
            if (geoVehicle != null)
            {
                // float.Parse throws when the parameter is missing or is not a number.
                geoVehicle.RangeRemaining = new EarthUnits(float.Parse(parameters[0]));
            }
        }

        [ConsoleCommand(Command = "set_vmp", Description = "Set maintenance points to the selected vehicle")]
        public static void SetVehicleMaintenancePoints(IConsole console, params string[] parameters)
        {
            GeoVehicle geoVehicle = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().View.SelectedActor as GeoVehicle;

            float vmp = 0;
            // A missing or unparsable value throws ConsoleCommandException; a parsed value still
            // goes through the clamp in SetMaintenancePoints.
            if (parameters.Length > 0 && float.TryParse(parameters[0], out vmp))
            {
                geoVehicle.SetMaintenancePoints(vmp);
            }
            else
            {
                throw new ConsoleCommandException("Invalid params for setting vehicle's maintenance points");
            }
        }

        [ConsoleCommand(Command = "get_vmp", Description = "Get maintenance points of the selected vehicle")]
        public static void GetVehicleMaintenancePoints(IConsole console)
        {
            GeoVehicle geoVehicle = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().View.SelectedActor as GeoVehicle;
            if (geoVehicle != null)
            {
                console.WriteLine(string.Format("Vehicle {0} has {1} maintenance points", geoVehicle.Name, geoVehicle.Stats.MaintenancePoints));
            }
        }

        [ConsoleCommand(Command = "toggle_vehicles", Description = "Toggle all vehicles visiblity")]
        public static void ToggleVehicles(IConsole console)
        {
            GeoLevelController controller = GeoLevelController._ConsoleGetLevelController();

            // The static flag is flipped once and then every vehicle on the map re-evaluates its
            // visibility.
            _alwaysShow = !_alwaysShow;
            foreach (GeoVehicle v in controller.Map.Vehicles)
            {
                v.RefreshVisibility();
            }
        }

        [ConsoleCommand(Command = "vehicle_destroy", Description = "Destroy vehicles from site or under cursor")]
        public static void DestroyVehicle(IConsole console)
        {
            GeoscapeSelectionInfo selection = GeoLevelController._ConsoleGetLevelController().View.SelectAtCursor(false);
            if (selection.Actor is GeoSite)
            {
                // A site selection destroys every vehicle at that site, iterating over an array
                // copy of its vehicle list.
                foreach (GeoVehicle vehicle in ((GeoSite)selection.Actor).Vehicles.ToArray())
                {
                    vehicle.Destroy();
                }
            }
            else if (selection.Actor is GeoVehicle)
            {
                ((GeoVehicle)selection.Actor).Destroy();
            }
            else
            {
                // Any selection that is neither a site nor a vehicle is rejected.
                throw new ConsoleCommandException("Invalid selected actor!");
            }
        }

        public override bool IsSpawned => true;

        protected override void RecordInstanceData(ActorInstanceData data)
        {
            base.RecordInstanceData(data);

            // The data object is cached so ActivateFactionControl can read it later.
            gvData = (GeoVehicleInstanceData)data;

            gvData.SurfacePos = Surface.position;
            gvData.SurfaceRot = Surface.rotation;
            gvData.Owner = Owner.Def.PPFactionDef;
            gvData.RangeRemaining = RangeRemaining.Value;
            gvData.CurrentSite = CurrentSite;
            gvData.DestinationSites = this._destinationSites.ToList();
            gvData.Travelling = Travelling;
            gvData.TacUnits = this.TacUnits.ToList();
            gvData.MaintenancePoints = Stats.MaintenancePoints;
            gvData.NextScheduledRepairTime = _scheduledRepair;
            // A running exploration is saved as its timer's next update time; Never means no
            // exploration is running.
            gvData.NextSiteExplorationUpdate = _explorationUpdateable == null ? NextUpdate.Never : _explorationUpdateable.NextUpdate;
            gvData.MaintenancePointsToRepair = _maintenancePointsToRepair;
            gvData.VehicleID = VehicleID;
            gvData.VehicleControllerInstanceData = GetComponent<VehicleFactionController>()?.RecordInstanceData();
            gvData.StartExplorationTime = this.StartedExplorationAt;
        }

        /// <summary>
        /// Last instance data recorded or processed; ActivateFactionControl reads the faction
        /// controller data from it.
        /// </summary>
        private GeoVehicleInstanceData gvData;

        public override void ProcessInstanceData(ActorInstanceData data)
        {
            base.ProcessInstanceData(data);

            gvData = (GeoVehicleInstanceData)data;

            Surface.position = gvData.SurfacePos;
            Surface.rotation = gvData.SurfaceRot;

            // Owner is set first, which goes through the setter and so needs Initialize to have
            // run.
            Owner = GeoLevel.GetFaction(gvData.Owner);
            // Stats are rebuilt from the def's BaseStats before the saved maintenance points are
            // written over them.
            Stats = VehicleDef.BaseStats.Clone();
            RangeRemaining = new EarthUnits(gvData.RangeRemaining);
            CurrentSite = gvData.CurrentSite;
            _destinationSites.Clear();
            _destinationSites.AddRange(gvData.DestinationSites);
            // Restored after CurrentSite because the setter clears the site when switching to
            // travelling with a site set.
            Travelling = gvData.Travelling;

            _tacUnits.Clear();
            Global.AddRange(_tacUnits, gvData.TacUnits);
            Stats.MaintenancePoints = gvData.MaintenancePoints;
            _maintenancePointsToRepair = gvData.MaintenancePointsToRepair;
            _scheduledRepair = gvData.NextScheduledRepairTime;
            VehicleID = gvData.VehicleID;

            StartedExplorationAt = gvData.StartExplorationTime;
            // Never marks a save with no running exploration. Otherwise the timer and the progress
            // visuals resume from the saved start and next update time.
            if (gvData.NextSiteExplorationUpdate != NextUpdate.Never)
            {
                this.ExploreCurrentSite(gvData.StartExplorationTime, gvData.NextSiteExplorationUpdate.NextTime);
            }
        }

        /// <summary>
        /// Clamps the points to the range 0 to MaxMaintenancePoints and then raises
        /// OnMaintenanceChanged. If the value rounds up to the maximum, it snaps to the maximum and
        /// the limit event fires; a value of exactly 0 gets the zero handler.
        /// </summary>
        public void SetMaintenancePoints(float points)
        {

            int oldValue = (int)Stats.MaintenancePoints;

            Stats.MaintenancePoints = Mathf.Clamp(points, 0.0f, Stats.MaxMaintenancePoints);

            OnMaintenanceChanged?.Invoke(this, oldValue, (int)Stats.MaintenancePoints);

            // Example: with a maximum of 100, 99.4 rounds up to 100, so the value snaps to 100 and
            // OnReachingMaintenanceLimit fires, although OnMaintenanceChanged has already reported
            // 99.
            if (Mathf.CeilToInt(Stats.MaintenancePoints) == Stats.MaxMaintenancePoints)
            {
                OnReachingMaxMaintenancePoints();
            }
            if (Stats.MaintenancePoints == 0)
            {
                OnFullyRepairingMaintenancePoints();
            }
        }

        public void AddMaintenancePoints(float points)
        {
            // A negative amount lowers the points, and the clamp stops them at 0.
            SetMaintenancePoints(Stats.MaintenancePoints + points);
        }

        public void OnReachingMaxMaintenancePoints()
        {
            Stats.MaintenancePoints = Stats.MaxMaintenancePoints;
            OnReachingMaintenanceLimit?.Invoke(this);
        }

        public void OnFullyRepairingMaintenancePoints()
        {
            Stats.MaintenancePoints = 0;
        }

        /// <summary>
        /// Refused with false while IsRepairing. Otherwise a positive amount is taken off the
        /// maintenance points at once (clamped at 0) and the pending amount is reset.
        /// OnRepairComplete fires and the method returns true, even when the amount is zero or
        /// negative.
        /// </summary>
        public bool ScheduleRepair(TimeUnit afterTime, float maintenancePointsToRepair)
        {
            if (!IsRepairing)
            {
                _maintenancePointsToRepair = maintenancePointsToRepair;

                if (_maintenancePointsToRepair > 0)
                {
                    AddMaintenancePoints(-1 * _maintenancePointsToRepair);
                    _maintenancePointsToRepair = 0;
                }

                OnRepairComplete?.Invoke(this);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Computes the same value as RangeToMaintenance.
        /// </summary>
        public float GetRangeUntilRepairIsNeeded()
        {
            return (Stats.MaxMaintenancePoints - Stats.MaintenancePoints) / Stats.MaintenancePointsPerKm;
        }

        /// <summary>
        /// Adds without checking FreeCharacterSpace or duplicates, then raises OnCharacterAdded.
        /// </summary>
        public void AddCharacter(GeoCharacter character)
        {
            _tacUnits.Add(character);

            this.OnCharacterAdded?.Invoke(this, character);
        }

        public void RemoveCharacter(GeoCharacter character)
        {
            // OnCharacterRemoved is raised even when the character was not aboard.
            _tacUnits.Remove(character);

            this.OnCharacterRemoved?.Invoke(this, character);
        }

        /// <summary>
        /// Counts only GeoCharacter entries, not every TacUnit.
        /// </summary>
        public int GetCharacterCount()
        {
            return this.Characters.Count();
        }

        public IEnumerable<GeoCharacter> GetAllCharacters()
        {
            return Characters;
        }

        /// <summary>
        /// Transfers are allowed only while the vehicle is parked and not travelling, and only with
        /// the site it is parked at or a vehicle at that same site.
        /// </summary>
        public bool CanTransferBetweenContainer(IGeoCharacterContainer container)
        {
            if (this.CurrentSite == null || this.Travelling)
            {
                return false;
            }

            if (this.CurrentSite == container)
            {
                return true;
            }

            return this.CurrentSite.Vehicles.Any(v => v == container);
        }
    }
}
