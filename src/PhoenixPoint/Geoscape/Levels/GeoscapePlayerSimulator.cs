/*
 * Automates the Phoenix faction on the geoscape while enabled, reacting to whichever UI state the
 * view shows. A view-state handler records the current state and sets a flag that decides whether
 * LateUpdate acts. LateUpdate then answers dialogs, events, squad deployment and base deployment
 * directly, and on the vehicle-selected state it runs a full planning pass. That pass queues
 * candidate actions (recruiting, aircraft, repairs, facilities) in a priority heap, handles
 * research, vehicle movement and surplus captives at once, runs one queued action and unpauses
 * time. Queued actions share one resource helper that scraps stored items and trades with havens
 * before checking the wallet, and SetEnabled must run first to bind the level and faction.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Abilities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View;
using PhoenixPoint.Geoscape.View.ViewModules;
using PhoenixPoint.Geoscape.View.ViewStates;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.View.ViewControllers;
using PhoenixPoint.Tactical.View.ViewModules;
using PhoenixPoint.Tactical.View.ViewStates;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PhoenixPoint.Geoscape.Levels
{
    /// <summary>
    /// SetEnabled fetches the level controller with GetComponent, so this component has to sit on
    /// the same GameObject as the GeoLevelController.
    /// </summary>
    public class GeoscapePlayerSimulator : MonoBehaviour
    {
        /// <summary>
        /// Assigned in SetEnabled rather than Start, on enabling and disabling alike, so every
        /// other method depends on SetEnabled having been called at least once.
        /// </summary>
        private GeoLevelController _level;
        private SharedData _sharedData;
        private DefRepository _defRepo;


        /// <summary>
        /// The last state the view reported; LateUpdate dispatches on its runtime type every frame.
        /// </summary>
        private GeoscapeViewState _viewState;
        private GeoPhoenixFaction _faction;

        /// <summary>
        /// Target count per base for each def in _buildFacilitiesMultiple; with 2 bases and the
        /// default of 3, the goal is 6 of each.
        /// </summary>
        public int MultipleFacilityBuildPerBase = 3;

        // Facilities

        public PhoenixFacilityDef ResearchFacilityDef;
        /// <summary>
        /// Only the research and manufacture defs go into the multiple-build list; the others are
        /// each built when a single condition is met.
        /// </summary>
        public PhoenixFacilityDef ManufactureFacilityDef;
        public PhoenixFacilityDef PowerFacilityDef;
        public PhoenixFacilityDef ContaimentFacilityDef;
        public PhoenixFacilityDef StorageFacilityDef;
        public PhoenixFacilityDef LivingQuarterFacilityDef;
        public PhoenixFacilityDef MutationLabFacilityDef;

        /// <summary>
        /// Gate for LateUpdate. It is raised when the vehicle-selected state appears, lowered on
        /// the management screens listed in the handler, and left unchanged for any other state.
        /// </summary>
        private bool _handeViewState;

        /// <summary>
        /// Filled in Start with the research and manufacture defs; UpdateBaseBuilding keeps topping
        /// these up to MultipleFacilityBuildPerBase per base.
        /// </summary>
        private List<PhoenixFacilityDef> _buildFacilitiesMultiple = new List<PhoenixFacilityDef>();


        /// <summary>
        /// Changed only through SetEnabled, so the view-state subscription stays in step with it.
        /// </summary>
        public bool Enabled { get; private set; } = false;

        /// <summary>
        /// Unity runs this before the component's first LateUpdate, so the multiple-build list is
        /// ready before any planning pass.
        /// </summary>
        void Start()
        {
            _buildFacilitiesMultiple.Add(ResearchFacilityDef);
            _buildFacilitiesMultiple.Add(ManufactureFacilityDef);

            _sharedData = GameUtl.GameComponent<SharedData>();
            _defRepo = GameUtl.GameComponent<DefRepository>();
        }
        public void SetEnabled(bool enabled)
        {

            // Returning when the value is unchanged keeps the handler from being subscribed twice,
            // or removed when it was never added.
            if (enabled == Enabled) return;

            _level = this.GetComponent<GeoLevelController>();
            _faction = _level.ViewerFaction as GeoPhoenixFaction;

            // The tactical simulator is switched to the same value, so enabling this one automates
            // both layers.
            TacticalBattleSimulator battleSimulator = GameUtl.GameComponent<TacticalBattleSimulator>();

            // Toggle the battle simulator together with this one
            battleSimulator.Enabled = enabled;

            this.Enabled = enabled;

            if (this.Enabled)
            {
                _level.View.OnShowViewState += View_OnShowViewState;
                // Called after subscribing, so any state shown by the reset reaches
                // View_OnShowViewState.
                _level.View.ResetViewState();
            }
            else
            {
                _level.View.OnShowViewState -= View_OnShowViewState;
            }
        }
        /// <summary>
        /// The state is stored whatever its type, but the flag changes only for the types tested
        /// below. A modal, event or deployment state that follows the vehicle-selected state
        /// therefore still gets handled.
        /// </summary>
        private void View_OnShowViewState(GeoscapeViewState state, StateStackSwitchReason reason)
        {
            this._viewState = state;
            if (state is UIStateVehicleSelected)
            {
                _handeViewState = true;
            }
            else if (state is UIStateResearch ||
                state is UIStatePhoenixBaseLayout ||
                state is UIStateGeoRoster ||
                state is UIStateManufacturing ||
                state is UIStateEquipSoldier
            )
            {
                _handeViewState = false;
            }
        }

        /// <summary>
        /// Rebuilt from scratch at the start of every planning pass; entries not run in that pass
        /// are dropped and planned again on the next one.
        /// </summary>
        public BinaryHeap<ActionQueueEntry> ActionQueue = new BinaryHeap<ActionQueueEntry>();

        //key contains the target being checked, the value contains the vehicle that should check it (null for no vehicle)
        private Dictionary<GeoSite, GeoVehicle> _target = new Dictionary<GeoSite, GeoVehicle>();
        /// <summary>
        /// A deferred bot action ordered by Priority; the heap decides whether lower or higher
        /// values come out first.
        /// </summary>
        public class ActionQueueEntry : IComparable<ActionQueueEntry>, IEquatable<ActionQueueEntry>, IIndexed
        {
            /// <summary>
            /// Returns true when the action was carried out and false when it could not be done,
            /// for example for lack of resources; the result is only logged.
            /// </summary>
            public Func<bool> Action;
            public int Priority;
            public string Description;

            private int index;
            /// <summary>
            /// Slot the heap uses to track where the entry sits.
            /// </summary>
            int IIndexed.Index
            {
                get
                {
                    return this.index;
                }

                set
                {
                    this.index = value;
                }
            }

            int IComparable<ActionQueueEntry>.CompareTo(ActionQueueEntry other)
            {
                return this.Priority.CompareTo(other.Priority);
            }
            /// <summary>
            /// Reference equality: two entries with the same priority and description are still
            /// distinct.
            /// </summary>
            bool IEquatable<ActionQueueEntry>.Equals(ActionQueueEntry other)
            {
                return this == other;
            }

            public override string ToString()
            {
                return this.Description;
            }
        }

        /// <summary>
        /// Runs every frame while enabled and gated; each block tests the stored state's type, so a
        /// state matching none of them is ignored.
        /// </summary>
        public void LateUpdate()
        {
            if (!this.Enabled || !this._handeViewState) return;
            if (this._viewState is UIStateVehicleSelected)
            {
                this.UpdateVehicleSelectedState((UIStateVehicleSelected)this._viewState);
            }
            if (this._viewState is UIStateGeoModal)
            {
                this.UpdateGeoModalState((UIStateGeoModal)this._viewState);
            }
            if (this._viewState is UIStateRosterDeployment)
            {
                this.UpdateRosterDeploymentState((UIStateRosterDeployment)this._viewState);
            }
            if (this._viewState is UIStateGeoscapeEvent)
            {
                this.UpdateGeoscapeEventState((UIStateGeoscapeEvent)this._viewState);
            }
            if (this._viewState is UIStateAssetDeployment)
            {
                this.UpdateAssetDeploymentState((UIStateAssetDeployment)this._viewState);
            }

        }

        /// <summary>
        /// Deploy base at a random site
        /// </summary>
        private void UpdateAssetDeploymentState(UIStateAssetDeployment state)
        {
            // Nothing fancy for the firs version
            state.DeployAtSite(state.DeploySites.ToList().GetRandomElement());
        }

        /// <summary>
        /// Manage vehicle behaviours
        /// </summary>
        private void UpdateVehicleSelectedState(UIStateVehicleSelected state)
        {
            // Clearing first means the queue only holds actions planned from the current faction
            // state. The recruit, vehicle and base-building steps only queue entries, while
            // research and vehicle movement act immediately.
            ActionQueue.Clear();
            RecruitIfNeeded();
            BuildVehicleIfNeeded();
            UpdateReserach();
            UpdateBaseBuilding();

            UpdateVehicles();


            //3 dispose of duplicate captured units
            {
                // Keeps the first captured unit of each class that has more than one; three
                // captives of one class give one entry here.
                var duplicatedCaptures = _faction.CapturedUnits
                    .GroupBy(u => u.ClassDef)
                    .Where(c => c.Count() > 1)
                    .Select(s => s.First())
                    .ToList();
                if (duplicatedCaptures.Any())
                {
                    var harvestAliensForSuppliesUnlocked = _faction.HarvestAliensForSuppliesUnlocked;
                    var HarvestAliensForMutagensUnlocked = _faction.HarvestAliensForMutagensUnlocked;
                    // Snapshot of every captive in a duplicated class, taken as an array so
                    // harvesting or killing does not disturb the loop.
                    var capturedUnits = _faction.CapturedUnits.Where(u => duplicatedCaptures.Any(g => g.ClassDef == u.ClassDef)).ToArray();
                    for (int i = 0; i < capturedUnits.Length; i++)
                    {
                        var unit = capturedUnits[i];
                        // Skips the unit kept for its class; with three of a class, the other two
                        // are disposed of.
                        if (!duplicatedCaptures.Any(u => u == unit))
                        {
                            // Harvesting for mutagens comes before supplies, and a captive is
                            // killed only when neither harvest option is unlocked.
                            if (HarvestAliensForMutagensUnlocked)
                            {
                                _faction.HarvestCapturedUnit(unit, ResourceType.Mutagen);
                            }
                            else if (harvestAliensForSuppliesUnlocked)
                            {
                                _faction.HarvestCapturedUnit(unit, ResourceType.Supplies);
                            }
                            else
                            {
                                _faction.KillCapturedUnit(unit);
                            }
                        }
                    }
                }
            }

            // 4 Random actions
            if (!ActionQueue.Empty())
            {
                // Only one queued action runs per pass, the first the heap yields by Priority; a
                // false result leaves it to be planned again.
                var todo = ActionQueue.Pop();
                if (todo.Action?.Invoke() == true)
                {
                    Debug.Log($"[GS_BOT] completed task '{todo.Description}' with priority {todo.Priority}");
                }
            }

            // 5 Resume game time 
            if (_level.Timing.Paused)
            {
                // Uses the time control module's pause toggle, which here is reached only while
                // the game is paused, so it resumes time.
                _level.View.GeoscapeModules.TimeControlModule.OnPauseTimeKeyPressed();
            }
        }


        /// <summary>
        /// Targets are reassigned for all vehicles first; then each vehicle that is neither
        /// travelling nor exploring gets one decision per pass.
        /// </summary>
        private void UpdateVehicles()
        {
            AssignVehiclesTargetSites();

            foreach (GeoVehicle vehicle in _faction.Vehicles)
            {
                if (!vehicle.Travelling && !vehicle.IsExploringSite)
                {
                    // Scan before anything else
                    UpdateScan(vehicle);

                    // An idle vehicle explores its current site when that site is not yet
                    // inspected; otherwise, or when it cannot explore, it moves on toward its
                    // target.
                    if (!vehicle.CurrentSite.GetInspected(_faction) && vehicle.CanExploreSites)
                    {
                        vehicle.StartExploringCurrentSite();
                    }
                    else
                    {
                        SetVehicleTravel(vehicle);
                    }

                }
            }
        }

        /// <summary>
        /// Find valid sites to scan.
        /// </summary>
        private bool UpdateScan(GeoVehicle vehicle)
        {
            // Starts a scan from the vehicle only when scanner capacity is left, the cost can be
            // obtained and the ability can fire. At least one unrevealed site of a scannable type
            // must also lie in range but outside every existing scanner's range. UpdateVehicles
            // ignores the result.
            ScanAbility ability = vehicle.GetAbility<ScanAbility>();
            if (_faction.ScannerCapacity <= _faction.Scanners.Count())
            {
                return false;
            }
            // Resources may already be scrapped or traded here even if a later check stops the
            // scan.
            if (!AccquireNeededResources(ability.GetResourceCost()))
            {
                return false;
            }
            //check if we have one already
            if (!ability.CanBeActivated) return false;

            List<GeoSiteType> validScanSites = ability.ScanAbilityDef.ScanActorDef.GetComponentDef<GeoScanComponentDef>().SitesToFind;
            EarthUnits scanRange = ability.ScanAbilityDef.ScanActorDef.GetComponentDef<GeoScannerDef>().MaximumRange;

            // Candidate sites are in scanner range, not in the None state, revealable, of a type
            // this scanner finds, and not yet visible to the vehicle's owner.
            var sitesInScanRange = GeoMap.GetSitesInRange(vehicle.GlobePosition.WorldPosition, scanRange)
                .Where(s => s.State != GeoSiteState.None && s.CanBeRevealed && validScanSites.Contains(s.Type) && !s.GetVisible(vehicle.Owner))
                .ToArray();
            bool foundSiteToScan = false;
            int existingScansCount = 0;

            // A site counts when no existing scanner is within scan range of it; the first such
            // site ends the loop, so the counter never goes past 1.
            foreach (var site in sitesInScanRange)
            {
                if (!vehicle.Owner.Scanners.Any(s => GeoMap.Distance(site, s) <= scanRange))
                {
                    existingScansCount++;
                }
                if (existingScansCount >= 1)
                {
                    foundSiteToScan = true;
                    break;
                }
            }

            if (foundSiteToScan)
            {
                ability.Activate();
                return true;
            }
            return false;

        }

        /// <summary>
        /// Moves an idle vehicle one hop: straight to its assigned target when reachable, otherwise
        /// to the reachable site closest to that target, otherwise to a random reachable site.
        /// </summary>
        private void SetVehicleTravel(GeoVehicle vehicle)
        {
            var targetSite = GetTargetSite(vehicle);

            var reachableSites = vehicle.GetReachableSites(new List<GeoSite>()).ToList();
            // Removing the current site keeps the vehicle from choosing to stay where it is.
            reachableSites.Remove(vehicle.CurrentSite);

            if (reachableSites.Count == 0) return;

            GeoSite bestSite = null;

            if (targetSite != null)
            {
                if (reachableSites.Contains(targetSite))
                {
                    bestSite = targetSite;
                }
                else
                {
                    bestSite = reachableSites
                    .OrderBy(s => GeoMap.Distance(s, targetSite))
                    .FirstOrDefault();
                }
            }

            //no more site to visit
            if (bestSite == vehicle.CurrentSite) bestSite = null;

            if (bestSite == null)
            {
                bestSite = reachableSites.GetRandomElement();
            }

            // The path holds a single site, so travel is planned one reachable hop at a time and
            // decided again once the vehicle is idle.
            if (bestSite != null) vehicle.StartTravel(new List<GeoSite>() { bestSite });

        }


        /// <summary>
        /// Give every existing and next discovered sites each vehicle as a target to visit
        /// </summary>
        private void AssignVehiclesTargetSites()
        {
            // Rebuilt every pass. Inspected sites without an active mission are assigned first;
            // visible but uninspected sites only get vehicles that received nothing in the first
            // round.
            _target.Clear();

            {
                //sites already discovered
                var visibleSites = _level.Map.AllSites
                    .Where(v => !v.HasActiveMission)
                    .Where(v => v.GetInspected(_faction));
                this.AssignSitesTargets(visibleSites);
            }

            {
                //sites currently visible but not yet inspected
                var visibleSites = _level.Map.AllSites
                    .Where(s => s.GetVisible(_faction) && !s.GetInspected(_faction));
                this.AssignSitesTargets(visibleSites);
            }
        }

        /// <summary>
        /// Each site goes to the nearest vehicle that held no target before this call, so one
        /// vehicle can collect several sites. When every vehicle is already taken, the sites are
        /// left out of the map entirely.
        /// </summary>
        private void AssignSitesTargets(IEnumerable<GeoSite> sites)
        {
            // Computed once before assigning, so vehicles picked during this call stay available
            // for later sites of the same call.
            var availableTargetVehicles = _faction.Vehicles.Where(v => !_target.Values.Contains(v)).ToArray();
            if (!availableTargetVehicles.Any()) return;

            // Every site is first registered with no vehicle; the loop below then replaces each
            // with the nearest available one.
            foreach (var site in sites)
            {
                _target[site] = null;
            }

            foreach (var site in sites)
            {
                var vehicle = availableTargetVehicles
                    .OrderBy(f => GeoMap.Distance(f, site))
                    .FirstOrDefault();

                _target[site] = vehicle;
            }
        }

        /// <summary>
        /// Among the sites assigned to this vehicle, picks the closest; returns null when it has
        /// none, which sends SetVehicleTravel to a random hop.
        /// </summary>
        private GeoSite GetTargetSite(GeoVehicle vehicle)
        {
            return _target
                .Where(v => v.Value == vehicle)
                .Select(s => s.Key)
                .OrderBy(v => GeoMap.Distance(vehicle, v))
                .FirstOrDefault();
        }

        /// <summary>
        /// Routes power, queues repairs, queues single facilities where a need is met, and tops up
        /// the research and manufacture counts. Nothing is built here; builds happen only when the
        /// chosen queue entry runs.
        /// </summary>
        private void UpdateBaseBuilding()
        {
            foreach (var b in _faction.Bases.ToArray())
            {
                b.RoutePower();

                var repairFacilitites = b.Layout.Facilities
                     .Where(f => b.CanRepairFacility(f))
                     .ToArray();

                for (int i = 0; i < repairFacilitites.Length; i++)
                {
                    var repairNext = repairFacilitites[i];
                    // Repairs get priority 0; the closure captures the facility and base, so the
                    // repair still targets them when the entry runs later.
                    ActionQueue.Push(new ActionQueueEntry()
                    {
                        Priority = 00,
                        Description = $"Repair {repairNext.Def} at {b.Site.LocalizedSiteName}",
                        Action = () =>
                        {
                            if (AccquireNeededResources(repairNext.GetRepairCost()))
                            {
                                b.RepairFacility(repairNext);
                                return true;
                            }
                            return false;
                        }
                    });
                }
            }

            // Containment is queued when it is unlocked, no containment facility in any base is
            // non-working, and captives fill the capacity.
            if (_faction.AvailableFacilities.Contains(ContaimentFacilityDef) &&
                    !IsFacilityTypeBuilding(null, ContaimentFacilityDef) &&
                    _faction.ContaimentCapacity <= _faction.ContaimentUsage)
            {
                ActionQueue.Push(new ActionQueueEntry()
                {
                    Description = $"Build {ContaimentFacilityDef}",
                    Priority = 20,
                    Action = () =>
                    {
                        GeoPhoenixBase b = GetBaseToBuildInside(0);
                        return BuildFacilityIfAvailable(b, ContaimentFacilityDef);
                    }
                });
            }

            // The mutation lab is wanted once across the faction, so it is queued only while no
            // base has one.
            if (_faction.AvailableFacilities.Contains(MutationLabFacilityDef) &&
                        !_faction.Bases.Any(bs => bs.Layout.Facilities.Any(f => f.Def == MutationLabFacilityDef)))
            {
                ActionQueue.Push(new ActionQueueEntry()
                {
                    Description = $"Build {MutationLabFacilityDef}",
                    Priority = 20,
                    Action = () =>
                    {
                        GeoPhoenixBase b = GetBaseToBuildInside(0);
                        return BuildFacilityIfAvailable(b, MutationLabFacilityDef);
                    }
                });
            }

            // Living quarters are queued when no soldier slot is free, for example capacity 8 with
            // 8 soldiers.
            if (_faction.SoldierCapacity - _faction.Soldiers.Count() <= 0 &&
                            !IsFacilityTypeBuilding(null, LivingQuarterFacilityDef))
            {
                ActionQueue.Push(new ActionQueueEntry()
                {
                    Description = $"Build {LivingQuarterFacilityDef}",
                    Priority = 20,
                    Action = () =>
                    {
                        GeoPhoenixBase b = GetBaseToBuildInside(0);
                        return BuildFacilityIfAvailable(b, LivingQuarterFacilityDef);
                    }
                });
            }

            // Storage is queued when 20 or fewer units of space remain; 300 total with 285 used
            // leaves 15.
            if (_faction.GetTotalStorage() - _faction.ItemStorage.GetStorageUsed() <= 20 &&
                            !IsFacilityTypeBuilding(null, StorageFacilityDef))
            {
                ActionQueue.Push(new ActionQueueEntry()
                {
                    Description = $"Build {StorageFacilityDef}",
                    Priority = 20,
                    Action = () =>
                    {
                        GeoPhoenixBase b = GetBaseToBuildInside(0);
                        return BuildFacilityIfAvailable(b, StorageFacilityDef);
                    }
                });
            }


            foreach (var buildFacility in _buildFacilitiesMultiple)
            {
                var facilitiesCount = _faction.Bases
                        .Sum(b => b.Layout.Facilities.Count(c => c.Def == buildFacility));
                // With 2 bases, a per-base target of 3 and 2 research labs, 4 are missing.
                var missingFacilities = _faction.Bases.Count() * MultipleFacilityBuildPerBase - facilitiesCount;

                if (missingFacilities > 0)
                {

                    // Priority is 40 minus the shortfall, so the example above gives 36, and a
                    // larger shortfall lowers the number.
                    ActionQueue.Push(new ActionQueueEntry()
                    {
                        Description = $"Build {buildFacility}",
                        Priority = 40 - missingFacilities,
                        Action = () =>
                        {
                            // Requires more than one free tile, while the single facilities above
                            // accept a base with any free tile.
                            GeoPhoenixBase b = GetBaseToBuildInside(1);
                            return BuildFacilityIfAvailable(b, buildFacility);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Queues one aircraft build when owned plus queued aircraft are below capacity; the model
        /// is picked at random from what the faction can manufacture.
        /// </summary>
        private void BuildVehicleIfNeeded()
        {
            // Aircraft already in the manufacturing queue count, so repeated passes do not queue
            // past capacity.
            int vehicleQeueueSize = _faction.Vehicles.Count()
                + _faction.Manufacture.Queue.OfType<VehicleItemDef>().Count();

            if (vehicleQeueueSize >= _faction.AircraftVehicleCapacity) return;

            List<VehicleItemDef> producableVehicles = _faction.Manufacture.GetAircraftVehicles().ToList();
            if (producableVehicles.Count == 0) return;

            var vehicle = producableVehicles.GetRandomElement();
            ActionQueue.Push(new ActionQueueEntry()
            {
                Description = $"Build {vehicle} aircraft",
                Priority = 10,
                Action = () =>
                {
                    if (AccquireNeededResources(vehicle.ManufacturePrice))
                    {
                        _faction.Manufacture.ManufactureItem(vehicle);
                        return true;
                    }
                    return false;
                }
            });
        }

        /// <summary>
        /// Queues one recruitment when recruiting is unlocked, soldier capacity has room, some
        /// vehicle has a free seat and an inspected, functioning haven offers a recruit; the haven
        /// is picked at random.
        /// </summary>
        private void RecruitIfNeeded()
        {
            if (!_faction.RecruitmentFunctionalityUnlocked) return;

            if (_faction.SoldierCapacity <= _faction.Soldiers.Count()) return;

            // A deferred query, so it is evaluated again when the action runs and reflects the
            // seats free at that time.
            var vehicles = _faction.Vehicles.Where(v => v.MaxCharacterSpace > v.UsedCharacterSpace);
            if (!vehicles.Any()) return;

            var haven = _level.Map.SitesByType[GeoSiteType.Haven]
                .Where(s => s.State == GeoSiteState.Functioning && s.GetInspected(_faction))
                .Select(s => s.GetComponent<GeoHaven>())
                .Where(s => s.AvailableRecruit != null)
                .ToList();

            if (haven.Count == 0) return;

            var targetHaven = haven.GetRandomElement();

            // Priority equals the faction's soldier capacity, so it shifts as capacity grows
            // rather than holding a fixed rank.
            ActionQueue.Push(new ActionQueueEntry()
            {
                Description = $"Recruit {targetHaven.AvailableRecruit} from {targetHaven.Site.LocalizedSiteName}",
                Priority = _faction.SoldierCapacity,
                Action = () =>
                {
                    if (AccquireNeededResources(targetHaven.GetRecruitCost(_faction)))
                    {
                        // Vehicles with more free seats are likelier picks, weighted by free seats
                        // times 3.
                        var senderVehicle = vehicles.ToList().WeightedRandomElement(v => v.FreeCharacterSpace * 3);

                        targetHaven.TakeRecruit(senderVehicle);

                        return true;
                    }
                    return false;
                }
            });
        }


        /// <summary>
        /// Scraps first, then trades, then reports whether the wallet covers the whole pack. Both
        /// steps can change the wallet even when the result is false.
        /// </summary>
        private bool AccquireNeededResources(ResourcePack resources)
        {
            AccquireResourcesByScrapping(resources);
            AccquireResourcesByTrading(resources);
            return _faction.Wallet.HasResources(resources);
        }

        /// <summary>
        /// For each short resource, buys from inspected, functioning havens that offer it until the
        /// shortfall is covered, stock runs low or paying would cut into reserves.
        /// </summary>
        private void AccquireResourcesByTrading(ResourcePack resources)
        {
            if (_faction.Wallet.HasResources(resources)) return;
            if (!_faction.TradingFunctionalityUnlocked) return;

            foreach (var res in resources)
            {
                var needed = res.RoundedValue - _faction.Wallet[res.Type].RoundedValue;
                if (needed > 0)
                {
                    //keep some stuff
                    int minBase = 0;
                    // The reserve floor is chosen by the type being bought: supplies keep 7 per
                    // soldier, tech keeps 4 and materials 50 per unit of scanner capacity, so
                    // capacity 3 gives 12 tech or 150 materials.
                    switch (res.Type)
                    {
                        case ResourceType.Supplies:
                            minBase = _faction.Soldiers.Count() * 7; // enough to heal once 
                            break;
                        case ResourceType.Tech:
                            minBase = _faction.ScannerCapacity * 2 * 2;
                            break;
                        case ResourceType.Materials:
                            minBase = _faction.ScannerCapacity * 2 * 25;
                            break;
                        default:
                            break;
                    }

                    var tradeOptions = _level.Map.SitesByType[GeoSiteType.Haven]
                    .Where(s => s.State == GeoSiteState.Functioning && s.GetInspected(_faction))
                    .Select(s => s.GetComponent<GeoHaven>())
                    .Where(h => h.DoesOfferResource(res.Type));

                    foreach (var has in tradeOptions)
                    {
                        var tradingOffers = has
                            .GetResourceTrading()
                            .Where(f => f.HavenOffers == res.Type)
                            .ToArray();

                        for (int i = 0; i < tradingOffers.Count(); i++)
                        {
                            var offerEntry = tradingOffers[i];
                            // Stops when stock no longer exceeds one offer's quantity, or once the
                            // shortfall is met.
                            while (offerEntry.ResourceStock > offerEntry.OfferQuantity && needed > 0)
                            {
                                // Paying must not push the paid resource under what this same
                                // request needs of it. Holding 35 tech, paying 10 and needing 30
                                // tech stops here, since 25 is below 30.
                                if (_faction.Wallet[offerEntry.HavenWants].RoundedValue - offerEntry.WantsQuantity
                                    < resources.ByResourceType(offerEntry.HavenWants).RoundedValue)
                                {
                                    break;
                                }
                                // Trading also stops when the balance of the resource the haven
                                // wants is at or under the reserve chosen above.
                                if (_faction.Wallet[offerEntry.HavenWants].RoundedValue <= minBase)
                                {
                                    break;
                                }

                                has.TradeResource(_faction, offerEntry);
                                // Refreshes the offer in place after the trade, so the loop sees
                                // the new stock before it recomputes the shortfall.
                                has.UpdateTradingOffer(ref offerEntry);
                                needed = res.RoundedValue - _faction.Wallet[res.Type].RoundedValue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each short resource, scraps stored items one at a time, best yield of that resource
        /// first, always leaving one of each item.
        /// </summary>
        private void AccquireResourcesByScrapping(ResourcePack resources)
        {
            if (_faction.Wallet.HasResources(resources)) return;

            IEnumerable<GeoItem> storedItems = _faction.ItemStorage.Items.Values;

            //we actually scrap one by one in the priority order of the resources

            foreach (var res in resources)
            {
                var needed = res.RoundedValue - _faction.Wallet[res.Type].RoundedValue;
                if (needed > 0)
                {
                    // Only stacks with more than one item and a positive yield of this resource
                    // qualify, sorted highest yield first.
                    var sortable = storedItems
                        .OrderByDescending(s => s.ItemDef.ScrapPrice.ByResourceType(res.Type).RoundedValue)
                        .Where(i => i.CommonItemData.Count > 1) // spare 1 of each item
                        .Where(i => i.ItemDef.ScrapPrice.ByResourceType(res.Type).RoundedValue > 0)
                        .ToList();

                    while (needed > 0 && sortable.Count > 0)
                    {
                        var target = sortable.First();
                        _faction.ScrapItem(target);

                        // An emptied stack is taken out of storage.
                        if (target.CommonItemData.IsEmpty())
                        {
                            _faction.ItemStorage.RemoveItem(target);
                        }

                        // A stack down to one item leaves the candidate list so the last one is
                        // kept; otherwise the same stack is scrapped again on the next loop.
                        if (target.CommonItemData.Count <= 1)
                        {
                            sortable.Remove(target);
                        }
                        needed = res.RoundedValue - _faction.Wallet[res.Type].RoundedValue;
                    }
                }
            }
        }

        /// <summary>
        /// Picks a random base with more than minSpace buildable tiles, or null when none
        /// qualifies; callers treat null as a failed build.
        /// </summary>
        private GeoPhoenixBase GetBaseToBuildInside(int minSpace = 1)
        {
            var validBases = _faction.Bases
                .Where(b => b.Layout.GetBuildableTiles().Count > minSpace)
                .ToArray();
            if (validBases.Length == 0) return null;

            var targetBase = validBases.GetRandomElement();
            return targetBase;
        }

        /// <summary>
        /// Check if we are already building this facility type
        /// </summary>
        private bool IsFacilityTypeBuilding(GeoPhoenixBase b, PhoenixFacilityDef facilityDef)
        {
            // True when any facility of that def in the given base, or in any base when b is null,
            // is not working, which includes facilities still under construction. A base with none
            // of that def counts as not building.
            if (b != null)
            {
                return !b.Layout.Facilities
                    .Where(f => f.Def == facilityDef)
                    .All(f => f.IsWorking);
            }
            else
            {
                foreach (var key in _faction.Bases)
                {
                    bool allWorking = key.Layout.Facilities
                        .Where(f => f.Def == facilityDef)
                        .All(f => f.IsWorking);
                    if (!allWorking) return true;
                }

                return false;
            }

        }

        /// <summary>
        /// Check if we have enough power to build this facility
        /// </summary>
        private bool ExpandPowerIfNeeded(GeoPhoenixBase b, int powerCost)
        {
            // Expand power grid
            if (b.Stats.RemainingPower < powerCost)
            {

                // When the base lacks power for the facility, a power plant is tried unless one
                // there is already non-working. True is returned so the caller drops this build,
                // even if the plant was started.
                if (!IsFacilityTypeBuilding(b, PowerFacilityDef))
                {
                    BuildFacilityIfAvailable(b, PowerFacilityDef);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Steps run in order: base, power, resources, placement rules, free tiles. Any failure
        /// returns false, and the queued entry is planned again later. The facility goes on a
        /// random valid tile at rotation 0.
        /// </summary>
        private bool BuildFacilityIfAvailable(GeoPhoenixBase b, PhoenixFacilityDef facility)
        {
            if (b == null) return false;

            if (facility.PowerCost > 0)
            {
                // Expand power grid
                if (ExpandPowerIfNeeded(b, facility.PowerCost)) return false;
            }

            if (!AccquireNeededResources(facility.ResourceCost)) return false;


            if (!b.CanBuildFacility(facility)) return false;

            var buildableTiles = new List<UnityEngine.Vector2Int>();
            b.Layout.GetBuildableTilesForFacility(facility, buildableTiles);

            if (buildableTiles.Count == 0) return false;

            b.ConstructFacility(facility, buildableTiles.GetRandomElement(), PhoenixBaseLayoutRotation.Rot0);

            return true;
        }


        /// <summary>
        /// Starts research only when nothing is being researched, choosing the researchable project
        /// with the least total time left.
        /// </summary>
        private void UpdateReserach()
        {
            if (_faction.Research != null && _faction.Research.Current == null)
            {
                var availableResearches = _faction.Research.Researchable.Where(r => r.CanResearch()).ToList();
                if (availableResearches.Count > 0)
                {
                    var research = availableResearches.OrderBy(s => _faction.Research.GetTotalTimeLeft(s)).First();
                    _faction.Research.AddResearchToQueue(research);
                }
            }
        }

        /// <summary>
        /// Mission dialogs are confirmed; every other modal is closed.
        /// </summary>
        private void UpdateGeoModalState(UIStateGeoModal state)
        {
            if (state.ModalData is GeoMission)
            {
                state.FinishDialog(ModalResult.Confirm);
            }
            else
            {
                // Close all other dialogs
                state.FinishDialog(ModalResult.Close);
            }
        }

        /// <summary>
        /// Deploys the squad as currently assigned, with no roster changes.
        /// </summary>
        private void UpdateRosterDeploymentState(UIStateRosterDeployment state)
        {
            state.DeploySquad();
        }
        /// <summary>
        /// Resolves an open event with a valid choice, then always finishes the encounter, even
        /// when the event was already completed or had no valid choice.
        /// </summary>
        private void UpdateGeoscapeEventState(UIStateGeoscapeEvent state)
        {
            GeoscapeEvent ev = state.Event;
            if (!ev.IsCompleted)
            {
                var validChoice = ev.EventData.Choices.Where(c => c.PassRequirements(_faction, ev.Context)).ToList();

                if (validChoice.Count > 0)
                {
                    // Prefers the first choice that starts a mission or triggers an encounter;
                    // only when there is none is a random valid choice taken.
                    var choice = validChoice.FirstOrDefault(c => c.Outcome.StartMission != null ||
                                                     !string.IsNullOrEmpty(c.Outcome.TriggerEncounterID));
                    if (choice == null)
                        choice = validChoice.GetRandomElement();
                    ev.CompleteEvent(choice, _faction);
                }
            }
            state.FinishEncounter();
        }
    }

}
