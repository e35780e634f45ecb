/*
 * Runs one faction on the geoscape map. It holds that faction's wallet, item storage, havens,
 * objectives, specializations and planned base attacks, and passes on events from the map, its
 * sites, vehicles, research and manufacturing through its own events. Setup runs in a set order:
 * Init creates diplomacy and tags, SetGeoLevel binds the level, OnLevelStart wires subscriptions
 * and takes either the new-game or the loaded-game path, and OnAfterFactionsLevelStart finishes
 * the work that needs research, havens and diplomacy to exist. OnLevelEnd undoes the subscriptions
 * and stops the timers, and RecordInstanceData takes the snapshot whose presence later selects the
 * loaded-game path. A daily timer calls UpdateFaction, which drives haven upkeep, diplomacy,
 * income, zone construction, research and manufacturing. Static console commands give debugging
 * access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Effects;
using Base.UI;
using Base.UI.MessageBox;
using Base.Utils;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Research.Reward;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.Levels.Factions.Modifiers;
using PhoenixPoint.Geoscape.Levels.Objectives;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
// ReSharper disable UnusedParameter.Global

namespace PhoenixPoint.Geoscape.Levels
{
    /// <summary>
    /// Controller of particular alien or friendly faction
    /// </summary>
    public class GeoFaction : Defineable, IDiplomaticParty, IGameTagsProvider
    {
        /// <summary>
        /// Signatures for the events below. Most of them pass the raising faction as the first
        /// argument, so one handler can serve several factions.
        /// </summary>
        public delegate void FactionControllerVehicleEventHandler(GeoFaction controller, GeoVehicle vehicle);
        public delegate void FactionControllerMissionEventHandler(GeoFaction controller, GeoMission mission, GeoSite site);
        public delegate void FactionControllerObjectiveHandler(GeoFaction controller, GeoFactionObjective objective);
        public delegate void FactionControllerObjectivesChanged(GeoFaction controller);
        public delegate void FactionControllerVehicleArrivedEventHandler(GeoFaction controller, GeoVehicle vehicle, bool justPassing);
        public delegate void FactionControllerVehicleMaintenanceEventHandler(GeoFaction controller, GeoVehicle vehicle, int oldValue, int newValue);
        public delegate void FactionControllerSiteEventHandler(GeoFaction controller, GeoSite site);
        public delegate void FactionControllerHavenZoneEventHandler(GeoFaction controller, GeoHaven haven, GeoHavenZone zone);
        public delegate void FactionControllerItemEventHandler(GeoFaction controller,ItemDef item);
        public delegate void FactionControllerCharacterDiedEventHandler(GeoFaction controller, GeoCharacter character, IGeoCharacterContainer container, CharacterDeathReason resason);
        public delegate void FactionControllerCharacterContainerHandler(GeoFaction controller, GeoCharacter character, IGeoCharacterContainer container);
        public delegate void FactionConrollerScannerHandler(GeoFaction controller, GeoScanner scanner);
        public delegate void FactionControllerScannerCapacityChangedEventHandler(GeoFaction faction);
        public delegate void FactionSpecializationEventHandler(SpecializationDef spec);
        public delegate void FactionSiteAttackHandler(GeoFaction faction, SiteAttackSchedule attack);

        /// <summary>
        /// VehicleAdded is raised by CreateVehicle, VehicleRemoved by UnregisterVehicle,
        /// VehicleArrived at the end of OnVehicleArrived, and VehicleTravelStarted by
        /// OnTravelStarted.
        /// </summary>
        public event FactionControllerVehicleEventHandler VehicleAdded;
        public event FactionControllerVehicleEventHandler VehicleRemoved;
        public event FactionControllerVehicleArrivedEventHandler VehicleArrived;
        public event FactionControllerVehicleEventHandler VehicleTravelStarted;

        /// <summary>
        /// Event triggered after vehicle is refilled
        /// </summary>
        public event FactionControllerVehicleEventHandler VehicleRefill;
        /// <summary>
        /// These relay the vehicle maintenance and repair events that RegisterVehicle subscribes
        /// to.
        /// </summary>
        public event FactionControllerVehicleEventHandler VehicleReachingMaintenanceLimit;
        public event FactionControllerVehicleMaintenanceEventHandler VehicleMaintenaceChanged;
        public event FactionControllerVehicleEventHandler VehicleRepairComplete;
        public delegate void FactionControllerEventHandler(GeoFaction controller);
        /// <summary>
        /// Raised by OnIncomeChanged. UpdateProduction calls it each time it recomputes income,
        /// even when the total did not change.
        /// </summary>
        public event FactionControllerEventHandler IncomeChanged;
        /// <summary>
        /// Raised only by KillCharacter, and only when the unit was found in one of this faction's
        /// vehicles or sites and removed from it.
        /// </summary>
        public event FactionControllerCharacterDiedEventHandler CharacterDied;
        public event FactionControllerCharacterContainerHandler CharacterAdded;
        public event FactionControllerCharacterContainerHandler CharacterRemoved;
        /// <summary>
        /// ScannerAdded comes from CreateScanner. ScannerCompletedScan relays scans from scanners
        /// wired through RegisterScanner.
        /// </summary>
        public event FactionConrollerScannerHandler ScannerAdded;
        public event FactionConrollerScannerHandler ScannerCompletedScan;
        /// <summary>
        /// Raised by the ScannerCapacity setter, and only when the value actually changes.
        /// </summary>
        public event FactionControllerScannerCapacityChangedEventHandler ScannerCapacityChanged;
        public event FactionSpecializationEventHandler OnSpecializationAdded;
        /// <summary>
        /// Both events fire only when this faction is the inspector or visitor reported by the map.
        /// </summary>
        public event FactionControllerSiteEventHandler OnSiteInspected;
        public event FactionControllerSiteEventHandler OnSiteFirstTimeVisitEventHandler;
        public event FactionControllerItemEventHandler ItemManufacturedEventHandler;
        /// <summary>
        /// Chosen in OnSiteMissionEnded from this faction's own entry in the mission result.
        /// </summary>
        public event FactionControllerMissionEventHandler MissionWonEventHandler;
        public event FactionControllerMissionEventHandler MissionLostEventHandler;
        /// <summary>
        /// Raised by OnMissionPreApplyResult, which other code calls before a mission's results are
        /// applied.
        /// </summary>
        public event FactionControllerMissionEventHandler MissionPreResultApplyEventHandler;
        public event FactionControllerHavenZoneEventHandler OnHavenZoneCompleted;

        public event FactionControllerVehicleEventHandler VehicleVisitedSite;
        /// <summary>
        /// Raised when an objective is added or removed, and when any assigned objective reports an
        /// update.
        /// </summary>
        public event FactionControllerObjectivesChanged ObjectivesChanged;
        public event FactionControllerObjectiveHandler ObjectiveCompleted;
        public event Action<GeoFaction, ResearchElement> ResearchStartedEventHandler;
        public event Action<GeoFaction, ResearchElement> ResearchCompletedEventHandler;
        /// <summary>
        /// Unlike most events here, this one does not pass the faction; the result object and the
        /// mission are the only arguments.
        /// </summary>
        public event Action<GeoFactionRewardApplyResult, GeoMission> OnMissionApplyRewardEventHandler;
        public event Action<GeoFaction, GeoHavenZone> OnZoneBuilt;
        public event Action<GeoFaction, PassiveModifierAbilityDef> OnCharacterPassiveModAdded;
        /// <summary>
        /// Raised by ScheduleSiteAttack after a SiteAttackSchedule has been armed.
        /// </summary>
        public event FactionSiteAttackHandler SiteAttackScheduled;

        /// <summary>
        /// Filtered lazily from the level's faction list through GetFactionsWithDiplomacyState, so
        /// it is evaluated again on every enumeration.
        /// </summary>
        public IEnumerable<GeoFaction> Allies
            => GetFactionsWithDiplomacyState(PartyDiplomacyState.Allied);

        /// <summary>
        /// All GeoHavens owned by this faction.
        /// </summary>
        public IEnumerable<GeoHaven> Havens => _havens;
        /// <summary>
        /// A single instance for the faction's lifetime. A loaded game copies the saved values into
        /// it instead of replacing it, so references to it that were handed out stay on the live
        /// wallet.
        /// </summary>
        public Wallet Wallet { get; } = new Wallet();
        /// <summary>
        /// Storage shared by the whole faction. It is used only when UseGlobalStorage is set;
        /// otherwise items live in per-site storage, as GetItemStorage picks.
        /// </summary>
        public ItemStorage ItemStorage = new ItemStorage();

        /// <summary>
        /// Maintained by AddTacticalFactionEffect and RemoveTacticalFactionEffect. AddNotContained
        /// keeps an effect from being listed twice.
        /// </summary>
        public List<EffectDef> ActorModifierEffects { get; private set; } = new List<EffectDef>();

        /// <summary>
        /// Stays null unless Def.HasManufacturing, which is why callers such as UpdateManufacturing
        /// and GetAvailableFactionUnits check for null first.
        /// </summary>
        public ItemManufacturing Manufacture { get; private set; }
        /// <summary>
        /// Null until LevelStartNewGame creates an empty set or LevelStartLoadedGame takes the
        /// saved one. For the inactive faction it stays null.
        /// </summary>
        public HashSet<ItemDef> UnlockedMutations { get; private set; }
        public GameTagsList GameTags { get; private set; }
        /// <summary>
        /// Created near the end of OnLevelStart, after the new- or loaded-game path, so it is null
        /// during those paths and for the inactive faction.
        /// </summary>
        public GeoFactionStatModifiers FactionStatModifiers { get; private set; }
        /// <summary>
        /// With global storage, the shared ItemStorage is returned. Otherwise the storage of the
        /// owned site nearest to relatedSite is returned; for example, with owned sites at
        /// distances 5 and 2, the one at 2 is chosen. If the faction owns no sites, the result is
        /// null.
        /// </summary>
        public ItemStorage GetItemStorage(GeoSite relatedSite)
        {
            if (UseGlobalStorage) { return ItemStorage; }
            var site = Sites.OrderBy(p => GeoMap.Distance(relatedSite, p)).FirstOrDefault();
            if (site == null) { return null; }
            return site.ItemStorage;
        }
        /// <summary>
        /// Set at the start of OnAfterFactionsLevelStart, before the inactive-faction check, so the
        /// inactive faction also reports ready. OnSiteOwnerChanged uses it to decide whether a
        /// newly gained site is initialized at once.
        /// </summary>
        public bool IsFactionReady { get; private set; }
        /// <summary>
        /// Created in Init, then replaced by the saved object in LevelStartLoadedGame.
        /// </summary>
        public FactionDiplomacy Diplomacy { get; private set; }
        /// <summary>
        /// When non-null at level start, the loaded-game path is taken. RecordInstanceData fills it
        /// from the live state.
        /// </summary>
        public GeoFactionInstanceData InstanceData { get; set; }
        /// <summary>
        /// Recomputed from site production by UpdateProduction and paid into Wallet by each daily
        /// UpdateFaction.
        /// </summary>
        public FactionResourceOutput ResourceIncome { get; } = new FactionResourceOutput();

        /// <summary>
        /// List of all characters including ones in vehicles and site
        /// </summary>
        public IEnumerable<GeoCharacter> Characters
            => Vehicles.SelectMany(p => p.Characters).Concat(Sites.SelectMany(p => p.Characters));
        /// <summary>
        /// Built from the same vehicle and site sources as Characters, keeping only characters
        /// whose class is human. Passive faction modifiers are pushed to these characters.
        /// </summary>
        public IEnumerable<GeoCharacter> HumanSoldiers
            => Vehicles.SelectMany(p => p.Characters).Concat(Sites.SelectMany(p => p.Characters)).Where(c => c.ClassDef.IsHuman);
        /// <summary>
        /// Read-only view of the list kept by AddSpecialization and RemoveSpecialization.
        /// </summary>
        public IReadOnlyList<SpecializationDef> AvailableCharacterSpecializations => _availableCharacterSpecializations;
        /// <summary>
        /// Zone definitions the faction may currently construct. UpdateBuildingQueue only builds
        /// BuildZones entries whose zone appears here.
        /// </summary>
        public List<GeoHavenZoneDef> AvailableBuildZones { get; private set; } = new List<GeoHavenZoneDef>();
        /// <summary>
        /// Target amounts per zone type, read straight from the definition.
        /// </summary>
        public IEnumerable<GeoFactionDef.ZoneDistributionData> BuildZones { get => Def.BuildZones; }

        /// <summary>
        /// Backing list. AddSpecialization refuses duplicates, so each definition appears at most
        /// once.
        /// </summary>
        private List<SpecializationDef> _availableCharacterSpecializations = new List<SpecializationDef>();

        /// <summary>
        /// Interface members expose the diplomacy object and the faction definition as this party's
        /// key.
        /// </summary>
        PartyDiplomacy IDiplomaticParty.Diplomacy => Diplomacy;
        IDiplomaticPartyKey IDiplomaticParty.Key => Def.PPFactionDef;

        /// <summary>
        /// Stays null unless Def.HasResearch, which SetupResearch checks at level start.
        /// </summary>
        public PhoenixPoint.Geoscape.Entities.Research.Research Research;

        /// <summary>
        /// Starts at int.MaxValue, so capacity is effectively unlimited until a subclass sets it
        /// through the protected setter.
        /// </summary>
        private int _scannerCapacity = int.MaxValue;
        private List<GeoFactionObjective> _objectives = new List<GeoFactionObjective>();
        /// <summary>
        /// One SiteAttackSchedule per known Phoenix base. It is filled only for factions whose
        /// definition can attack Phoenix bases, and saved and restored with the instance data.
        /// </summary>
        private List<SiteAttackSchedule> _phoenixBaseTargets = new List<SiteAttackSchedule>();
        /// <summary>
        /// At level start, only functioning havens are added. After that, OnSiteOwnerChanged and
        /// OnSiteStateChanged add and remove entries.
        /// </summary>
        private List<GeoHaven> _havens = new List<GeoHaven>();
        /// <summary>
        /// Copied from the definition in OnLevelStart and cleared in OnLevelEnd, so vehicle
        /// register and unregister calls after the level ends no longer change the manufacturing
        /// queue.
        /// </summary>
        private bool _automanufactureVehicles;
        /// <summary>
        /// Days until the next diplomacy request. It is decremented by each daily update and reset
        /// by RefreshDiplomacyRequests when a request is generated.
        /// </summary>
        private int _nextFactionRequestCountdownDays;
        protected GeoLevelController _level;
        /// <summary>
        /// Timer handles are kept so OnLevelEnd can stop them and RecordInstanceData can save when
        /// each would next run.
        /// </summary>
        private IUpdateable _factionUpdateUpdateable;
        private IUpdateable _healRosterUpdateable;
        private IUpdateable _generateRecruitsUpdateable;

        private static readonly TimeUnit FactionUpdateInterval = TimeUnit.FromDays(1);

        /// <summary>
        /// Notifies through ScannerCapacityChanged only on a real change, so setting the same value
        /// again is silent.
        /// </summary>
        public int ScannerCapacity
        {
            get { return _scannerCapacity; }
            protected set
            {
                if (_scannerCapacity == value)
                    return;
                _scannerCapacity = value;
                ScannerCapacityChanged?.Invoke(this);
            }
        }
        /// <summary>
        /// These compare against the level's special factions, so they need SetGeoLevel to have
        /// been called first.
        /// </summary>
        public bool IsInactiveFaction => _level.InactiveFaction == this;
        public bool IsViewerFaction => _level.ViewerFaction == this;
        public bool IsNeutralFaction => _level.NeutralFaction == this;
        public bool UseGlobalStorage => Def.UseGlobalStorage;

        public IReadOnlyList<GeoFactionObjective> Objectives => _objectives;
        public IEnumerable<SiteAttackSchedule> PhoenixBaseAttackSchedule => _phoenixBaseTargets;

        /// <summary>
        /// All <see cref="GeoSite"/> owned by this faction.
        /// </summary>
        public IEnumerable<GeoSite> Sites => _level.Map.AllSites.Where(site => site.Owner == this);

        /// <summary>
        /// Vehicles and Scanners are filtered from the whole map on every enumeration. Ownership is
        /// decided by each actor's Owner, not by any list in this class.
        /// </summary>
        public IEnumerable<GeoVehicle> Vehicles => _level.Map.Vehicles.Where(veh => veh.Owner == this);
        public IEnumerable<GeoScanner> Scanners => _level.Map.Scanners.Where(sc => sc.Owner == this);
        public BaseDef BaseDef { get; set; }
        public GeoHavenZone BuildingZone { get; private set; }

        /// <summary>
        /// Converts hours to minutes; for example, HealRosterAfterHours = 2 gives 120 minutes. A
        /// value of zero gives TimeUnit.Zero, and then no heal timer is started.
        /// </summary>
        private TimeUnit HealRosterInterval => TimeUnit.FromMinutes(60 * Def.HealRosterAfterHours);

        public GeoFactionDef Def => (GeoFactionDef)BaseDef;

        public string GetPPName() => Def.GetPPName();

        public LocalizedTextBind Name => Def.Name;

        /// <summary>
        /// Counter used for vehicle IDs. It is incremented before use, so the first vehicle gets 1,
        /// and it is saved and restored so IDs are not reused after loading.
        /// </summary>
        private int _lastVehicleIndex;
        
        /// <summary>
        /// Must run before anything that touches Diplomacy or GameTags. The diplomacy object
        /// created here is replaced when a saved game is loaded.
        /// </summary>
        public void Init(BaseDef def, DefRepository repo)
        {
            BaseDef = def;
            var sharedData = GameUtl.GameComponent<SharedData>();
            PartyDiplomacySettingsDef factionDiplomacySettingsDef = sharedData.DiplomacySettings;
            Diplomacy = new FactionDiplomacy(this, factionDiplomacySettingsDef);
            GameTags = new GameTagsList();
        }

        /// <summary>
        /// Must precede OnLevelStart, because nearly every property and handler here reads _level.
        /// </summary>
        public void SetGeoLevel(GeoLevelController level)
        {
            _level = level;
        }

        /// <summary>
        /// Snapshot used for saving. The lists of targets, tags and objectives are copied here,
        /// while the other members are assigned directly. Timers that are not running are recorded
        /// as NextUpdate.Never, which the loaded-game path treats as "do not restart".
        /// </summary>
        public void RecordInstanceData()
        {
            InstanceData = new GeoFactionInstanceData
            {
                FactionDef = Def.PPFactionDef,
                Wallet = Wallet,
                ItemStorage = ItemStorage,
                HealRosterNextUpdate = _healRosterUpdateable?.NextUpdate ?? NextUpdate.Never,
                GenerateRecruitsNextUpdate = _generateRecruitsUpdateable?.NextUpdate ?? NextUpdate.Never,
                PhoenixBaseTargets = _phoenixBaseTargets.ToList(),
                BuildingZone = BuildingZone,
                GameTags = new GameTagsList(GameTags),
                Research = Research,
                ManufactureQueue = Manufacture,
                UnlockedMutations = UnlockedMutations,
                Diplomacy = Diplomacy,
                Objectives = Objectives.ToList(),
                ExtendedInstanceData = RecordExtendedInstanceData(),
                NextFactionRequestCountdownDays = _nextFactionRequestCountdownDays,
                LastVehicleIndex = _lastVehicleIndex
            };
        }
        /// <summary>
        /// Hook for subclasses to save extra data alongside the instance data. The base class saves
        /// nothing.
        /// </summary>
        protected virtual object RecordExtendedInstanceData()
        {
            return null;
        }
        
        /// <summary>
        /// Sets faction up along with all bindings to other systems (sites, vehicles, research, manufacturing).
        /// </summary>
        public virtual void OnLevelStart()
        {
            // The inactive faction gets no wiring at all, so its manufacturing, research, mutation
            // set and stat modifiers stay unset.
            if (IsInactiveFaction)
            {
                return;
            }

            _automanufactureVehicles = Def.ManufacturesVehicles;

            // Map-level subscriptions. OnLevelEnd removes each of them one for one.
            _level.Map.SiteAddonsChanged += OnSiteAddonsChanged;
            _level.Map.SiteInspectedChanged += OnSiteInspectedChanged;
            _level.Map.SiteFirstTimeVisited += OnFirstTimeVisitingSite;
            _level.Map.SiteOwnerChanged += OnSiteOwnerChanged;
            _level.Map.SiteStateChanged += OnSiteStateChanged;
            _level.Map.SiteMissionEnded += OnSiteMissionEnded;
            // Cleared here, and refilled later in OnAfterFactionsLevelStart from saved data
            // through AddObjective, so the handlers are attached again.
            _objectives.Clear();

            // Every owned site is subscribed, but only havens that are functioning are recorded in
            // _havens.
            foreach (var site in Sites)
            {
                SubscribeForSite(site);
                if (site.Type == GeoSiteType.Haven && site.State == GeoSiteState.Functioning)
                {
                    _havens.Add(site.GetComponent<GeoHaven>());
                }
            }

            // Only the character events are attached here. The full vehicle wiring is done by
            // RegisterVehicle.
            foreach (var vehicle in Vehicles)
            {
                vehicle.OnCharacterAdded += OnCharacterAdded;
                vehicle.OnCharacterRemoved += OnCharacterRemoved;
            }

            // Manufacturing and research are set up before the new-game or loaded-game branch,
            // because both receive the same instance data and reuse any saved queue or research
            // state.
            if (Def.HasManufacturing)
            {
                InitManufacturing(InstanceData);
            }
            
            if (Def.HasResearch)
            {
                SetupResearch(InstanceData);
            }

            // Runs for new and loaded games alike. AddSpecialization ignores definitions that are
            // already present.
            foreach (SpecializationDef spec in Def.InitialSpecializationDefs)
            {
                AddSpecialization(spec);
            }

            if (InstanceData != null)
            {
                LevelStartLoadedGame(InstanceData);
            }
            else
            {
                LevelStartNewGame();
            }

            // Created after the branch, so the setup paths above never see these modifiers.
            FactionStatModifiers = new GeoFactionStatModifiers(this);
            FactionStatModifiers.OnCharacterModsUpdated += OnAddedCharacterPassiveMod;
            
            // The first daily update is aligned to the next midnight. For example, at 15:30 the
            // timer fires after 510 minutes, and UpdateFactionCrt then reschedules itself with
            // GetNextDayUpdate.
            if (Def.UpdateFaction)
            {
                var date = _level.Timing.Now.DateTime.Date;
                var nextDayStart = TimeUnit.FromMinutes((float)(date.AddDays(1) - _level.Timing.Now.DateTime).TotalMinutes);
                _factionUpdateUpdateable = _level.Timing.Start(UpdateFactionCrt, NextUpdate.After(nextDayStart));
            }

            // Applies modifiers that already exist to the current human soldiers. Modifiers added
            // later reach them through OnAddedCharacterPassiveMod.
            if (FactionStatModifiers?.PassiveCharacterModifiers.Count > 0)
            {
                foreach (var character in HumanSoldiers)
                {
                    character.SetPassiveModifiers(FactionStatModifiers.PassiveCharacterModifiers);
                }
            }
        }

        /// <summary>
        /// Second start phase. It relies on OnLevelStart having created research, havens and
        /// diplomacy, and it does the cross-system work in both new and loaded games.
        /// </summary>
        public virtual void OnAfterFactionsLevelStart()
        {
            IsFactionReady = true;

            if (IsInactiveFaction)
            {
                return;
            }

            // In a loaded game, the permanent rewards of completed research are applied again. In
            // a new game, the faction's initial researches are applied instead.
            if (Research != null)
            {
                Research.WireResearchEvents();
                if (InstanceData != null)
                {
                    RebuildBonusesFromResearchState();
                }
                else
                {
                    Research.ApplyInitalFactionResearches();
                }
            }

            // Initial recruits are spawned only in a new game; a loaded game keeps its saved
            // rosters.
            if(InstanceData == null)
            {
                if (Def.HavensGenerateRecruits)
                {
                    foreach (var haven in Havens)
                    {
                        if (haven.CheckShouldSpawnRecruit())
                        {
                            haven.SpawnNewRecruit();
                        }
                    }
                }
            }

            // Recomputes the distances between every pair of owned havens before production and
            // the building queue are evaluated.
            SetHavensRange();

            UpdateProduction();
            UpdateBuildingQueue();


            // Trading stock is filled only for a new game.
            if (InstanceData == null)
            {
                foreach (var haven in Havens)
                {
                    haven.StockTradingResources();
                }
            }

            // Saved objectives are re-added through AddObjective so their events are wired again.
            // In a new game, a diplomacy request may be generated instead.
            if(InstanceData != null)
            {
                foreach (var objective in InstanceData.Objectives)
                {
                    AddObjective(objective);
                }
            }
            else if (Def.UpdateDiplomacyWithFactions)
            {
                RefreshDiplomacyRequests();
            }

            // Subscribed here, after LevelStartLoadedGame may have replaced the Diplomacy object,
            // so the handler is attached to the object that stays in use.
            Diplomacy.OnDiplomacyChanged += OnDiplomacyChanged;

            // A new game creates one schedule for each existing Phoenix base. A loaded game keeps
            // the list restored by LevelStartLoadedGame.
            if (Def.CanAttackPhoenixBases)
            {
                if (InstanceData == null)
                {
                    _phoenixBaseTargets.Clear();
                    var phoenixBasesSites = _level.Map.SitesByType[GeoSiteType.PhoenixBase];
                    _phoenixBaseTargets.AddRange(phoenixBasesSites.Select(site => new SiteAttackSchedule(site, this)));
                }
            }

            // The start callback is attached again on both paths. Schedules that already have an
            // attack pending are re-armed against the current timing and announced through
            // SiteAttackScheduled.
            if (Def.CanAttackPhoenixBases)
            {
                _level.Map.SiteAdded += OnSiteAdded;
                foreach (var siteTarget in _phoenixBaseTargets)
                {
                    siteTarget.StartAttackCallback = OnGenerateSiteAssaultMission;
                    if (siteTarget.HasAttackScheduled)
                    {
                        siteTarget.RescheduleAttack(_level.Timing);
                        ScheduleSiteAttack(siteTarget);
                    }
                }
            }
        }

        protected virtual void LevelStartNewGame()
        {
            if (IsInactiveFaction)
            {
                return;
            }

            // A new game starts with no unlocked mutations.
            UnlockedMutations = new HashSet<ItemDef>();

            // AddNotContained keeps starting tags that are already present from being added twice.
            GameTags.AddNotContained(Def.StartingTags);

            SetStartingResources();

            // A zero interval means no periodic healing timer is started.
            if (HealRosterInterval != TimeUnit.Zero)
            {
                _healRosterUpdateable = _level.Timing.Start(HealRoster, NextUpdate.After(HealRosterInterval));
            }

            // Recruit generation runs on a fixed number of days, taken from the definition.
            if (Def.HavensGenerateRecruits)
            {
                var recruitCheckInterval = TimeUnit.FromDays(Def.RecruitIntervalCheckDays);
                _generateRecruitsUpdateable = _level.Timing.Start(GenerateRecruits, NextUpdate.After(recruitCheckInterval));
            }

            //========================
            // Spawn vehicles and haven at start

            DistributeHavenZones();

            // Each starting vehicle goes to a different random owned site. Once the sites run out,
            // each remaining iteration logs a warning: with 4 vehicles and 2 sites, the warnings
            // report 2 and then 1 aircraft.
            var sites = Sites.ToList();
            for (int i = 0; i < Def.StartingVehiclesCount; ++i)
            {
                if (sites.Count == 0)
                {
                    Debug.LogWarning(
                        $"{Def.StartingVehiclesCount - i} aircrafts could not be build because there are not enough free sites for faction {this}");
                }
                else
                {
                    GeoSite siteChoice = sites.GetRandomElement();
                    CreateVehicle(siteChoice, Def.StartingVehicle);
                    sites.Remove(siteChoice);
                }
            }
        }

        /// <summary>
        /// Set the initial values for the resources that the givean enemy faction starts out with.
        /// </summary>
        protected virtual void SetStartingResources()
        {
            // Starting resources are given as a gift. Subclasses may override this step.
            Wallet.Give(Def.StartingResources, OperationReason.Gift);
        }

        protected virtual void LevelStartLoadedGame(GeoFactionInstanceData instanceData)
        {
            if (IsInactiveFaction)
            {
                return;
            }

            // Takes the saved set object itself.
            UnlockedMutations = instanceData.UnlockedMutations;

            // Restored so that new vehicle IDs continue after the saved counter.
            _lastVehicleIndex = instanceData.LastVehicleIndex;

            //========================
            // Restore storage and wallets
            Wallet.CopyFrom(instanceData.Wallet);
            // Cleared first so the storage holds exactly the saved items.
            ItemStorage.Clear();
            ItemStorage.AddItems(instanceData.ItemStorage);

            // The object created in Init is replaced. Any handler attached to the old object
            // before this point would no longer receive events.
            Diplomacy = instanceData.Diplomacy;

            // The heal timer restarts at its saved next-run time only if it was running when saved
            // and the interval is still non-zero.
            if(instanceData.HealRosterNextUpdate != NextUpdate.Never && HealRosterInterval != TimeUnit.Zero)
            {
                _healRosterUpdateable = _level.Timing.Start(HealRoster, instanceData.HealRosterNextUpdate);
            }

            // Recruit generation resumes only if the definition enables it, the timer was running
            // when saved, and the check interval is non-zero.
            if(Def.HavensGenerateRecruits && instanceData.GenerateRecruitsNextUpdate != NextUpdate.Never && (TimeUnit)Def.RecruitIntervalCheckDays != TimeUnit.Zero)
            {
                _generateRecruitsUpdateable = _level.Timing.Start(GenerateRecruits, instanceData.GenerateRecruitsNextUpdate);
            }

            // Schedules are restored here, while their start callbacks are attached in
            // OnAfterFactionsLevelStart.
            _phoenixBaseTargets.Clear();
            _phoenixBaseTargets.AddRange(instanceData.PhoenixBaseTargets);
            BuildingZone = instanceData.BuildingZone;

            //========================
            // Restore game tags
            GameTags.Clear();
            // Cleared first so the saved tags replace the ones added at Init. The add mode reports
            // an error if an exclusive tag is already present.
            GameTags.AddRange(instanceData.GameTags,GameTagAddMode.ErrorOnExistingExclusive);

            _nextFactionRequestCountdownDays = instanceData.NextFactionRequestCountdownDays;

            // Lets each owned site finish its own setup once its owner has been restored.
            foreach (var site in Sites)
            {
                site.SiteOwnerInitialized();
            }
        }

        /// <summary>
        /// Undoes OnLevelStart and OnAfterFactionsLevelStart. Removing a handler that was never
        /// added does nothing in C#, so this also runs for the inactive faction without harm.
        /// </summary>
        public virtual void OnLevelEnd()
        {
            _havens.Clear();
            _factionUpdateUpdateable?.Stop();
            _generateRecruitsUpdateable?.Stop();
            _healRosterUpdateable?.Stop();

            _level.Map.SiteAddonsChanged -= OnSiteAddonsChanged;
            _level.Map.SiteInspectedChanged -= OnSiteInspectedChanged;
            _level.Map.SiteFirstTimeVisited -= OnFirstTimeVisitingSite;
            _level.Map.SiteOwnerChanged -= OnSiteOwnerChanged;
            _level.Map.SiteStateChanged -= OnSiteStateChanged;
            _level.Map.SiteMissionEnded -= OnSiteMissionEnded;

            Diplomacy.OnDiplomacyChanged -= OnDiplomacyChanged;

            _automanufactureVehicles = false;

            foreach (var site in Sites)
            {
                UnsubscribeForSite(site);
            }

            // Pending attacks are cancelled and callbacks dropped, so no assault starts after the
            // level ends.
            foreach (var site in _phoenixBaseTargets)
            {
                site.StartAttackCallback = null;
                if (site.HasAttackScheduled)
                {
                    site.UnscheduleAttack();
                }
            }

            // A copy is iterated because RemoveObjective removes entries from _objectives.
            foreach (var objective in _objectives.ToList())
            {
                RemoveObjective(objective);
            }

            // Each of these may never have been created, for example when the definition lacks
            // manufacturing or research.
            Manufacture?.Uninit();
            Research?.Uninitialize();
            FactionStatModifiers?.Uninit();
        }

        /// <summary>
        /// Must stay paired with UnsubscribeForSite. Only havens get the zone-completion
        /// subscription.
        /// </summary>
        private void SubscribeForSite(GeoSite site)
        {
            site.OnCharacterAdded += OnCharacterAdded;
            site.OnCharacterRemoved += OnCharacterRemoved;
            site.ProductionChanged += OnSiteProductionChanged;

            if (site.Type == GeoSiteType.Haven)
            {
                site.GetComponent<GeoHaven>().OnZoneCompleted += HavenZoneCompleted;
            }
        }

        private void UnsubscribeForSite(GeoSite site)
        {
            site.OnCharacterAdded -= OnCharacterAdded;
            site.OnCharacterRemoved -= OnCharacterRemoved;
            site.ProductionChanged -= OnSiteProductionChanged;

            if (site.Type == GeoSiteType.Haven)
            {
                site.GetComponent<GeoHaven>().OnZoneCompleted -= HavenZoneCompleted;
            }
        }

        /// <summary>
        /// Sums the production of every owned site that has one, under the Production reason. It
        /// notifies listeners on every call.
        /// </summary>
        protected void UpdateProduction()
        {
            IEnumerable<ResourcePack> allIncome = Sites.Select(s => s.SiteProduction).Where(s => s != null);
            ResourceIncome.SetOutput(OperationReason.Production, allIncome);
            OnIncomeChanged();
        }

        /// <summary>
        /// Rebuilds each haven's list from scratch. With n owned havens, each one gets n-1 entries
        /// holding the distance to every other owned haven.
        /// </summary>
        private void SetHavensRange()
        {
            foreach(GeoHaven haven in Havens)
            {
                haven.HavensRange.Clear();
                var otherHavens = Havens.Where(h => h != haven)
                                        .Select(h => new GeoHaven.HavenRangeEntry()
                                        {
                                            Haven = h,
                                            Distance = GeoMap.Distance(haven.Site, h.Site)
                                        });
                haven.HavensRange.AddRange(otherHavens);
            }
        }

        /// <summary>
        /// Places the starting zones in two stages: first the zones every haven gets, then the
        /// pooled StartingZones spread over havens by weighted random choice.
        /// </summary>
        private void DistributeHavenZones()
        {
            var zonesToDistribute = Def.StartingZones.ToList();

            //First give the unique mandatory zones which are specified in the faction def
            foreach (var haven in Havens)
            {
                foreach (var zoneDef in Def.AllHavensStartingZones)
                {
                    // The count scales with population; for example, population 250 with a
                    // requirement of 100 gives 2. A requirement of 0 gives 1. The result is then
                    // capped by MaxZoneCount, and a haven that already has this zone is skipped.
                    int zonesCount = 1;
                    if (zoneDef.PopulationRequirements > 0)
                        zonesCount = Math.Max(1, haven.Population / zoneDef.PopulationRequirements);
                    zonesCount = Math.Min(zonesCount, zoneDef.MaxZoneCount);

                    if (zonesCount > 0 && !haven.Zones.Any(z => z.Def == zoneDef))
                    {
                        haven.BuildZone(zoneDef, true, zonesCount);
                    }
                }
            }

            // zone holds the entry being placed, and zonesToPlace holds how many of its copies are
            // still owed.
            GeoFactionDef.ZoneDistributionData zone = null;
            int zonesToPlace = 0;
            while (zonesToDistribute.Count > 0)
            {
                if (zone == null)
                {
                    zone = zonesToDistribute[0];
                    zonesToPlace = zone.Amount;
                }

                // Candidates are havens still within their starting limit of special zones that
                // can build the zone. Weights are recomputed for every single placement, so
                // earlier placements lower later weights.
                var weights = _havens.Where(h => h.ZonesStats.SpecialZones <= h.HavenDef.StartingSpecialZones && h.CanBuildZone(zone.Zone))
                    .ToDictionary(h => h, haven => GetHavenZonePlacementWeight(haven, zone.Zone));
                weights.RemoveWhere(r => r.Value == 0);
                // If no haven qualifies, the rest of this entry is dropped with a log line and the
                // loop moves on to the next entry.
                if (weights.Count == 0)
                {
                    Debug.Log($"Skipped adding {zonesToPlace} {zone.Zone} zones for {this} because there are no available havens!");
                    zonesToDistribute.RemoveAt(0);
                    zone = null;
                    continue;
                }

                GeoHaven toZone = weights.WeightedRandomElement(r => r.Value).Key;
                toZone.BuildZone(zone.Zone, true);
                zonesToPlace--;
                // Once every copy of the entry is placed, the entry is removed so the next one is
                // taken from index 0.
                if (zonesToPlace <= 0)
                {
                    if (zone != null)
                    {
                        zonesToDistribute.Remove(zone);
                        zone = null;
                    }
                }
            }
        }

        /// <summary>
        /// The weight starts at the haven's population. For special zones it is reduced by half the
        /// population for each special zone already present: population 100 with 1 special zone
        /// gives 50, and with 2 it gives 0, which the caller filters out. Integer division applies.
        /// </summary>
        private static int GetHavenZonePlacementWeight(GeoHaven haven, GeoHavenZoneDef zoneDef)
        {
            int weight = haven.Population;

            //Decrease score for leaders with many specialized zones
            if (zoneDef.IsSpecialZone)
            {
                weight -= haven.ZonesStats.SpecialZones * haven.Population / 2;
            }
            return weight;
        }

        /// <summary>
        /// Only raises the event; the schedule itself must already be armed.
        /// </summary>
        protected void ScheduleSiteAttack(SiteAttackSchedule target)
        {
            SiteAttackScheduled?.Invoke(this, target);
        }

        /// <summary>
        /// Reuses the saved manufacturing queue when one exists, otherwise creates an empty one. It
        /// is initialized before the completion handler is attached.
        /// </summary>
        protected void InitManufacturing(GeoFactionInstanceData instanceData)
        {
            if (instanceData != null && instanceData.ManufactureQueue != null)
            {
                Manufacture = InstanceData.ManufactureQueue;
            }
            else
            {
                Manufacture = new ItemManufacturing();
            }
            Manufacture.Init(this);
            Manufacture.OnItemCompleted += OnItemManufactured;
        }

        /// <summary>
        /// The `as` cast passes null to listeners when the finished item is not an ItemDef.
        /// </summary>
        protected void OnItemManufactured(ItemManufacturing.ManufactureQueueItem queueElement)
        {
            ItemManufacturedEventHandler?.Invoke(this, queueElement.Item as ItemDef);
        }

        /// <summary>
        /// The handlers are attached before Initialize, so events raised during initialization are
        /// relayed too.
        /// </summary>
        protected void SetupResearch(GeoFactionInstanceData instanceData)
        {
            if (instanceData != null && instanceData.Research != null)
            {
                Research = InstanceData.Research;
            }
            else
            {
                Research = new PhoenixPoint.Geoscape.Entities.Research.Research(this);
            }
            
            Research.OnResearchStarted += OnResearchStarted;
            Research.OnResearchCompleted += OnResearchCompleted;

            Research.Initialize();
        }

        /// <summary>
        /// Re-applies every reward of completed research that is not one-time. One-time rewards are
        /// not repeated on load.
        /// </summary>
        protected virtual void RebuildBonusesFromResearchState()
        {
            var allPermanentRewards = Research.Completed.SelectMany(t => t.Rewards).Where(r => !r.RewardOnce);
            foreach (var reward in allPermanentRewards)
                reward.GiveReward(this);
        }

        protected void OnResearchStarted(ResearchElement research)
        {
            ResearchStartedEventHandler?.Invoke(this, research);
        }

        /// <summary>
        /// Listeners are told first; then the research is offered to partner factions.
        /// </summary>
        protected virtual void OnResearchCompleted(ResearchElement research)
        {
            ResearchCompletedEventHandler?.Invoke(this, research);
            ShareResearchWithAllies(research);
        }

        /// <summary>
        /// Looks up this faction's relation with each faction and maps the relation's maximum value
        /// to a state. Factions with no relation are skipped. The result is lazy and is evaluated
        /// again on every enumeration.
        /// </summary>
        public virtual IEnumerable<GeoFaction> GetFactionsWithDiplomacyState(PartyDiplomacyState state)
        {
            return _level.Factions
                .Select(f =>
                {
                    PartyDiplomacy.Relation relation = Diplomacy?.GetRelation(f);
                    if (relation == null) return null;
                    if (Diplomacy.GetDiplomacyState(relation.MaxValue) != state) return null;
                    return f;
                })
                .Where(f => f != null);
        }

        /// <summary>
        /// Same as above, but keeps every faction whose state is at or above the given one in the
        /// enum's order.
        /// </summary>
        public virtual IEnumerable<GeoFaction> GetFactionsWithMinDiplomacyState(PartyDiplomacyState state)
        {
            return _level.Factions
                .Select(f =>
                {
                    PartyDiplomacy.Relation relation = Diplomacy?.GetRelation(f);
                    if (relation == null) return null;
                    if (Diplomacy.GetDiplomacyState(relation.MaxValue) < state) return null;
                    return f;
                })
                .Where(f => f != null);
        }

        /// <summary>
        /// Only research whose definition belongs to this faction is shared, so research received
        /// from others is not passed on by this faction. The receivers are factions at Pact or
        /// higher that have research, can use this research, and have not already completed it.
        /// </summary>
        protected void ShareResearchWithAllies(ResearchElement research)
        {
            if (!Def.CanShareResearch) return;
            if (research.ResearchDef.Faction != Def) return;

            foreach (var faction in GetFactionsWithMinDiplomacyState(PartyDiplomacyState.Pact))
            {
                if (faction.Research == null) continue;
                if (!research.IsAvailableToFaction(faction)) continue;

                if (!faction.Research.Completed.Any(r => r.ResearchDef == research.ResearchDef))
                {
                    faction.Research.GiveResearch(research, true);
                    PhoenixPoint.Geoscape.Entities.Research.Research.SendOnResearchObtainedTelemetricsEvent(research.ResearchDef, faction, "Diplomacy");
                }
            }
        }

        #region EventImplementations

        private void HavenZoneCompleted(GeoHaven haven, GeoHavenZone zone)
        {
            OnHavenZoneCompleted?.Invoke(this, haven, zone);
        }

        /// <summary>
        /// Missions without a result, and results that list no entry for this faction, raise
        /// nothing. States other than Won or Defeated raise nothing either.
        /// </summary>
        private void OnSiteMissionEnded(GeoSite site, GeoMission mission)
        {
            if(mission.Result == null)
            {
                return;
            }

            var result = mission.Result.FactionResults.FirstOrDefault(t => t.FactionDef == Def.PPFactionDef);
            if (result == null) return;

            if (result.State == TacFactionState.Won)
            {
                MissionWonEventHandler?.Invoke(this, mission, site);
            }
            else if (result.State == TacFactionState.Defeated)
            {
                MissionLostEventHandler?.Invoke(this, mission, site);
            }
        }

        public void OnMissionRewardApplied(GeoFactionRewardApplyResult result, GeoMission mission)
        {
            OnMissionApplyRewardEventHandler?.Invoke(result, mission);
        }

        public void OnMissionPreApplyResult(GeoMission mission, GeoSite site)
        {
            MissionPreResultApplyEventHandler?.Invoke(this, mission, site);
        }

        /// <summary>
        /// Start callback used by every SiteAttackSchedule here. Sites that are no longer
        /// functioning are skipped. Only Phoenix bases are handled, and any other site type throws.
        /// </summary>
        private void OnGenerateSiteAssaultMission(
            SiteAttackSchedule target)
        {
            if (target.Site.State != GeoSiteState.Functioning)
            {
                return;
            }

            var targetSiteType = target.Site.Type;
            if (targetSiteType == GeoSiteType.PhoenixBase)
            {
                StartPhoenixBaseAssault(target);
            }
            else
            {
                throw new InvalidOperationException($"Invalid site type to start assault mission: '{target.Site}'");
            }
        }
        #endregion


        /// <summary>
        /// Adds a schedule for a Phoenix base that appears during play, once per site.
        /// </summary>
        private void OnSiteAdded(GeoSite site)
        {
            if (site.Type == GeoSiteType.PhoenixBase)
            {
                if (!_phoenixBaseTargets.Any(t => t.Site == site))
                {
                    _phoenixBaseTargets.Add(new SiteAttackSchedule(site, this)
                    {
                        StartAttackCallback = OnGenerateSiteAssaultMission
                    });
                }
            }
        }

        /// <summary>
        /// Reacts only to relations with a faction definition. When the relation enters Conflict,
        /// this faction's record of the other faction is marked as at war, and all of that
        /// faction's sites are revealed to this faction. Once at war, later changes are ignored
        /// here.
        /// </summary>
        private void OnDiplomacyChanged(IDiplomaticPartyKey party, PartyDiplomacy.Relation relation)
        {
            if(!(relation.WithParty is PPFactionDef))
                return;

            GeoFaction otherFaction = _level.GetFaction((PPFactionDef)relation.WithParty);
            GeoFaction thisFaction = this;
            FactionDiplomacyState diplomacyState = thisFaction.Diplomacy.GetFactionDiplomacyState(otherFaction);

            if (diplomacyState.AtWar)
            {
                return;
            }

            PartyDiplomacyState state = Diplomacy.GetDiplomacyState(relation.Diplomacy);
            if (!diplomacyState.AtWar && state == PartyDiplomacyState.Conflict)
            {
                diplomacyState.AtWar = true;

                foreach (var reavealedSite in otherFaction.Sites)
                {
                    reavealedSite.RevealSite(thisFaction);
                }
            }
        }

        /// <summary>
        /// When diplomacy allows, an aggression request toward the Phoenix faction is generated,
        /// and the countdown is reset to a random number of days from the definition's range.
        /// </summary>
        private void RefreshDiplomacyRequests()
        {
            if(Diplomacy.CanGenerateRequestsForFaction(_level.PhoenixFaction))
            {
                Diplomacy.GenerateNewAggressionRequest((GeoFaction)_level.PhoenixFaction);
                _nextFactionRequestCountdownDays = Def.DiplomaticRequestIntervalDays.RandomValue();
            }
        }

        /// <summary>
        /// The base class does nothing here; subclasses that can assault Phoenix bases supply the
        /// behaviour.
        /// </summary>
        protected virtual void StartPhoenixBaseAssault(SiteAttackSchedule target)
        {
        }


        #region Objectives

        /// <summary>
        /// Order matters: the objective is listed and subscribed before it is told it was assigned,
        /// so updates it raises during assignment are relayed. RemoveObjective mirrors this order.
        /// </summary>
        public void AddObjective(GeoFactionObjective objective)
        {
            _objectives.Add(objective);
            objective.OnObjectiveCompleted += OnObjectiveCompleted;
            objective.OnObjectiveUpdated += OnObjectiveUpdated;
            objective.OnAssignedToFaction(this);
            ObjectivesChanged?.Invoke(this);
        }

        public void RemoveObjective(GeoFactionObjective objective)
        {
            _objectives.Remove(objective);
            objective.OnObjectiveCompleted -= OnObjectiveCompleted;
            objective.OnObjectiveUpdated -= OnObjectiveUpdated;
            objective.OnUnassignedFromFaction(this);
            ObjectivesChanged?.Invoke(this);
        }
        #endregion

        /// <summary>
        /// A vehicle must be parked at a site and able to build addons. Alien bases and scavenging
        /// sites never qualify, and neither do havens whose leader's diplomacy toward this faction
        /// is negative. Otherwise the result requires a functioning site, the addon not yet
        /// present, and enough resources in the wallet.
        /// </summary>
        public bool CanCreateAddon(GeoActor actor, GeoSiteAddonDef addon, ResourcePack cost)
        {
            var result = false;
            result = Wallet.HasResources(cost);

            GeoSite activeSite = null;
            if (actor is GeoVehicle)
            {
                var vehicle = (GeoVehicle)actor;
                if (vehicle.CurrentSite == null)
                {
                    return false;
                }

                if (!vehicle.CanBuildAddons)
                {
                    return false;
                }

                activeSite = vehicle.CurrentSite;
            }
            else if (actor is GeoSite)
            {
                activeSite = (GeoSite)actor;
            }

            if (activeSite.Type == GeoSiteType.AlienBase || activeSite.Type == GeoSiteType.Scavenging)
            {
                return false;
            }

            if (activeSite.Type == GeoSiteType.Haven && CheckForAngrlyLeader(activeSite))
            {
                return false;
            }
            return activeSite.State == GeoSiteState.Functioning && !activeSite.HasAddon(addon) && result;
        }
        /// <summary>
        /// All checks are repeated through CanCreateAddon before the cost is taken, so nothing is
        /// paid when the addon cannot be built.
        /// </summary>
        public void CreateAddon(GeoActor actor, GeoSiteAddonDef addon, ResourcePack cost)
        {
            if (!CanCreateAddon(actor, addon, cost))
            {
                return;
            }

            GeoSite activeSite = null;
            if (actor is GeoVehicle)
            {
                var vehicle = (actor as GeoVehicle);
                activeSite = vehicle.CurrentSite;
            }
            else if (actor is GeoSite)
            {
                activeSite = (actor as GeoSite);
            }

            if (activeSite.State != GeoSiteState.Functioning)
            {
                return;
            }

            Wallet.Take(cost, OperationReason.Purchase);

            activeSite.AddAddon(addon);
        }

        /// <summary>
        /// Non-haven sites never count. For havens, any negative diplomacy from the leader toward
        /// this faction counts.
        /// </summary>
        public bool CheckForAngrlyLeader(GeoSite site)
        {
            if (site.Type != GeoSiteType.Haven)
            {
                return false;
            }
            return site.GetComponent<GeoHaven>().Leader.Diplomacy.GetDiplomacy(this) < 0;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it. Without manufacturing, every unit in
        /// the definition is added. Otherwise a unit is added when a specialization has its class
        /// tag, or when a manufacturable ground vehicle carries that tag.
        /// </summary>
        public void GetAvailableFactionUnits(List<GeoFactionDef.CharacterSpawnData> outAvaibleUnits)
        {
            if (Manufacture == null)
            {
                outAvaibleUnits.AddRange(Def.Units);
                return;
            }

            foreach (GeoFactionDef.CharacterSpawnData unit in Def.Units)
            {
                ClassTagDef classTag = unit.ClassTag;
                bool hasSpecialization = AvailableCharacterSpecializations.Any(s => s.ClassTag == classTag);
                if (!hasSpecialization)
                {
                    hasSpecialization = Manufacture.GetGroundVehicles().Any(s => s.VehicleClassDef.GetGameTags().Contains(classTag));
                }

                if (hasSpecialization)
                {
                    outAvaibleUnits.Add(unit);
                }
            }
        }
        
        /// <summary>
        /// Builds temporary units until the faction deployment is spent. At an own haven that
        /// cannot generate elite recruits, elite units are removed and the flag passed to the
        /// generator is false.
        /// </summary>
        public virtual List<GeoTacUnit> GetDeploymentForMission(GeoMission mission, int factionDeployment)
        {
            List<GeoTacUnit> response = new List<GeoTacUnit>();

            // Own havens that cannot generate elite recruits provide no elite units
            bool eliteFollowersHavenPenalty = true;
            if ((mission.Site.Owner == this) && (mission.Site.Type == GeoSiteType.Haven) &&
                !mission.Site.GetComponent<GeoHaven>().ZonesStats.CanGenerateEliteRecruit)
            {
                eliteFollowersHavenPenalty = false;
            }

            int deployment = factionDeployment;
            List<GeoFactionDef.CharacterSpawnData> typesAvailable = new List<GeoFactionDef.CharacterSpawnData>();
            GetAvailableFactionUnits(typesAvailable);

            if (!eliteFollowersHavenPenalty)
            {
                typesAvailable.RemoveAll(s => s.IsEliteUnit);
            }

            while (deployment > 0)
            {
                // Each unit costs a random per-soldier amount, clipped to what is left. With
                // deployment 10 and draws of 4, the units cost 4, 4 and 2.
                int unitDeployment = Math.Min(deployment, mission.MissionDef.FactionDeploymentPerSoldier.RandomValue());
                GeoFactionDef.CharacterSpawnData type = typesAvailable.GetRandomElement();

                GeoTacUnit unit = _level.CharacterGenerator.GenerateRandomSoldier(this, unitDeployment, eliteFollowersHavenPenalty);
                unit.TemporaryUnit = true;
                unit.DeploymentCost = unitDeployment;
                response.Add(unit);

                deployment -= unitDeployment;
            }

            return response;
        }

        /// <summary>
        /// Range left after flying from startPos through the sites in order. A vehicle needing
        /// repair starts from zero. A null or empty route returns the starting value unchanged.
        /// </summary>
        public EarthUnits CalculateRemainingPossibleRange(
            GeoVehicle vehicle,
            Vector3 startPos,
            IList<GeoSite> sites)
        {
            var remainingVehicleRange = vehicle.RangeRemaining;
            if (vehicle.RequiresRepair)
            {
                remainingVehicleRange = EarthUnits.Zero;
            }

            if (sites == null || sites.Count == 0)
            {
                return remainingVehicleRange;
            }

            //First site have own distance
            remainingVehicleRange -= GeoMap.Distance(startPos, sites[0].WorldPosition);
            
            bool skippedFirst = true;
            //Check all sites
            for (int i = 0; i < sites.Count; ++i)
            {
                var site = sites[i];
                
                //Skipt first
                if (skippedFirst)
                {
                    skippedFirst = false;
                }
                else
                {
                    // Each later leg subtracts the distance from the previous site. Once the value
                    // goes negative it is returned at once, so callers can tell the route is
                    // unreachable.
                    remainingVehicleRange -= GeoMap.Distance(site, sites[i - 1]);
                }

                if (remainingVehicleRange < EarthUnits.Zero)
                {
                    return remainingVehicleRange;
                }

                //Check if the site refil range
                if (site.GetInspected(this))
                {
                    // An inspected site with a refill addon restores full range after it is
                    // reached. For example, range 1000 with legs of 300 and 400 and a refill at
                    // the first site ends at 1000 - 400 = 600.
                    if(site.Addons.Any(p => p.Refill))
                    {
                        remainingVehicleRange = vehicle.Stats.MaximumRange;
                    }
                }

            }

            return remainingVehicleRange;
        }

        /// <summary>
        /// Adds the final leg to finalPos, measured from the last site or, with no sites, from
        /// startPos. A route already out of range is returned without the final leg.
        /// </summary>
        public EarthUnits CalculateRemainingPossibleRange(GeoVehicle vehicle, Vector3 startPos, List<GeoSite> sites,
            Vector3 finalPos)
        {
            EarthUnits remainingVehicleRange = CalculateRemainingPossibleRange(vehicle, startPos, sites);
            if (remainingVehicleRange < EarthUnits.Zero)
            {
                return remainingVehicleRange;
            }

            if (sites.Count == 0)
            {
                remainingVehicleRange -= GeoMap.Distance(startPos, finalPos);
            }
            else
            {
                remainingVehicleRange -= GeoMap.Distance(sites[sites.Count-1].WorldPosition, finalPos);
            }

            return remainingVehicleRange;
        }

        /// <summary>
        /// Sums the storage provided by every owned site.
        /// </summary>
        public int GetTotalStorage()
        {
            var storage = 0;
            foreach (var site in Sites)
            {
                storage += site.StorageProvided;
            }

            return storage;
        }
        /// <summary>
        /// For each unit, the scrap price is paid, the web client is told when it is enabled, and
        /// one item is removed. The achievement tracker is updated once with the full amount.
        /// </summary>
        public void ScrapItem(GeoItem geoItem, int amount = 1)
        {
            for (var i = 0; i < amount; i++)
            {
                Wallet.Give(geoItem.ItemDef.ScrapPrice, OperationReason.Scrap);
                AmplitudeWebClient web = AmplitudeWebClient.Instance;
                if(web.Enabled)
                {
                    web.OnResourcesGiven(geoItem.ItemDef.ScrapPrice, "ItemScrap");
                }

                geoItem.CommonItemData.Subtract(geoItem.GetSingleItem());
            }

            _level.AchievmentTracker.ScrapItemsProgress(geoItem, amount);
        }

        /// <summary>
        /// Timer callback: runs the daily update and schedules the next one.
        /// </summary>
        public NextUpdate UpdateFactionCrt(Timing time)
        {
            UpdateFaction();
            return NextUpdate.After(GetNextDayUpdate(_level.Timing));
        }

        /// <summary>
        /// Targets the same hour on the next day with minutes and seconds dropped. For example, at
        /// 14:37:20 it returns about 1402.67 minutes, so the timer lands on the hour.
        /// </summary>
        private TimeUnit GetNextDayUpdate(Timing timing)
        {
            var date = timing.Now.DateTime;
            var nextDayStart = date.AddDays(1);
            nextDayStart = new DateTime(nextDayStart.Year, nextDayStart.Month, nextDayStart.Day, nextDayStart.Hour, 0, 0);
            return TimeUnit.FromMinutes((float)(nextDayStart - date).TotalMinutes); ;
        }

        /// <summary>
        /// Daily order: havens, diplomacy drift and requests, income, then the building queue, and
        /// finally research and manufacturing when the definition produces daily.
        /// </summary>
        protected virtual void UpdateFaction()
        {
            foreach (var haven in Havens)
            {
                haven.UpdatePerDay();
            }

            if (Def.UpdateDiplomacyWithFactions)
            {
                Diplomacy.ShiftToHostileDiplomacy();
                _nextFactionRequestCountdownDays--;
                if (_nextFactionRequestCountdownDays <= 0)
                {
                    RefreshDiplomacyRequests();
                }
            }

            ResourceIncome.Apply(Wallet);

            UpdateBuildingQueue();
            if (Def.ProducteDaily)
            {
                UpdateResearch();
                Manufacture?.Update();
            }
        }

        /// <summary>
        /// After advancing research, if Research.Count is 1 or less and research is not paused, the
        /// researchable item with the highest priority is queued automatically.
        /// </summary>
        private void UpdateResearch()
        {
            if (Research == null)
            {
                return;
            }

            Research.Update();

            if (Research.Count <= 1)
            {
                if (!Research.Paused)
                {
                    var nextResearch = Research.Researchable.OrderByDescending(p => p.ResearchDef.Priority)
                        .FirstOrDefault();
                    if (nextResearch != null)
                    {
                        Research.AddResearchToQueue(nextResearch);
                    }
                }
            }
        }
        /// <summary>
        /// Keeps at most one regular zone tracked in BuildingZone. An ongoing build is kept unless
        /// a unique zone is available that no haven has yet and it is not the one being built; in
        /// that case the current build is completed and the slot cleared.
        /// </summary>
        private void UpdateBuildingQueue()
        {
            if(BuildingZone != null && BuildingZone.State == GeoHavenZoneState.Building && BuildingZone.Haven != null)
            {
                var unique = AvailableBuildZones.FirstOrDefault(u => u.IsUnique);
                if (unique != null && BuildingZone.Def != unique && !Havens.Any(h => h.Zones.Any(z => z.Def == unique)))
                {
                    BuildingZone.CompleteProduction(true);
                    BuildingZone = null;
                }
                if (BuildingZone != null)
                {
                    return;
                }
            }
            
            BuildingZone = null;

            if (BuildZones.Any())
            {
                // Only targets the faction has unlocked are considered; with none, nothing starts.
                var buildEntries = BuildZones.Where(t => AvailableBuildZones.Contains(t.Zone));
                if (!buildEntries.Any())
                {
                    return;
                }

                //First compete upgrades
                foreach (var buildEntry in buildEntries.Where(z => z.Zone.UpgradeFromZone != null))
                {
                    //Upgrades are not supported by priority queue
                    //Take amount of upgraded zones to see if all upgrades were completed
                    //Upgrade only zones with highest build priority
                    int toUpgrade = buildEntry.Amount -
                                    Havens.Sum(h => h.Zones.Count(z => z.Def == buildEntry.Zone));
                    // Upgrades are started at the havens with the highest priority, up to the
                    // target amount. They are not stored in BuildingZone, so several can run at
                    // once.
                    if (toUpgrade > 0)
                    {
                        foreach (var upgradedHaven in Havens
                            .OrderByDescending(h => GetHavenBuildPriority(h, buildEntry.Zone)).Take(buildEntry.Amount))
                        {
                            QueryBuildZoneAtHaven(buildEntry, upgradedHaven);
                        }

                    }
                }

                //Now produce the normal zones at the haven that have enough space
                foreach (var buildEntry in buildEntries.OrderByDescending(z => z.Zone.BuildPriority))
                {
                    //Take amount of zones to see if all zones are built (take only complete zones)
                    int toBuild = buildEntry.Amount -
                                  Havens.Sum(h => h.Zones.Count(z => z.Def == buildEntry.Zone));
                    // Entries are taken by BuildPriority. The first one short of its target starts
                    // at the best haven and ends this pass; for example, a target of 3 with 1
                    // built starts one more.
                    if (toBuild > 0)
                    {
                        //Build zone at the haven with highest priority
                        GeoHaven havenToBuildAt = Havens.OrderByDescending(h => GetHavenBuildPriority(h, buildEntry.Zone))
                            .FirstOrDefault();
                        BuildingZone = QueryBuildZoneAtHaven(buildEntry, havenToBuildAt);
                        if(BuildingZone != null)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the haven has an active mission, is missing, or cannot build the zone.
        /// Otherwise it starts construction and raises OnZoneBuilt.
        /// </summary>
        private GeoHavenZone QueryBuildZoneAtHaven(GeoFactionDef.ZoneDistributionData buildEntry, GeoHaven havenToBuildAt)
        {
            if (havenToBuildAt != null && havenToBuildAt.Site.ActiveMission != null)
                return null;

            if (havenToBuildAt == null ||!havenToBuildAt.CanBuildZone(buildEntry.Zone))
            {
                Debug.Log($"Cannot query build zone {buildEntry.Zone} for faction {this}!");
                return null;
            }

            var constructedZone = havenToBuildAt.BuildZone(buildEntry.Zone);
            OnZoneBuilt?.Invoke(this, constructedZone);
            Debug.Log($"{this} is building {constructedZone} at haven '{constructedZone.Haven.Site.LocalizedSiteName}'.");

            return constructedZone;
        }

        /// <summary>
        /// Havens that cannot build the zone get int.MinValue, so they sort last. Otherwise the
        /// score is population plus a bonus chosen by the zone's build priority type. For example,
        /// with NearbyEnemies, a haven priority of 10, population 50, 1 special zone and 2 hostile
        /// havens in range, the score is 50 + 10 + 20 = 80.
        /// </summary>
        private int GetHavenBuildPriority(GeoHaven haven, GeoHavenZoneDef zone)
        {
            if (!haven.CanBuildZone(zone))
            {
                return int.MinValue;
            }

            var score = haven.Population;
            switch (zone.SiteBuildPriority)
            {
                case GeoHavenZoneDef.SiteBuildPriorityType.HighestProduction:
                    score += haven.ZonesStats.GetTotalHavenOutput().Production;
                    break;
                case GeoHavenZoneDef.SiteBuildPriorityType.NearbyEnemies:
                    score += haven.HavenDef.NearbyEnemiesZoneBuildPriority * haven.ZonesStats.SpecialZones;
                    score += haven.HavenDef.NearbyEnemiesZoneBuildPriority * haven.Range.SitesInRange.Count(s =>
                        s.Type == GeoSiteType.Haven && s.State == GeoSiteState.Functioning && s.Owner != this && !s.IsNeutralSite);
                    break;
            }

            return score;
        }

        #region Updates
        /// <summary>
        /// Heals every character by 1 each interval, whether they are in vehicles or at sites.
        /// </summary>
        private NextUpdate HealRoster(Timing time)
        {
            foreach (var character in Characters)
            {
                character.Heal(1);
            }

            return NextUpdate.After(HealRosterInterval);
        }

        /// <summary>
        /// Each haven decides for itself whether it spawns a recruit on this check.
        /// </summary>
        private NextUpdate GenerateRecruits(Timing timer)
        {
            foreach (GeoHaven haven in Havens)
            {
                if (haven.CheckShouldSpawnRecruit())
                    haven.SpawnNewRecruit();
            }

            return NextUpdate.After(TimeUnit.FromDays(Def.RecruitIntervalCheckDays));
        }
        #endregion
        /// <summary>
        /// Sites are searched before vehicles, and the unit is removed from the first container
        /// that holds it.
        /// </summary>
        public void RemoveCharacter(GeoCharacter unit)
        {
            IGeoCharacterContainer unitContainer = Sites.FirstOrDefault(f => f.TacUnits.Contains(unit));
            if (unitContainer == null)
                unitContainer = Vehicles.FirstOrDefault(f => f.TacUnits.Contains(unit));
            if (unitContainer == null)
            {
                Debug.LogError($"Faction '{this}' does not have unit '{unit}' to be removed from!");
            }
            unitContainer.RemoveCharacter(unit);
        }

        /// <summary>
        /// Vehicles are searched before sites. The death event and CharacterRemoved run only if a
        /// container held the unit; otherwise only the log line is written.
        /// </summary>
        public void KillCharacter(GeoCharacter unit, CharacterDeathReason reason)
        {
            Debug.Log($"Character '{unit}' was killed for faction {this}. Reason: {reason}");

            bool removedFromContainer = false;
            IGeoCharacterContainer unitContainer = null;
            foreach (var geoVehicle in Vehicles)
            {
                if (geoVehicle.Characters.Contains(unit))
                {
                    unitContainer = geoVehicle;
                    geoVehicle.RemoveCharacter(unit);
                    _level.DestroyTacUnit(unit);
                    removedFromContainer = true;
                    break;
                }
            }

            if (!removedFromContainer)
            {
                foreach (var geoSite in Sites)
                {
                    if (geoSite.Characters.Contains(unit))
                    {
                        unitContainer = geoSite;
                        geoSite.RemoveCharacter(unit);
                        _level.DestroyTacUnit(unit);
                        removedFromContainer = true;
                        break;
                    }
                }
            }

            if (removedFromContainer)
            {
                CharacterDied?.Invoke(this, unit, unitContainer, reason);
                unit.CharacterRemoved();
            }
        }

        /// <summary>
        /// Already inspected sites are skipped, alien bases unless requested, and mist generators
        /// always. The rest become visible, and are also inspected when inspectSites is set.
        /// </summary>
        public void RevealNearbySites(
            GeoSite inspectedSite,
            EarthUnits discoverRadius,
            bool revealAienBases = false,
            bool inspectSites = false)
        {
            var sites = GeoMap.GetSitesInRange(inspectedSite, discoverRadius, true, true);
            foreach (var site in sites)
            {
                if (site.GetInspected(this))
                {
                    continue;
                }

                if (site.Type == GeoSiteType.AlienBase && !revealAienBases)
                {
                    continue;
                }

                if (site.Type == GeoSiteType.MistGenerator)
                {
                    continue;
                }

                site.SetVisible(this, true);
                if (inspectSites)
                {
                    site.SetInspected(this, true);
                }
            }
        }
        public void AddSpecialization(SpecializationDef spec)
        {
            if (_availableCharacterSpecializations.Contains(spec))
            {
                return;
            }

            _availableCharacterSpecializations.Add(spec);
            OnSpecializationAdded?.Invoke(spec);
        }
        /// <summary>
        /// Removal raises no event, unlike AddSpecialization.
        /// </summary>
        public void RemoveSpecialization(SpecializationDef spec)
        {
            if (!_availableCharacterSpecializations.Contains(spec))
            {
                return;
            }

            _availableCharacterSpecializations.Remove(spec);
        }

        /// <summary>
        /// Claims the character for this faction whenever it enters one of this faction's sites or
        /// vehicles.
        /// </summary>
        private void OnCharacterAdded(IGeoCharacterContainer container, GeoCharacter character)
        {
            character.Faction = this;
            CharacterAdded?.Invoke(this, character, container);
        }

        private void OnCharacterRemoved(IGeoCharacterContainer container, GeoCharacter character)
        {
            CharacterRemoved?.Invoke(this, character, container);
        }

        private void OnObjectiveCompleted(GeoFactionObjective objective)
        {
            ObjectiveCompleted?.Invoke(this, objective);
        }

        private void OnObjectiveUpdated(GeoFactionObjective objective)
        {
            ObjectivesChanged?.Invoke(this);
        }

        protected void OnIncomeChanged()
        {
            IncomeChanged?.Invoke(this);
        }

        /// <summary>
        /// Handles losing and gaining a site independently. A site gained before the faction is
        /// ready is initialized later by the start sequence instead of here.
        /// </summary>
        protected virtual void OnSiteOwnerChanged(GeoSite site, GeoFaction prevValue, GeoFaction value)
        {
            if (prevValue == this)
            {
                UnsubscribeForSite(site);

                if (site.Type == GeoSiteType.Haven)
                {
                    _havens.Remove(site.GetComponent<GeoHaven>());
                }
            }

            if (value == this)
            {
                SubscribeForSite(site);

                if (site.Type == GeoSiteType.Haven)
                {
                    _havens.Add(site.GetComponent<GeoHaven>());
                }
                    
                if (IsFactionReady)
                {
                    site.SiteOwnerInitialized();
                }
            }
        }

        private void OnSiteProductionChanged(GeoSite site, ResourcePack value)
        {
            UpdateProduction();
        }

        /// <summary>
        /// Keeps _havens in step as owned havens are destroyed or become functioning again.
        /// </summary>
        private void OnSiteStateChanged(GeoSite site)
        {
            if(site.Owner == this && site.Type == GeoSiteType.Haven)
            {
                if (site.State == GeoSiteState.Destroyed)
                {
                    _havens.Remove(site.GetComponent<GeoHaven>());
                }
                else if(site.State == GeoSiteState.Functioning)
                {
                    _havens.Add(site.GetComponent<GeoHaven>());
                }
            }
        }

        /// <summary>
        /// Acts only while the site still has the addon, so removals change nothing. A refill addon
        /// refuels this faction's vehicles parked there, and a radar addon reveals the sites around
        /// it.
        /// </summary>
        private void OnSiteAddonsChanged(GeoSite siteChanged, GeoSiteAddonDef addon, bool isAdded)
        {
            if (siteChanged.HasAddon(addon))
            {
                if (addon.Refill)
                {
                    foreach(var vehicle in Vehicles)
                    {
                        if(vehicle.CurrentSite == siteChanged)
                        {
                            vehicle.Refill();
                        }
                    }
                }

                if (addon.Radar)
                {
                    RevealNearbySites(siteChanged, Def.PlayerDiscoverRadius, addon.RevealAlienBases, addon.InspectSitesOnReveal);
                }
            }
        }

        protected virtual void OnSiteInspectedChanged(GeoSite inspectedSite, GeoFaction inspector)
        {
            if (inspector== this)
            {
                OnSiteInspected?.Invoke(inspector, inspectedSite);
            }
        }

        protected virtual void OnFirstTimeVisitingSite(GeoSite visitedSite, GeoFaction inspector)
        {
            if (inspector == this)
            {
                OnSiteFirstTimeVisitEventHandler?.Invoke(inspector, visitedSite);
            }
        }

        private void OnVehicleRefilled(GeoVehicle vehicle)
        {
            VehicleRefill?.Invoke(this, vehicle);
        }
        private void OnVehicleReachingMaintenanceLimit(GeoVehicle vehicle)
        {
            VehicleReachingMaintenanceLimit?.Invoke(this, vehicle);
        }
        private void OnVehicleMaintenanceChanged(GeoVehicle vehicle, int oldValue, int newValue)
        {
            VehicleMaintenaceChanged?.Invoke(this, vehicle, oldValue, newValue);
        }
        private void OnVehicleRepairComplete(GeoVehicle vehicle)
        {
            VehicleRepairComplete?.Invoke(this, vehicle);
        }

        protected virtual void OnTravelStarted(GeoVehicle vehicle)
        {
            VehicleTravelStarted?.Invoke(this, vehicle);
        }

        /// <summary>
        /// Sites that need no exploration time are inspected on arrival. Refuelling uses the
        /// infinite-fuel setting when it is on; otherwise it needs a refill addon at the site.
        /// VehicleArrived is raised last.
        /// </summary>
        protected void OnVehicleArrived(GeoVehicle vehicle, bool justPassing)
        {
            GeoSite site = vehicle.CurrentSite;
            if (!site.GetInspected(this) && site.ExplorationTime == (TimeUnit)0)
            {
                site.SetInspected(this, true); //Sites that need no exploration time are inspected right away
            }

            UpdateVehicleSite(vehicle, site);

            //Replenish fuel when arriving at the sites with refill addon or has infinite fuel specified in settings
            if (GeoNavComponent.InfFuel)
            {
                //Replensih fuel to max
                vehicle.RangeRemaining = vehicle.Stats.MaximumRange;
            }
            else if (site.Addons.Any(p => p.Refill))
            {
                vehicle.Refill();
            }

            VehicleArrived?.Invoke(this, vehicle, justPassing);
        }

        /// <summary>
        /// Acts only on inspected sites. The first visit reveals the area around the site using the
        /// site owner's expansion range. Factions allowed to attack raid enemy havens in Conflict
        /// that have no mission, and alien bases that are free or already under an alien-base
        /// mission.
        /// </summary>
        private void UpdateVehicleSite(GeoVehicle vehicle, GeoSite site)
        {
            if (site.GetInspected(this))
            {
                if (!site.GetVisited(this))
                {
                    site.SetVisited(this, true);
                    site.RevealAroundSite(this, site.Owner.Def.ExpansionRangeLimit);
                }

                if (Def.VehiclesAttackOtherFactions && site.State == GeoSiteState.Functioning && site.Owner != this)
                {
                    if (site.Type == GeoSiteType.Haven &&
                        !site.HasActiveMission &&
                        (Diplomacy.GetDiplomacyState(site.Owner)
                         == PartyDiplomacyState.Conflict))
                    {
                        AttackHavenFromVehicle(vehicle, site);
                    }

                    if (site.Type == GeoSiteType.AlienBase)
                    {
                        if (!site.HasActiveMission || site.ActiveMission is GeoAlienBaseMission)
                        {
                            AttackAlienBaseFromVehicle(vehicle, site);
                        }
                    }
                }

                VehicleVisitedSite?.Invoke(this, vehicle);
            }
        }

        /// <summary>
        /// Finishes exploration by inspecting the site and then running the same visit logic as an
        /// arrival.
        /// </summary>
        private void OnVehicleSiteExplored(GeoVehicle vehicle)
        {
            GeoSite site = vehicle.CurrentSite;
            site.SetInspected(this, true);
            UpdateVehicleSite(vehicle, site);
        }

        /// <summary>
        /// Starts exploring only when exactly one of this faction's vehicles is at the site.
        /// </summary>
        private void StartExploringSite(GeoSite site)
        {
            GeoVehicle vehicle = site.Vehicles.FirstOrDefault(v => v.Owner == this);
            if (vehicle == null)
            {
                return;
            }

            if (site.Vehicles.Any(v => v.Owner == this && v != vehicle))
            {
                return;
            }

            vehicle.StartExploringCurrentSite();
        }

        /// <summary>
        /// Strength is the base deployment plus the deployment bonus of every owned haven whose
        /// range covers the target. For example, a base of 100 with bonuses of 20 and 30 gives 150.
        /// The reinforcement share and the number of turns are random draws.
        /// </summary>
        private void AttackHavenFromVehicle(GeoVehicle vehicle, GeoSite site)
        {
            HavenOffenseDataDef havenOffenseData = Def.HavenOffsenseData;
            int offenseScore = havenOffenseData.BaseDeployment;
            List<GeoHaven> attackingHavens = Havens.Where(s => s.Range.SitesInRange.Contains(site)).ToList();
            offenseScore += attackingHavens.Sum(h => h.ZonesStats.ProvidesBonusOutput.Deployment);

            HavenAttackerDeployment deploy = new HavenAttackerDeployment
            {
                Deployment = offenseScore,
                ReinforcementDeploymentPart = havenOffenseData.ReinforcementsDeploymentPart.RandomValue(),
                ReinforcementTurns = havenOffenseData.ReinforcementsTurns.RandomValue()
            };

            HavenAttacker attack = new HavenAttacker(this, deploy, attackingHavens.Select(s => s.Site));
            site.CreateHavenDefenseMission(attack);

            var havenController = vehicle.GetComponent<VehicleFactionController>();
            if (havenController != null)
            {
                havenController.WaitForSiteMission(site);
            }
        }

        /// <summary>
        /// Same strength rule as the haven attack, but without reinforcement data.
        /// </summary>
        private void AttackAlienBaseFromVehicle(GeoVehicle vehicle, GeoSite site)
        {
            int deployment = Def.HavenOffsenseData.BaseDeployment;
            List<GeoHaven> attackingHavens = Havens.Where(s => s.Range.SitesInRange.Contains(site)).ToList();
            deployment += attackingHavens.Sum(h => h.ZonesStats.ProvidesBonusOutput.Deployment);

            site.CreateFactionAttackAlienBaseMission(this, deployment);

            var havenController = vehicle.GetComponent<VehicleFactionController>();
            if (havenController != null)
            {
                havenController.WaitForSiteMission(site);
            }
        }

        private void OnScannerScanCompleted(GeoScanner scanner)
        {
            ScannerCompletedScan?.Invoke(this, scanner);
        }

        /// <summary>
        /// The waiting vehicle is destroyed when the defenders win a haven defense or an alien base
        /// assault.
        /// </summary>
        private void OnVehicleWaitingSiteMissionEnded(GeoVehicle vehicle, GeoSite site,
            GeoMission mission)
        {
            if (mission is GeoHavenDefenseMission)
            {
                var havenMission = (GeoHavenDefenseMission)mission;
                if (havenMission.Status == GeoscapeMissionStatus.DefendersWon)
                {
                    vehicle.Destroy();
                }
            }else if(mission is GeoAlienBaseAssaultMission && ((GeoAlienBaseAssaultMission)mission).Status == GeoscapeMissionStatus.DefendersWon)
            {
                vehicle.Destroy();
            }
        }

        /// <summary>
        /// The localized name, also used in the log messages above.
        /// </summary>
        public override string ToString()
        {
            return Def.Name.Localize();
        }

        #region InstantiateActors
        /// <summary>
        /// The ID is assigned by incrementing the counter first. The stats are a clone of the
        /// definition's base stats and start at full range. After entering play and teleporting,
        /// the vehicle is announced and handled as an arrival, with justPassing taken from
        /// Travelling.
        /// </summary>
        public GeoVehicle CreateVehicle(GeoSite site, ComponentSetDef vehicleDef)
        {
            var vehicle = GameUtl.GameComponent<DefRepository>().Instantiate<GeoVehicle>(vehicleDef);
            _level.Map.SetActorRootParent(vehicle);

            vehicle.VehicleID = ++_lastVehicleIndex;
            vehicle.Owner = this;
            vehicle.Stats = vehicle.VehicleDef.BaseStats.Clone();
            vehicle.RangeRemaining = vehicle.Stats.MaximumRange;

            vehicle.DoEnterPlay();
            vehicle.TeleportToSite(site);
            VehicleAdded?.Invoke(this, vehicle);
            OnVehicleArrived(vehicle, vehicle.Travelling);


            return vehicle;
        }

        /// <summary>
        /// Gives the vehicle a fresh ID from this faction's counter before wiring it.
        /// </summary>
        public void TakeOverVehicle(GeoVehicle vehicle)
        {
            vehicle.Owner = this;
            vehicle.VehicleID = ++_lastVehicleIndex;
            RegisterVehicle(vehicle);
        }

        /// <summary>
        /// Wires every vehicle event handled here and must stay paired with UnregisterVehicle. When
        /// the definition has a vehicle controller, faction control is switched on and the end of
        /// missions it waits for is relayed.
        /// </summary>
        public void RegisterVehicle(GeoVehicle vehicle)
        {
            vehicle.OnCharacterAdded += OnCharacterAdded;
            vehicle.OnCharacterRemoved += OnCharacterRemoved;
            vehicle.ArrivedAtDestinationEvent += OnVehicleArrived;
            vehicle.TravelStartedEvent += OnTravelStarted;
            vehicle.RefilledEvent += OnVehicleRefilled;
            vehicle.OnMaintenanceChanged += OnVehicleMaintenanceChanged;
            vehicle.OnReachingMaintenanceLimit += OnVehicleReachingMaintenanceLimit;
            vehicle.OnRepairComplete += OnVehicleRepairComplete;
            vehicle.SiteExplored += OnVehicleSiteExplored;
            if (Def.VehicleControllerDef != null)
            {
                vehicle.ActivateFactionControl(Def.VehicleControllerDef);
                vehicle.GetComponent<VehicleFactionController>().OnWaitingSiteMissionEnded += OnVehicleWaitingSiteMissionEnded;
            }

            // A faction that builds its own vehicles recounts its fleet against the target on
            // every registration.
            if (_automanufactureVehicles)
            {
                UpdateManufacturing();
            }

            FactionStatModifiers?.UpdateVehicleStats(vehicle);
        }

        public void UnregisterVehicle(GeoVehicle vehicle)
        {
            vehicle.OnCharacterAdded -= OnCharacterAdded;
            vehicle.OnCharacterRemoved -= OnCharacterRemoved;
            vehicle.ArrivedAtDestinationEvent -= OnVehicleArrived;
            vehicle.TravelStartedEvent -= OnTravelStarted;
            vehicle.RefilledEvent -= OnVehicleRefilled;
            vehicle.OnReachingMaintenanceLimit -= OnVehicleReachingMaintenanceLimit;
            vehicle.OnMaintenanceChanged -= OnVehicleMaintenanceChanged;
            vehicle.OnRepairComplete -= OnVehicleRepairComplete;
            vehicle.SiteExplored -= OnVehicleSiteExplored;
            VehicleFactionController vehicleFactionController = vehicle.GetComponent<VehicleFactionController>();
            if (vehicleFactionController != null)
            {
                vehicleFactionController.OnWaitingSiteMissionEnded -= OnVehicleWaitingSiteMissionEnded;
            }

            // The recount runs only while the level is playing, so teardown does not touch the
            // queue.
            if (_automanufactureVehicles && GameUtl.CurrentLevel().IsPlaying)
            {
                UpdateManufacturing();
            }

            VehicleRemoved?.Invoke(this, vehicle);
        }

        /// <summary>
        /// Keeps fleet plus queued vehicles at StartingVehiclesCount. For example, a target of 3
        /// with 1 vehicle and 1 queued adds 1 to the queue. A surplus cancels queued vehicle
        /// entries, walking the queue from its end.
        /// </summary>
        private void UpdateManufacturing()
        {
            if (Manufacture == null)
            {
                return;
            }

            int toQueue = Def.StartingVehiclesCount - (Vehicles.Count() + Manufacture.Queue.Count(c => c.Item is VehicleItemDef));

            if (toQueue > 0)
            {
                IManufacturable toManufacture = Manufacture.ManufacturableItems.FirstOrDefault(v => v is VehicleItemDef);
                for (int i = 0; i < toQueue; ++i)
                {
                    Manufacture.ManufactureItem(toManufacture);
                }

                Debug.Log($"{this} queued {toQueue} vehicles for manufacturing");
            }
            else if(toQueue < 0)
            {
                int unqueued = 0;
                for (int i = Manufacture.Queue.Count-1; i >0; --i)
                {
                    if (toQueue == 0)
                        break;

                    if (Manufacture.Queue[i].Item is VehicleItemDef)
                    {
                        Manufacture.Cancel(i);
                        ++toQueue;
                        ++unqueued;
                    }
                }
                Debug.Log($"{this} unqueued {unqueued} vehicles for manufacturing");
            }
        }
        #endregion

        /// <summary>
        /// The scanner is placed at the site with the site's rotation, then enters play and is
        /// announced. Scan events are wired separately through RegisterScanner.
        /// </summary>
        public void CreateScanner(GeoSite site, ComponentSetDef scannerDef)
        {
            var scanner = ActorSpawner.SpawnActor<GeoScanner>(scannerDef, null, false);
            scanner.Owner = this;
            scanner.Location = site;
            scanner.PivotTransform.localRotation = site.Rot;
            scanner.DoEnterPlay();
            ScannerAdded?.Invoke(this, scanner);
        }

        public void RegisterScanner(GeoScanner scanner)
        {
            scanner.OnScanCompleted += OnScannerScanCompleted;
        }

        public void UnregisterScanner(GeoScanner scanner)
        {
            scanner.OnScanCompleted -= OnScannerScanCompleted;
        }

        public void AddTacticalFactionEffect(EffectDef effect)
        {
            ActorModifierEffects.AddNotContained(effect);
        }

        public void RemoveTacticalFactionEffect(EffectDef effect)
        {
            ActorModifierEffects.Remove(effect);
        }

        /// <summary>
        /// Listeners hear about the modifier before it is added to each human soldier.
        /// </summary>
        private void OnAddedCharacterPassiveMod(PassiveModifierAbilityDef def)
        {
            OnCharacterPassiveModAdded?.Invoke(this, def);
            foreach (GeoCharacter character in HumanSoldiers)
            {
                character.AddPassiveModifier(def);
            }
        }

        /// <summary>
        /// Picks a random country from the definition, then a name from that country.
        /// </summary>
        public string GetRandomCharacterName(GeoCharacterSex sex)
        {
            CountryDef cn = Def.Countries.GetRandomElement();
            return cn.GetRandomCharacterName(sex);
        }


        #region Console

        /// <summary>
        /// The site under the cursor must be a Phoenix base that the named faction already tracks.
        /// The attack is scheduled from the faction's functioning sites using the base's warning
        /// times, then announced.
        /// </summary>
        [ConsoleCommand(Command = "geo_faction_attack", Description = "Schedule site attack from faction")]
        public static void AttackFactionSite(IConsole console, string factionName)
        {
            GeoLevelController level = GeoLevelController._ConsoleGetLevelController();
            GeoSite activeSite = GeoSite.SelectSiteUnderCursor();
            if (activeSite.Type != GeoSiteType.PhoenixBase)
                throw new ConsoleCommandException($"Selected site is not PhoenixBase!");

            GeoFaction geoFaction = level.Factions.FirstOrDefault(f => f.Def.PPFactionDef.MatchesShortName(factionName));
            if(geoFaction == null)
                throw new ConsoleCommandException($"No faction found with name '{factionName}'!");

            TimeUnit warnTimer = activeSite.GetComponent<GeoPhoenixBase>().Stats.BaseAttackWarningTime;
            TimeUnit minWarnTime = activeSite.GetComponent<GeoPhoenixBase>().Stats.MinAttackWarningTime;
            SiteAttackSchedule target =
                geoFaction.PhoenixBaseAttackSchedule.FirstOrDefault(s => s.Site == activeSite);
            if(target ==null)
                throw new ConsoleCommandException($"Faction '{geoFaction}' does not about site '{activeSite}'!");
            target.ScheduleAttack(geoFaction.Sites.Where(s => s.State == GeoSiteState.Functioning), 100f, geoFaction._level.Timing, warnTimer, minWarnTime);
            geoFaction.ScheduleSiteAttack(target);
        }
        
        /// <summary>
        /// Prints site and vehicle counts, zone totals per definition, the zone under construction,
        /// and income.
        /// </summary>
        [ConsoleCommand(Command = "geo_faction_stats", Description = "Print stats for geoscape faction")]
        public static void FactionStats(IConsole console, string factionName)
        {
            GeoFaction geoFaction = GeoLevelController._ConsoleGetLevelController()
                .Factions.FirstOrDefault(f => f.Def.PPFactionDef.MatchesShortName(factionName));

            if (geoFaction == null)
                throw new ConsoleCommandException($"No faction found with name '{factionName}'!");

            console.WriteLine($"Sites: {geoFaction.Sites.Count()}, Vehicles: {geoFaction.Vehicles.Count()}");
            var allZones = geoFaction.Havens.SelectMany(s => s.Zones).GroupBy(z => z.Def);
            console.WriteLine("Zones: " +string.Join("| ", allZones.Select(s => $"{s.Key}:{s.Sum(q => q.ZoneCount)}")));
            console.WriteLine($"Under construction: {geoFaction.BuildingZone?.Def}");
            console.WriteLine("Income " + geoFaction.ResourceIncome.GetTotalOutput());
        }

        /// <summary>
        /// Prints stored modifier fractions as percentages by multiplying them by 100. Aircraft
        /// modifiers are printed only for fields that are non-zero.
        /// </summary>
        [ConsoleCommand(Command = "geo_faction_mods", Description = "Print modifiers for geoscape faction")]
        public static void GetFactionModifiers(IConsole console, string factionName)
        {
            GeoFaction geoFaction = GeoLevelController._ConsoleGetLevelController()
                .Factions.FirstOrDefault(f => f.Def.PPFactionDef.MatchesShortName(factionName));

            if (geoFaction == null)
                throw new ConsoleCommandException($"No faction found with name '{factionName}'!");

            if (geoFaction.FactionStatModifiers != null)
            {
                console.WriteLine($"Experience after battle % {geoFaction.FactionStatModifiers.ExperienceAfterMissionModifier * 100f}");
                console.WriteLine($"Modify attacker strength in haven attack mission % {geoFaction.FactionStatModifiers.HavenAttackerStrengthModifier * 100f}");
                console.WriteLine($"Modify haven defense in haven attack mission % {geoFaction.FactionStatModifiers.HavenDefenseModifier * 100f}");

                console.WriteLine($"Haven production mod Food % {geoFaction.FactionStatModifiers.HavenOutputModifiers.FoodMod * 100f}");
                console.WriteLine($"Haven production mod Deployments % {geoFaction.FactionStatModifiers.HavenOutputModifiers.DeploymentMod * 100f}");
                console.WriteLine($"Haven production mod Production % {geoFaction.FactionStatModifiers.HavenOutputModifiers.ProductionMod * 100f}");

                console.WriteLine($"Recruitment price mod % {geoFaction.FactionStatModifiers.RecruitmentModifier * 100f}");
                console.WriteLine($"Scanner range mod % {geoFaction.FactionStatModifiers.ScannerRangeModifier * 100f}");

                foreach (GeoVehicleStatModifier m in geoFaction.FactionStatModifiers.AircraftModifiers)
                {
                    string targetVehicle = m.IsGlobal ? "Global bonus " : m.VehicleDef.name;
                    if (m.ModData.RangeMultiplier != 0f)
                        console.WriteLine($"{targetVehicle} Aircraft range multiplier % {m.ModData.RangeMultiplier * 100f}");
                    if (m.ModData.SpaceForUnits != 0)
                        console.WriteLine($"{targetVehicle} Unit space +{m.ModData.SpaceForUnits}");
                    if (m.ModData.SpeedMultiplier != 0f)
                        console.WriteLine($"{targetVehicle} Aircraft speed multiplier % {m.ModData.SpeedMultiplier * 100f}");
                    if (m.ModData.MaxMaintenancePointsMultiplier != 0f)
                        console.WriteLine($"{targetVehicle} Aircraft max maintenance points multiplier % {m.ModData.MaxMaintenancePointsMultiplier * 100f}");
                }
            }
        }

        /// <summary>
        /// Sets only factionA's side of the relation, and refuses neutral or inactive factions on
        /// either side.
        /// </summary>
        [ConsoleCommand(Command = "diplomacy_set", Description = "Set diplomacy between two factions")]
        public static void SetDiplomacy(IConsole console, string factionA, string factionB, int diplomacy)
        {
            GeoLevelController levelController = GeoLevelController._ConsoleGetLevelController();

            GeoFaction geoFactionA = levelController
                .Factions.FirstOrDefault(f => f.Def.PPFactionDef.MatchesShortName(factionA));
            if (geoFactionA == null)
                throw new ConsoleCommandException($"No faction found with name '{factionA}'!");
            GeoFaction geoFactionB = levelController
                .Factions.FirstOrDefault(f => f.Def.PPFactionDef.MatchesShortName(factionB));
            if (geoFactionB == null)
                throw new ConsoleCommandException($"No faction found with name '{factionB}'!");

            if (geoFactionA.IsNeutralFaction || geoFactionA.IsInactiveFaction ||
                geoFactionB.IsNeutralFaction || geoFactionB.IsInactiveFaction)
            {
                throw new ConsoleCommandException("Cannot set diplomacy to faction that is either Inactive or Neutral!");
            }

            geoFactionA.Diplomacy.SetDiplomacy(geoFactionB, diplomacy);
        }

        /// <summary>
        /// Sets the diplomacy of the leader of the haven under the cursor toward the named faction.
        /// </summary>
        [ConsoleCommand(Command = "diplomacy_set_haven", Description = "Set diplomacy between faction and a haven")]
        public static void SetDiplomacyForHaven(IConsole console, string factionName, int diplomacy)
        {
            GeoSite activeSite = GeoSite.SelectSiteUnderCursor();
            GeoFaction geoFaction = GeoLevelController._ConsoleGetLevelController()
                .Factions.FirstOrDefault(f => f.Def.PPFactionDef.MatchesShortName(factionName));
            if (geoFaction == null)
                throw new ConsoleCommandException($"No faction found with name '{factionName}'!");

            if (geoFaction.IsNeutralFaction || geoFaction.IsInactiveFaction)
            {
                throw new ConsoleCommandException("Cannot set diplomacy to faction that is either Inactive or Neutral!");
            }

            activeSite.GetComponent<GeoHaven>().Leader.Diplomacy.SetDiplomacy(geoFaction, diplomacy);
        }

        [ConsoleCommand(Command = "diplomacy_get", Description = "Ge diplomacy table of a faction or a site's leader")]
        public static void GetDiplomacy(IConsole console, string factionName)
        {
            GeoFaction geoFaction = GeoLevelController._ConsoleGetLevelController()
                .Factions.FirstOrDefault(f => f.Def.PPFactionDef.MatchesShortName(factionName));
            if (geoFaction == null)
                throw new ConsoleCommandException($"No faction found with name '{factionName}'!");


            console.WriteLine($"Diplomacy table for {geoFaction}:");
            foreach (PartyDiplomacy.Relation relation in geoFaction.Diplomacy.Relations)
            {
                console.WriteLine($"{relation.WithParty}: {relation.Diplomacy}");
            }
        }

        [ConsoleCommand(Command = "diplomacy_get_haven", Description = "Get diplomacy table of a haven's leader")]
        public static void GetDiplomacyForHaven(IConsole console)
        {
            GeoSite activeSite = GeoSite.SelectSiteUnderCursor();

            console.WriteLine($"Diplomacy table for {activeSite.GetComponent<GeoHaven>()}:");
            foreach (PartyDiplomacy.Relation relation in activeSite.GetComponent<GeoHaven>().Leader.Diplomacy.Relations)
            {
                console.WriteLine($"{relation.WithParty}: {relation.Diplomacy}");
            }
        }

        /// <summary>
        /// Affects only viewer-faction characters that have progression.
        /// </summary>
        [ConsoleCommand(Command = "give_xp", Description = "Give experience to all units")]
        public static void GiveXP(IConsole console, int exp)
        {
            Global.ForEach(GeoLevelController._ConsoleGetLevelController().ViewerFaction.Characters.Where(p => p.Progression != null),
                (GeoCharacter c) => { c.Progression.LevelProgression.AddExperience(exp); });
        }

        /// <summary>
        /// Afterwards, every character that is no longer alive is killed. The roster is copied
        /// first because KillCharacter removes characters from their containers.
        /// </summary>
        [ConsoleCommand(Command = "geo_set_hp", Description = "Set hp for all units")]
        public static void SetHP(IConsole console, int hp)
        {
            var level = GeoLevelController._ConsoleGetLevelController();
            Global.ForEach(level.ViewerFaction.Characters,
                (GeoCharacter c) => c.Health.Set(hp));

            foreach (GeoCharacter c in level.ViewerFaction.Characters.ToArray())
            {
                if (!c.IsAlive)
                    level.ViewerFaction.KillCharacter(c, CharacterDeathReason.Cheat);
            }
        }

        [ConsoleCommand(Command = "geo_set_stamina", Description = "Set stamina to all units")]
        public static void SetStamina(IConsole console, int stamina)
        {
            Global.ForEach(GeoLevelController._ConsoleGetLevelController().ViewerFaction.Characters.Where(c => c.Fatigue != null),
                (GeoCharacter c) => { c.Fatigue.Stamina.Set(stamina); });
        }

        /// <summary>
        /// Hunger can be fatal here, so dead characters are removed the same way as after
        /// geo_set_hp.
        /// </summary>
        [ConsoleCommand(Command = "geo_add_hunger", Description = "Add hunger to all units")]
        public static void AddHunger(IConsole console, int hunger)
        {
            var level = GeoLevelController._ConsoleGetLevelController();
            Global.ForEach(level.ViewerFaction.Characters.Where(c => c.Fatigue != null),
                (GeoCharacter c) => { c.Fatigue.AddHunger(hunger); });

            foreach (GeoCharacter c in level.ViewerFaction.Characters.ToArray())
            {
                if (!c.IsAlive)
                    level.ViewerFaction.KillCharacter(c, CharacterDeathReason.Cheat);
            }
        }

        /// <summary>
        /// Adds the largest possible experience, sets 9999 skill points, and learns every track
        /// ability the soldier does not yet have.
        /// </summary>
        [ConsoleCommand(Command = "super_soldiers", Description = "Turn your soldiers into max level variant with all abilities")]
        public static void GiveAll(IConsole console)
        {
            GeoLevelController level = GeoLevelController._ConsoleGetLevelController();

            foreach (GeoCharacter soldier in level.ViewerFaction.Characters.Where(p => p.Progression != null))
            {
                int exp = int.MaxValue;
                soldier.Progression.LevelProgression.AddExperience(exp);
                
                soldier.Progression.SkillPoints = 9999;

                foreach (AbilityTrack track in soldier.Progression.AbilityTracks)
                {
                    var availableAbilities = track.AbilitiesByLevel.Select(p => p).Where(p => p?.Ability != null && !soldier.Progression.Abilities.Contains(p.Ability));
                    availableAbilities.ForEach(ability =>
                    {
                        soldier.Progression.LearnAbility(ability);
                    });
                }
            }
        }

        /// <summary>
        /// Needs a selected vehicle. The class is matched by spawn command, ignoring case. Classes
        /// that are not character classes get a deployment tag from the first definition whose name
        /// starts with the given prefix. The unit is delivered as a reward to the vehicle's owner
        /// at its current site.
        /// </summary>
        [ConsoleCommand(Command = "give_soldier", Description = "Add solider to current selected actor that can have soldiers")]
        public static void GiveSolider(IConsole console, string soldier)
        {
            GeoLevelController level = GeoLevelController._ConsoleGetLevelController();

            var vehicle = level.View.SelectedActor as GeoVehicle;
            if (vehicle == null)
            {
                console.Write("Must select actor that can hold soldiers!");
                return;
            }

            soldier = soldier.ToLower();
            var soldierClass = GameUtl.GameComponent<DefRepository>().GetAllDefs<TacUnitClassDef>().Where(p => p.SpawnCommand != null && p.SpawnCommand.ToLower() == soldier).FirstOrDefault();
            if (soldierClass == null)
            {
                console.Write("Soldier '" + soldier + "' not found!");
                return;
            }

            var character = level.CreateCharacterFromClass(soldierClass, level.ViewerFaction);
            if (!(soldierClass is CharacterClassDef))
            {
                var deplyemntTag = GameUtl.GameComponent<DefRepository>().GetAllDefs<ActorDeploymentTagDef>().Where(s => s.name.StartsWith("Any_NJ")).First();
                character._debugAdditonalDeploymentTags = new List<ActorDeploymentTagDef>() { deplyemntTag };
            }

            GeoFactionReward r = new GeoFactionReward { Reason = "Cheat" };
            r.Units.Add(character);
            r.Apply(vehicle.Owner, vehicle.CurrentSite, vehicle);

            level.View.ResetViewState();
        }

        /// <summary>
        /// Covers manufacturable tactical items that have a view element. "all" gives every such
        /// item; any other text keeps items whose names start with it, ignoring case. Without
        /// global storage, items go to the first owned site.
        /// </summary>
        [ConsoleCommand(Command = "give_item", Description = "Give items with givem item def's name, or everything with 'all' parameter")]
        public static void GiveItem(IConsole console, string itemDefName)
        {
            itemDefName = itemDefName.ToLower();
            var allItems = GameUtl.GameComponent<SharedData>().SharedGameTags.ManufacturableTag;
            var items =
                GameUtl.GameComponent<DefRepository>()
                    .GetAllDefs<TacticalItemDef>()
                    .Where(p => p.Tags.Contains(allItems) && p.ViewElementDef != null)
                    .ToList();
            if (itemDefName != "all")
            {
                items = items.Where(p => p.name.ToLower().StartsWith(itemDefName)).ToList();
                if (items.Count == 0)
                {
                    console.WriteLine("Item not found: " + itemDefName);
                    return;
                }
            }

            GeoLevelController level = GeoLevelController._ConsoleGetLevelController();
            ItemStorage storage = level.ViewerFaction.ItemStorage;
            var context = level.ViewerFaction.ToString();
            if (!level.ViewerFaction.UseGlobalStorage)
            {
                storage = level.ViewerFaction.Sites.First().ItemStorage;
                context = "site " + level.ViewerFaction.Sites.First().SiteName.Localize();
            }

            foreach (var item in items)
            {
                storage.AddItem(new GeoItem(item));
                console.WriteLine($"Created item '{item}' at '{context}'");
            }
        }

        /// <summary>
        /// Same delivery as give_item, for every item tagged as a mutation.
        /// </summary>
        [ConsoleCommand(Command = "give_mutations", Description = "Give all mutation items")]
        public static void GiveMutations(IConsole console)
        {
            var allItems = GameUtl.GameComponent<SharedData>().SharedGameTags.AnuMutationTag;
            var items =
                GameUtl.GameComponent<DefRepository>()
                    .GetAllDefs<ItemDef>()
                    .Where(p => p.Tags.Contains(allItems) && p.ViewElementDef != null)
                    .ToList();

            GeoLevelController level = GeoLevelController._ConsoleGetLevelController();
            ItemStorage storage = level.ViewerFaction.ItemStorage;
            var context = level.ViewerFaction.ToString();
            if (!level.ViewerFaction.UseGlobalStorage)
            {
                storage = level.ViewerFaction.Sites.First().ItemStorage;
                context = "site " + level.ViewerFaction.Sites.First().SiteName.Localize();
            }

            foreach (var item in items)
            {
                storage.AddItem(new GeoItem(item));
                console.WriteLine($"Created item '{item}' at '{context}'");
            }
        }

        /// <summary>
        /// The site under the cursor must belong to the Phoenix faction; the alien faction then
        /// schedules its attack.
        /// </summary>
        [ConsoleCommand(Command = "attack_phoenix", Description = "Schedule an attack on phoenix base")]
        public static void AttackPhoenix(IConsole console)
        {
            GeoSite activeSite = GeoSite.SelectSiteUnderCursor();

            GeoLevelController level = GeoLevelController._ConsoleGetLevelController();
            if (!level.PhoenixFaction.Sites.Contains(activeSite))
            {
                throw new ConsoleCommandException(
                    $"Site {activeSite} is not valid site for attacking phoenix base!");
            }

            level.AlienFaction.AttackPhoenixBase(activeSite);
        }

        /// <summary>
        /// Marks all unfinished research completed, makes every manufacturable item available, and
        /// adds all specializations and zone definitions before setting the global unlock flag.
        /// </summary>
        [ConsoleCommand(Command = "unlock_all_stuff", Description = "Unlock all locked things for a faction")]
        public static void UnlockEverythingCheat(IConsole console)
        {
            GeoFaction faction = GeoLevelController._ConsoleGetLevelController().ViewerFaction;
            DefRepository repo = GameUtl.GameComponent<DefRepository>();
            SharedData sharedData = GameUtl.GameComponent<SharedData>();

            IEnumerable<ItemDef> allManufacturable =
                repo.GetAllDefs<ItemDef>().Where(t => t.Tags.Contains(sharedData.SharedGameTags.ManufacturableTag));
            
            IEnumerable<SpecializationDef> lockedSpecs = repo.GetAllDefs<SpecializationDef>();
            IEnumerable<GeoHavenZoneDef> lockedHavenZones = repo.GetAllDefs<GeoHavenZoneDef>();

            foreach(var research in faction.Research?.Noncompleted)
            {
                research.State = ResearchState.Completed;
            }

            foreach (var item in allManufacturable)
            {
                faction.Manufacture.AddAvailableItem(item);
            }

            foreach (var item in lockedSpecs)
            {
                faction.AddSpecialization(item);
            }
            foreach (var item in lockedHavenZones)
            {
                faction.AvailableBuildZones.AddNotContained(item);
            }
                        
            GameUtl.AllUnlocked = true;
        }

        /// <summary>
        /// UI events are suppressed only for the duration of the unlock call.
        /// </summary>
        [ConsoleCommand(Command = "unlock_all_stuff_suppress", Description = "Unlock all locked things for a faction without throwing events")]
        public static void UnlockEverythingCheatWithoutEvents(IConsole console)
        {
            GeoLevelController level = GeoLevelController._ConsoleGetLevelController();
            level.View.SuppressEvents = true;
            UnlockEverythingCheat(console);
            level.View.SuppressEvents = false;
        }

        /// <summary>
        /// Sets only the global flag.
        /// </summary>
        [ConsoleCommand(Command = "build_instant", Description = "Set building/manufacturing/research to instant")]
        public static void BuildInstant(IConsole console, bool instant)
        {
            GeoLevelController level = GeoLevelController._ConsoleGetLevelController();
            GameUtl.BuildInstant = instant;
        }

        #endregion
    }
}
