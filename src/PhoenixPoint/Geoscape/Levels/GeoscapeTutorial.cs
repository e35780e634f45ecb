/*
 * Runs a scripted geoscape tutorial. On a new game it freezes the alien faction, world events and
 * other factions' research, and locks most of the UI. Game events from the faction, map, research,
 * manufacturing, base facilities and view states call ShowTutorialStep, which marks a step shown,
 * unlocks the UI tied to it, and either raises OnShowTutorialStep or completes the step at once.
 * CompleteStep records completion, and ProcessCompletedTutorialStep adds the next
 * TutorialFactionObjective, chaining Geoscape through AreaScan to TutorialCompleted. Init must run
 * first, and when loading, ProcessInstanceData must run before OnAfterFactionsLevelStart, because
 * its flag chooses the new-game or load branch.
 */
using Base;
using Base.Core;
using Base.Serialization;
using Base.Serialization.General;
using Base.UI;
using Base.Utils.Dbg;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Abilities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.Levels.Objectives;
using PhoenixPoint.Geoscape.View;
using PhoenixPoint.Geoscape.View.ViewModules;
using PhoenixPoint.Geoscape.View.ViewStates;
using PhoenixPoint.Tactical.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
    public class GeoscapeTutorial : MonoBehaviour, IValidated
    {
        /// <summary>
        /// Step types whose integer value is 1000 or more get no popup. ShowTutorialStep completes
        /// them in the same call, and AddGuideToPhoenixpedia skips them. A step valued 1002, for
        /// example, is marked shown and completed together.
        /// </summary>
        public const int NonUITutorialStep = 1000;

        /// <summary>
        /// Priority comes from the ShowTutorialStep caller, while OnTutorialStepCompleted is always
        /// raised with 0.
        /// </summary>
        public delegate void GeoscapeTutorialStepHandler(GeoscapeTutorialStep step, int priority);

        /// <summary>
        /// Save snapshot of tutorial progress. After a read, Version holds the version the data was
        /// written with, and ProcessInstanceData treats anything below 4 as a tutorial that cannot
        /// be resumed.
        /// </summary>
        [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn, Version = 4)]
        public class InstanceData
        {
            public bool Enabled = true;
            public List<GeoscapeTutorialStepType> ShownSteps = new List<GeoscapeTutorialStepType>();
            public List<GeoscapeTutorialStepType> CompletedSteps = new List<GeoscapeTutorialStepType>();
            /// <summary>
            /// Facilities that have not yet had their first repair sped up; saved so the boost is
            /// not applied a second time after loading.
            /// </summary>
            public List<PhoenixFacilityDef> FastManufactureFacilities = new List<PhoenixFacilityDef>();
            public TimeUnit ShowDiplomacyAfter = TimeUnit.Zero;
            public TimeUnit ShowHavenAfter = TimeUnit.Zero;
            public GeoSite ScavengingSite;

            public int Version;

            /// <summary>
            /// Runs after deserialization and copies the stored version, so a save written at
            /// version 3 ends with Version = 3. A snapshot built by RecordInstanceData leaves it at
            /// 0 until it is read back.
            /// </summary>
            [SerializeCallback(Kind = SerializationCallback.PostRead)]
            private void OnPostSerialize(SerializedObjectData serObj)
            {
                Version = serObj.SerializedVersion;
            }
        }

        public readonly int ScavengingSitesCount = 1;
        /// <summary>
        /// Applied only on a new tutorial game and only when not empty; the wallet is cleared
        /// first, so this pack replaces the starting funds rather than adding to them.
        /// </summary>
        public ResourcePack TutorialStartingResources = new ResourcePack();

        public static bool _debugTutorialEnabled;

        /// <summary>
        /// Drives the research steps. The first ID is the only research FilterResearch lets
        /// through; starting it shows H_ResearchStarted and completing it shows Mist. Completing
        /// the other two shows Recruitment and Paralysis.
        /// </summary>
        public string AtmosphericAnaysisResearchId;
        public string RecruitmentResearchId;
        public string AlienCaptureResearchId;

        /// <summary>
        /// When the vehicle bay starts repairing, H_FacilityRepairing is shown, and when it becomes
        /// functioning, ManticoreNavigation is shown. The mutation lab and containment facilities
        /// show Mutations and AlienCapture once functioning.
        /// </summary>
        public PhoenixFacilityDef VehicleBayFacilityDef;
        public PhoenixFacilityDef MutationLabFacilityDef;
        public PhoenixFacilityDef ContainmentFacilityDef;
        /// <summary>
        /// The only item the manufacturing screen offers until TutorialCompleted, and the item
        /// whose completed production shows H_ManufactureDone.
        /// </summary>
        public ItemDef ManufactureItemDef;
        /// <summary>
        /// Checked separately from TutorialEnabled, so the guide entries can be added even when the
        /// tutorial is off.
        /// </summary>
        public bool AddStepsToPhoenixpedia;
        /// <summary>
        /// When false, ShowTutorialStep does nothing and IsStepCompleted reports every step as
        /// done. CompleteTutorial clears it, and ProcessInstanceData restores it from a save.
        /// </summary>
        public bool TutorialEnabled { get; set; }

        /// <summary>
        /// Builds a new array on every read; on a new game these facilities seed the list that gets
        /// the head-start repair.
        /// </summary>
        public IEnumerable<PhoenixFacilityDef> TutorialFacilities => new[]
        {
            VehicleBayFacilityDef
        };

        public event GeoscapeTutorialStepHandler OnShowTutorialStep;
        public event GeoscapeTutorialStepHandler OnTutorialStepCompleted;

        /// <summary>
        /// A step enters _shownSteps once; ShowTutorialStep refuses any step already here, so each
        /// step shows at most once until the sets are replaced by loading or CompleteTutorial.
        /// </summary>
        private HashSet<GeoscapeTutorialStepType> _shownSteps = new HashSet<GeoscapeTutorialStepType>();
        private HashSet<GeoscapeTutorialStepType> _completedSteps = new HashSet<GeoscapeTutorialStepType>();

        /// <summary>
        /// Step data looked up by type with the first match winning. ValidateObject logs an error
        /// unless each enum value appears exactly once.
        /// </summary>
        public List<GeoscapeTutorialStep> TutorialSteps = new List<GeoscapeTutorialStep>();

        /// <summary>
        /// Each identity renames one starting soldier whose main specialization class tag is among
        /// the identity's tags.
        /// </summary>
        public TacCharacterDef[] ReplaceSoldierIdentities;

        public GeoPhoenixBaseTemplate StartingBaseTemplate;

        private GeoLevelController _level;
        private GeoPhoenixBase _pxBase;
        private GeoSite _scavengingSite;
        /// <summary>
        /// Set only by ProcessInstanceData. It selects the load branch in
        /// OnAfterFactionsLevelStart, which skips the new-game world freeze and resource reset.
        /// </summary>
        private bool _loadedSaveGame;
        private bool _unsupportedSaveGameTutorial;

        /// <summary>
        /// Whitelist of research IDs visible in the research screen until TutorialCompleted removes
        /// the filter.
        /// </summary>
        private List<string> _showOnlyResearches;

        private TimeUnit _showDiplomacyAfter = TimeUnit.Zero;
        private TimeUnit _showHavenAfter = TimeUnit.Zero;

        /// <summary>
        /// Section button that should blink. UpdateHighlightController reapplies it after each
        /// view-state change, because it first clears every blinker.
        /// </summary>
        private GeoscapeSectionController _highlightController;
        /// <summary>
        /// These flags remember which highlights were requested, so the matching Update methods can
        /// restore them when the view or pause state changes.
        /// </summary>
        private bool _highlightTime;
        private bool _highlightEquipment;
        private bool _highlightTraining;
        private bool _highlightScan;
        private bool _filterObjectives;
        /// <summary>
        /// Ability types hidden from the action bar and site menu. Matching is by exact runtime
        /// type, so a subclass of a listed type is not hidden. Unlock steps remove entries, and
        /// TutorialCompleted empties the list.
        /// </summary>
        private List<Type> _hideVehicleAbilities = new List<Type>();
        /// <summary>
        /// The faction's buildable facilities as they were at level start. The faction list is kept
        /// empty during the tutorial and refilled from this list by
        /// RestoreBaseStandartFunctionality.
        /// </summary>
        private List<PhoenixFacilityDef> _actualBuildFacilities = new List<PhoenixFacilityDef>();

        /// <summary>
        /// Percentage of the repair treated as already done when a tutorial facility starts
        /// repairing. With 90, the repair is restarted with a remainder of 1 - 0.9 = 0.1. With 0,
        /// the repair is not touched.
        /// </summary>
        [Range(0, 100)]
        public int TutorialFacilitiesManufactureInitialCompletion = 90;

        /// <summary>
        /// Each def is removed the first time its facility enters Repairing, so the boost applies
        /// once per def even if the facility is repaired again.
        /// </summary>
        private List<PhoenixFacilityDef> _fastManufactureFacilities = new List<PhoenixFacilityDef>();

        /// <summary>
        /// Needs a GeoLevelController on the same GameObject, because every other method reads
        /// _level. The whitelist copies the research ID as it stands now, so a later change to the
        /// field has no effect.
        /// </summary>
        public void Init()
        {
            _level = GetComponent<GeoLevelController>();

            _showOnlyResearches = new List<string>()
            {
                AtmosphericAnaysisResearchId
            };
        }

        public void OnAfterFactionsLevelStart()
        {
            // Guide entries are added whether or not the tutorial is enabled.
            if (AddStepsToPhoenixpedia)
            {
                AddGuideToPhoenixpedia();
            }

            if (TutorialEnabled)
            {
                var phoenixFaction = _level.PhoenixFaction;
                phoenixFaction.VehicleArrived += PhoenixFaction_VehicleArrived;
                phoenixFaction.ScannerAdded += PhoenixFaction_ScannerAdded;
                phoenixFaction.GameTags.Changed += GameTags_Changed;
                _level.Map.SiteMissionEnded += Map_SiteMissionEnded;

                // The base is the first faction site, if it carries a GeoPhoenixBase. If there is
                // none, facility events are never wired, and SetupTutorialWorld, which
                // dereferences _pxBase, cannot run.
                _pxBase = phoenixFaction.Sites.FirstOrDefault()?.GetComponent<GeoPhoenixBase>();
                if (_pxBase != null)
                {
                    _pxBase.OnFacilityStateChanged += PxBase_OnFacilityStateChanged;
                }

                var research = phoenixFaction.Research;
                if (research != null)
                {
                    research.OnResearchStarted += Research_OnResearchStarted;
                    research.OnResearchCompleted += Research_OnResearchCompleted;
                }

                if (phoenixFaction.Manufacture is ItemManufacturing manufacturing)
                {
                    manufacturing.OnItemCompleted += Manufacture_OnItemCompleted;
                }

                var viewController = _level.View;
                viewController.OnShowViewState += View_OnShowViewState;

                var timeModule = viewController.GeoscapeModules.TimeControlModule;
                timeModule.OnTimePauseChangeRequested += TimeControlModule_OnTimePauseChangeRequested;
                // Buildable facilities are moved aside on both new and loaded games. Together with
                // CanBuildFacilities = false, this keeps the base from offering any builds until
                // the tutorial ends.
                _actualBuildFacilities.AddRange(_level.PhoenixFaction.AvailableFacilities);
                _level.PhoenixFaction.AvailableFacilities.Clear();

                // New game only: world activity, events and rival research are frozen here and
                // released again by the TutorialCompleted step or by CompleteTutorial.
                if (!_loadedSaveGame)
                {
                    _level.AlienFaction.StopAlienActivity();
                    _level.AlienFaction.StopMist();

                    _level.EventSystem.SuppressEvents = true;

                    _fastManufactureFacilities.Clear();
                    _fastManufactureFacilities.AddRange(TutorialFacilities);


                    if (!TutorialStartingResources.IsEmpty)
                    {
                        _level.PhoenixFaction.Wallet.Clear(OperationReason.None);
                        _level.PhoenixFaction.Wallet.Apply(TutorialStartingResources, OperationReason.Gift);
                    }

                    SetFactionResearchPaused(true);
                    InitSquad();
                }
                else if (_unsupportedSaveGameTutorial)
                {
                    CompleteTutorial();
                    return;
                }

                // Locks the UI to its starting state, then replays each shown step's unlock, so a
                // loaded game's UI matches its progress. On a new game the set is empty and
                // nothing is replayed.
                SetupInitialUI();
                foreach (var step in _shownSteps)
                {
                    UnlockUIForStep(step);
                }
            }
        }

        /// <summary>
        /// Ends the tutorial at once. It releases the new-game freezes, marks every defined step
        /// shown and completed while applying its UI unlock, removes tutorial objectives,
        /// unsubscribes handlers, reveals the scavenging site and finishes the vehicle bay. When
        /// the tutorial is already off it returns at once, so a second call does nothing.
        /// </summary>
        public void CompleteTutorial()
        {
            if (!TutorialEnabled)
            {
                return;
            }

            _fastManufactureFacilities.Clear();

            _level.AlienFaction.StartMist();
            _level.AlienFaction.StartAlienActivity();
            _level.EventSystem.SuppressEvents = false;

            SetFactionResearchPaused(false);

            // The sets are rebuilt only from TutorialSteps, so step types with no data entry end
            // up neither shown nor completed. The TutorialCompleted unlock in this loop is the
            // case that clears every filter and restores building.
            _completedSteps.Clear();
            _shownSteps.Clear();
            foreach (var step in TutorialSteps)
            {
                UnlockUIForStep(step.StepType);
                _shownSteps.Add(step.StepType);
                _completedSteps.Add(step.StepType);
            }

            var phFaction = _level.PhoenixFaction;

            // The objectives are copied to an array first, because RemoveObjective changes the
            // collection being enumerated.
            foreach (var tutorialObjective in phFaction.Objectives.OfType<TutorialFactionObjective>().ToArray())
            {
                phFaction.RemoveObjective(tutorialObjective);
            }

            UnwireInitialTutorialSteps();
            UnwireUnlinkedTutorialSteps();

            if (_scavengingSite != null)
            {
                _scavengingSite.SetVisible(_level.PhoenixFaction, true);
            }

            if (_pxBase != null)
            {
                var vehicleBay = _pxBase.Layout.Facilities.FirstOrDefault(f => f.Def == VehicleBayFacilityDef);
                vehicleBay?.CompleteFacility();
            }

            TutorialEnabled = false;

            // Only these two blinkers are reset here, while SetHighlightedController's state stays
            // as it is.
            var sectionBar = _level.View.GeoscapeModules.GeoSectionBarModule;
            sectionBar.ManufacturingButton.SetBlinker(false);
            sectionBar.RosterButton.SetBlinker(false);
        }

        /// <summary>
        /// Each identity goes to the first remaining soldier whose main specialization class tag is
        /// in that identity's tags, and that soldier is then removed from the candidates. With two
        /// identities carrying the same class tag, two different soldiers are renamed. An identity
        /// with no match logs an error and is skipped, and soldiers without Progression never
        /// match.
        /// </summary>
        private void InitSquad()
        {
            var squadMembers = _level.PhoenixFaction.Soldiers.ToList();
            foreach (var identity in ReplaceSoldierIdentities)
            {
                var soldier = squadMembers.FirstOrDefault(s => s.Progression != null && s.Progression.MainSpecDef.ClassTag is GameTagDef gameTag && identity.Data.GameTags.Contains(gameTag));
                if (soldier == null)
                {
                    Debug.LogError($"No proper soldier found to apply customization from tutorial soldier {identity}");
                    continue;
                }

                soldier.Identity.Init(identity.Data.GetName(), identity.Data.GameTags);

                squadMembers.Remove(soldier);
            }
        }

        /// <summary>
        /// Removes the handlers that drive the main objective chain, mirroring the subscriptions in
        /// OnAfterFactionsLevelStart; called only from CompleteTutorial.
        /// </summary>
        private void UnwireInitialTutorialSteps()
        {
            _level.PhoenixFaction.VehicleArrived -= PhoenixFaction_VehicleArrived;
            _level.Map.SiteMissionEnded -= Map_SiteMissionEnded;

            var research = _level.PhoenixFaction.Research;
            if (research != null)
            {
                research.OnResearchStarted -= Research_OnResearchStarted;
            }

            _level.PhoenixFaction.ScannerAdded -= PhoenixFaction_ScannerAdded;

            if (_level.PhoenixFaction.Manufacture is ItemManufacturing manufacturing)
            {
                manufacturing.OnItemCompleted -= Manufacture_OnItemCompleted;
            }

            var timeModule = _level.View.GeoscapeModules.TimeControlModule;
            timeModule.OnTimePauseChangeRequested -= TimeControlModule_OnTimePauseChangeRequested;

            var viewController = _level.View;
            viewController.OnShowViewState -= View_OnShowViewState;
        }

        /// <summary>
        /// Removes the handlers for facility changes, research completion and faction tags, which
        /// show steps outside the main chain such as Mutations, Recruitment and SDI.
        /// </summary>
        private void UnwireUnlinkedTutorialSteps()
        {
            if (_pxBase != null)
            {
                _pxBase.OnFacilityStateChanged -= PxBase_OnFacilityStateChanged;
            }

            var research = _level.PhoenixFaction.Research;
            if (research != null)
            {
                research.OnResearchCompleted -= Research_OnResearchCompleted;
            }

            _level.PhoenixFaction.GameTags.Changed -= GameTags_Changed;
        }

        /// <summary>
        /// Only factions other than the Phoenix faction are paused or resumed, and factions without
        /// a research component are skipped.
        /// </summary>
        private void SetFactionResearchPaused(bool paused)
        {
            foreach (var faction in _level.Factions)
            {
                var research = faction.Research;
                if (research != null && faction != _level.PhoenixFaction)
                {
                    research.Paused = paused;
                }
            }
        }

        /// <summary>
        /// Gives the faction the vehicle bay's repair cost, so the first tutorial repair is
        /// affordable. Nothing is given if there is no base, no bay or no cost.
        /// </summary>
        private void SetStaringResources()
        {
            if (_pxBase == null)
            {
                return;
            }

            var vehicleBay = _pxBase.Layout.Facilities.FirstOrDefault(f => f.Def == VehicleBayFacilityDef);
            var cost = vehicleBay?.GetRepairCost();

            if (cost != null)
            {
                _level.PhoenixFaction.Wallet.Give(cost, OperationReason.Cheat);
            }
        }

        /// <summary>
        /// Adds each UI step, meaning any step below 1000, as a Guide entry with its text and
        /// images, passing the step itself as the entry's source.
        /// </summary>
        private void AddGuideToPhoenixpedia()
        {
            foreach (var step in TutorialSteps)
            {
                if ((int)step.StepType >= NonUITutorialStep)
                {
                    continue;
                }

                _level.Phoenixpedia.AddEntry(PhoenixpediaCategoryType.Guide, new PhoenixpediaEntry
                {
                    Description = step.Description,
                    Title = step.Title,
                    DetailsImage = step.PhoenixpediaImage,
                    LocalizedDetailsImage = step.LocalizedPhoenixpediaImage
                }, step);
            }
        }

        /// <summary>
        /// Clears all section blinkers, then blinks the highlighted button only while its tab is
        /// not the selected one. The blink stops while the player is on that section and returns
        /// once they leave.
        /// </summary>
        private void UpdateHighlightController()
        {
            foreach (var seciton in _level.View.GeoscapeModules.GeoSectionBarModule.Buttons)
            {
                seciton.SetBlinker(false);
            }

            if (_highlightController != null && _highlightController.Button != _highlightController.Button.TabbingControl.SelectedButton)
            {
                _highlightController.SetBlinker(true);
            }
        }

        /// <summary>
        /// Returns early when the controller is unchanged. Passing null leaves every section
        /// blinker off.
        /// </summary>
        private void SetHighlightedController(GeoscapeSectionController controller)
        {
            if (_highlightController == controller)
            {
                return;
            }

            _highlightController = controller;
            UpdateHighlightController();
        }

        private void SetTimeHighlight(bool highlight)
        {
            _highlightTime = highlight;
            UpdateTimeHighlight();
        }

        /// <summary>
        /// The play-button highlight shows only when requested and while the game is paused. It is
        /// rechecked on each pause-change request.
        /// </summary>
        private void UpdateTimeHighlight()
        {
            if (_highlightTime == false)
            {
                _level.View.GeoscapeModules.TimeControlModule.PlayHighlight.SetActive(false);
                return;
            }

            _level.View.GeoscapeModules.TimeControlModule.PlayHighlight.SetActive(_level.Timing.Paused);
        }

        private void SetEquipmentHighlight(bool highlight)
        {
            _highlightEquipment = highlight;
            UpdateEquipmentHighlight();
        }

        /// <summary>
        /// SetActive is called only when the active state actually differs from the requested one.
        /// </summary>
        private void UpdateEquipmentHighlight()
        {
            if (_level.View.CommonModules.ActorCycleModule.EquipmentHighlight.activeSelf != _highlightEquipment)
            {
                _level.View.CommonModules.ActorCycleModule.EquipmentHighlight.SetActive(_highlightEquipment);
            }
        }

        private void SetTrainingHighlight(bool highlight)
        {
            _highlightTraining = highlight;
            UpdateTrainingHighlight();
        }

        private void UpdateTrainingHighlight()
        {
            if (_level.View.CommonModules.ActorCycleModule.TrainingHighlight.activeSelf != _highlightTraining)
            {
                _level.View.CommonModules.ActorCycleModule.TrainingHighlight.SetActive(_highlightTraining);
            }
        }

        private void SetScanHighlight(bool highlight)
        {
            _highlightScan = highlight;
            UpdateScanHighlight();
        }

        /// <summary>
        /// Highlights the scan ability of the faction's first vehicle. First() needs at least one
        /// vehicle, so this assumes the faction owns one when AreaScan unlocks.
        /// </summary>
        private void UpdateScanHighlight()
        {
            if (_highlightScan)
            {
                _level.View.GeoscapeModules.ActionsBarModule.HighlightAbility = _level.PhoenixFaction.Vehicles.First().GetAbility<ScanAbility>();
                return;
            }

            _level.View.GeoscapeModules.ActionsBarModule.HighlightAbility = null;
        }

        /// <summary>
        /// Puts the UI into the tutorial's opening state. Only the Geoscape tab is enabled;
        /// vehicles, time controls, action bars, resource readouts and building are hidden or
        /// disabled; and filters limit abilities, research, manufacturing and objectives. Each
        /// later UnlockUIForStep case reverses one part of this.
        /// </summary>
        private void SetupInitialUI()
        {
            if (_pxBase != null)
            {
                foreach (var vehicle in _pxBase.VehiclesAtBase)
                {
                    vehicle.IsVisible = false;
                }
            }

            _level.View.SkipnDeployemntScreen = true;

            SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.GeoscapeButton, true);
            SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.PhoenixBasesButton, false);
            SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.RosterButton, false);
            SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.ResearchButton, false);
            SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.ManufacturingButton, false);
            SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.DiplomacyButton, false);
            SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.PhoenixpediaButton, false);

            _level.View.GeoscapeModules.TimeControlModule.SetVisible(false);
            _level.View.GeoscapeModules.VehicleSelectionModule.VehiclePanelRoot.SetActive(false);
            _level.View.GeoscapeModules.VehicleSelectionModule.CrewSelectionEnabled = false;
            _level.View.GeoscapeModules.ActionsBarModule.VehicleActionsBarRoot.SetActive(false);
            _level.View.GeoscapeModules.SiteContextualMenuModule.AbilityFilter = FilterGeoAbility;
            _level.View.GeoscapeModules.ActionsBarModule.AbilityFilter = FilterGeoAbility;

            _level.View.GeoscapeModules.ResearchModule.ResearchFilter = FilterResearch;
            _level.View.CommonModules.SoldierEquipModule.ManufactureEnabled = false;
            _level.View.GeoscapeModules.ManufacturingModule.ScrapModeButton.gameObject.SetActive(false);

            // Progress button children stay hidden until the Equipment step reactivates them.
            _level.View.CommonModules.ActorCycleModule.ProgressButton.transform.GetChildren().ForEach(g => g.gameObject.SetActive(false));

            _level.View.GeoscapeModules.ResourcesModule.ResearchRoot.SetActive(false);
            _level.View.GeoscapeModules.ResourcesModule.ProductionRoot.SetActive(false);

            _level.View.GeoscapeModules.BaseLayoutModule.HighlightRepair = true;
            _level.View.GeoscapeModules.BaseLayoutModule.CanBuildFacilities = false;
            _level.View.GeoscapeModules.BaseLayoutModule.InfoPopup.CanDemolish = false;

            _level.View.GeoscapeModules.ManufacturingModule.OverrideFilter = def => def == ManufactureItemDef;

            // EnterBase is unhidden at Geoscape, LaunchMission at Exploration and Scan at
            // AreaScan. EmergencyRepair stays hidden until TutorialCompleted clears the list.
            _hideVehicleAbilities.Add(typeof(ScanAbility));
            _hideVehicleAbilities.Add(typeof(EnterBaseAbility));
            _hideVehicleAbilities.Add(typeof(LaunchMissionAbility));
            _hideVehicleAbilities.Add(typeof(EmergencyRepairAbility));

            SetObjectivesFilter(true);
        }

        /// <summary>
        /// No-op when the state is unchanged. When on, only TutorialFactionObjective entries are
        /// listed. A vehicle-selected view is refreshed immediately so it picks up the new filter.
        /// </summary>
        private void SetObjectivesFilter(bool enabled)
        {
            if (enabled == _filterObjectives)
            {
                return;
            }

            _filterObjectives = enabled;

            var objModule = _level.View.GeoscapeModules.ObjectivesModule;
            if (_filterObjectives)
            {
                objModule.SetObjectiveFilter(FilterObjectives);
            }
            else
            {
                objModule.SetObjectiveFilter(null);
            }

            if (_level.View.CurrentViewState is UIStateVehicleSelected vehicleState)
            {
                vehicleState.ForceRefreshObjectives();
            }
        }

        private bool FilterObjectives(GeoFactionObjective objective)
        {
            return objective is TutorialFactionObjective;
        }

        /// <summary>
        /// Returns false, which hides the ability, when its exact runtime type is in
        /// _hideVehicleAbilities.
        /// </summary>
        private bool FilterGeoAbility(GeoAbility ability)
        {
            var realAbilityType = ability.GetType();
            return !_hideVehicleAbilities.Contains(realAbilityType);
        }

        private bool FilterResearch(ResearchElement research)
        {
            return _showOnlyResearches.Contains(research.ResearchID);
        }

        /// <summary>
        /// Reverses the build lock: re-enables building and demolishing and refills the faction's
        /// facility list from the copy taken at level start.
        /// </summary>
        private void RestoreBaseStandartFunctionality()
        {
            _level.View.GeoscapeModules.BaseLayoutModule.CanBuildFacilities = true;
            _level.View.GeoscapeModules.BaseLayoutModule.InfoPopup.CanDemolish = true;

            _level.PhoenixFaction.AvailableFacilities.Clear();
            _level.PhoenixFaction.AvailableFacilities.AddRange(_actualBuildFacilities);
        }

        private void SetTabState(GeoscapeSectionController tabButton, bool enabled)
        {
            tabButton.SetState(enabled);
        }

        /// <summary>
        /// Sets up the world on a new tutorial game. It applies the base template, hides other
        /// sites, picks and hides a scavenging site, and funds the vehicle bay repair. It reads
        /// _pxBase without a null check, so OnAfterFactionsLevelStart must have found a base first.
        /// </summary>
        public void SetupTutorialWorld()
        {
            if (!TutorialEnabled)
            {
                return;
            }

            var sitePhx = _pxBase.Site;
            var pxbase = sitePhx.GetComponent<GeoPhoenixBase>();

            pxbase.InitWithTemplate(StartingBaseTemplate);

            foreach (var site in _level.Map.ActiveSites)
            {
                // Hides every visible, functioning site except bases the Phoenix faction owns. A
                // visible haven is hidden, an owned Phoenix base stays visible, and a Phoenix-type
                // base owned by someone else is hidden.
                if ((site.Type != GeoSiteType.PhoenixBase || !_level.PhoenixFaction.Sites.Contains(site)) && site.State == GeoSiteState.Functioning && site.GetVisible(_level.PhoenixFaction))
                {
                    site.SetVisible(_level.PhoenixFaction, false);
                }
            }

            // A lazy query sorted nearest first; it is enumerated again by each lookup below.
            var scavengingSites = _level.Map.SitesByType[GeoSiteType.Scavenging].Where(s => s.IsActiveSite).OrderBy(s => GeoMap.Distance(sitePhx, s));

            var phoenixVehicle = sitePhx.Vehicles.FirstOrDefault();
            if (phoenixVehicle != null)
            {
                // Prefers the nearest site both within the vehicle's remaining range and outside
                // the mist. With range 1000, a site at 800 outside the mist is chosen over one at
                // 500 inside it.
                _scavengingSite = scavengingSites.Where(s => GeoMap.Distance(sitePhx, s) < phoenixVehicle.RangeRemaining && !s.IsInMist).FirstOrDefault();
            }

            // With no vehicle or no qualifying site, the nearest active scavenging site is used
            // regardless of range or mist.
            if (_scavengingSite == null)
            {
                _scavengingSite = scavengingSites.FirstOrDefault();
            }
            // The site stays hidden until the ManticoreNavigation step completes and reveals it
            // along with the Exploration objective.
            if (_scavengingSite != null)
            {
                _scavengingSite.SetVisible(_level.PhoenixFaction, false);
            }
            SetStaringResources();
        }

        /// <summary>
        /// Logs one error per duplicate entry, so a step declared three times logs three errors. It
        /// also logs each enum value that has no data at all.
        /// </summary>
        public void ValidateObject()
        {
            var definedSteps = TutorialSteps;
            foreach (var step in definedSteps)
            {
                var stepCount = definedSteps.Count(s => s.StepType == step.StepType);
                if (stepCount > 1)
                {
                    Diag.LogError($"Geoscape tutorial step {step.StepType} has been declared {stepCount} times, instead of once!");
                }
            }

            foreach (GeoscapeTutorialStepType step in Enum.GetValues(typeof(GeoscapeTutorialStepType)))
            {
                if (!definedSteps.Any(s => s.StepType == step))
                {
                    Diag.LogError($"Geoscape tutorial is missing data for step '{step}'!");
                }
            }
        }

        /// <summary>
        /// Reports every step as complete when the tutorial is off, so handlers gated on completion
        /// act as if the chain has finished.
        /// </summary>
        public bool IsStepCompleted(GeoscapeTutorialStepType stepType)
        {
            if (!TutorialEnabled)
            {
                return true;
            }

            return _completedSteps.Contains(stepType);
        }

        /// <summary>
        /// Returns false when the tutorial is off or the step was shown before. Otherwise it
        /// returns true after showing the step. A UI step is announced through OnShowTutorialStep
        /// and stays incomplete until CompleteStep is called. A step at or above 1000, or one with
        /// no data, is completed in the same call.
        /// </summary>
        public bool ShowTutorialStep(GeoscapeTutorialStepType stepType, int priority = 0)
        {
            if (!TutorialEnabled)
            {
                return false;
            }

            if (_shownSteps.Contains(stepType))
            {
                return false;
            }

            var tutorialStep = TutorialSteps.FirstOrDefault(s => s.StepType == stepType);

            Debug.Log($"Show tutorial step '{stepType}'", this);

            // The step is marked shown before any event or completion, so a nested request for the
            // same step returns false.
            _shownSteps.Add(stepType);
            UnlockUIForStep(stepType);

            if(tutorialStep != null && (int)tutorialStep.StepType < NonUITutorialStep)
                OnShowTutorialStep?.Invoke(tutorialStep, priority);
            else    
                CompleteStep(stepType);

            return true;
        }

        /// <summary>
        /// Records completion, creates the next objective in the chain, then raises
        /// OnTutorialStepCompleted if the step has data. Completing a step twice logs an error but
        /// still processes it and raises the event again.
        /// </summary>
        public void CompleteStep(GeoscapeTutorialStepType stepType)
        {
            if (!_completedSteps.Contains(stepType))
            {
                _completedSteps.Add(stepType);
            }
            else
            {
                Debug.LogError($"Tried to complete tutorial step '{stepType}', which is already completed!", this);
            }

            var tutorialStep = TutorialSteps.FirstOrDefault(s => s.StepType == stepType);

            Debug.Log($"Completed tutorial step '{stepType}'", this);

            ProcessCompletedTutorialStep(stepType);

            if(tutorialStep != null)
                OnTutorialStepCompleted?.Invoke(tutorialStep, 0);
        }

        private bool HasTutorialObjective(GeoscapeTutorialStepType type)
        {
            return _level.PhoenixFaction.Objectives.OfType<TutorialFactionObjective>().Any(obj => obj.CompleteStep == type);
        }

        /// <summary>
        /// Maps each completed main step to the objective for the next one. For example, completing
        /// Exploration adds a MissionRewardsFatigue objective attached to the scavenging site.
        /// Steps without a case, such as the H_ hints and SDI, add nothing.
        /// </summary>
        private void ProcessCompletedTutorialStep(GeoscapeTutorialStepType step)
        {
            switch (step)
            {
                case GeoscapeTutorialStepType.Geoscape:
                    CreateObjective(GeoscapeTutorialStepType.PhoenixBase);
                    break;
                case GeoscapeTutorialStepType.PhoenixBase:
                    CreateObjective(GeoscapeTutorialStepType.ManticoreNavigation);
                    break;
                case GeoscapeTutorialStepType.ManticoreNavigation:
                    // The objective is added even when no scavenging site was found, in which case
                    // its actor is null.
                    CreateObjective(GeoscapeTutorialStepType.Exploration, _scavengingSite);
                    if (_scavengingSite != null)
                    {
                        _scavengingSite.SetVisible(_level.PhoenixFaction, true);
                    }

                    break;
                case GeoscapeTutorialStepType.Exploration:
                    CreateObjective(GeoscapeTutorialStepType.MissionRewardsFatigue, _scavengingSite);
                    break;
                case GeoscapeTutorialStepType.MissionRewardsFatigue:
                    CreateObjective(GeoscapeTutorialStepType.Personnel, _pxBase.Site);
                    break;
                case GeoscapeTutorialStepType.Personnel:
                    CreateObjective(GeoscapeTutorialStepType.Equipment);
                    break;
                case GeoscapeTutorialStepType.Equipment:
                    CreateObjective(GeoscapeTutorialStepType.Training);
                    break;
                case GeoscapeTutorialStepType.Training:
                    CreateObjective(GeoscapeTutorialStepType.Research);
                    break;
                case GeoscapeTutorialStepType.Research:
                    CreateObjective(GeoscapeTutorialStepType.Mist);
                    break;
                case GeoscapeTutorialStepType.Mist:
                    CreateObjective(GeoscapeTutorialStepType.Manufacturing);
                    break;
                case GeoscapeTutorialStepType.Manufacturing:
                    CreateObjective(GeoscapeTutorialStepType.AreaScan);
                    break;
                case GeoscapeTutorialStepType.AreaScan:
                    CreateObjective(GeoscapeTutorialStepType.TutorialCompleted);
                    break;
                // Releases the new-game freezes and records achievement progress. Unlike
                // CompleteTutorial, it leaves TutorialEnabled set and the handlers subscribed.
                case GeoscapeTutorialStepType.TutorialCompleted:
                    _level.AlienFaction.StartMist();
                    _level.AlienFaction.StartAlienActivity();
                    _level.EventSystem.SuppressEvents = false;
                    SetFactionResearchPaused(false);
                    _level.AchievmentTracker.CompleteTutorialProgress();
                    break;
            }
        }

        /// <summary>
        /// Runs when a step is shown, not when it completes. It is also replayed for saved steps on
        /// load and for every step in CompleteTutorial. Each case lifts part of the opening lock or
        /// moves a highlight.
        /// </summary>
        private void UnlockUIForStep(GeoscapeTutorialStepType step)
        {
            switch (step)
            {
                case GeoscapeTutorialStepType.Geoscape:
                    _level.View.GeoscapeModules.ObjectivesModule.ObjectivesHeader.SetActive(true);
                    SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.PhoenixBasesButton, true);
                    _hideVehicleAbilities.Remove(typeof(EnterBaseAbility));
                    SetHighlightedController(_level.View.GeoscapeModules.GeoSectionBarModule.PhoenixBasesButton);
                    break;
                // Steps prefixed H_ only move highlights, for example pointing back to the
                // Geoscape tab and the play button while a repair runs.
                case GeoscapeTutorialStepType.H_FacilityRepairing:
                    SetHighlightedController(_level.View.GeoscapeModules.GeoSectionBarModule.GeoscapeButton);
                    _level.View.GeoscapeModules.TimeControlModule.SetVisible(true);
                    SetTimeHighlight(true);
                    break;
                case GeoscapeTutorialStepType.ManticoreNavigation:
                    SetTimeHighlight(false);
                    _level.View.GeoscapeModules.BaseLayoutModule.HighlightRepair = false;
                    foreach (var vehicle in _level.PhoenixFaction.Vehicles)
                    {
                        vehicle.IsVisible = true;
                    }

                    _level.View.GeoscapeModules.VehicleSelectionModule.VehiclePanelRoot.SetActive(true);
                    _level.View.GeoscapeModules.ActionsBarModule.VehicleActionsBarRoot.SetActive(true);
                    break;
                case GeoscapeTutorialStepType.Exploration:
                    _hideVehicleAbilities.Remove(typeof(LaunchMissionAbility));
                    break;
                case GeoscapeTutorialStepType.Personnel:
                    SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.RosterButton, true);
                    _level.View.GeoscapeModules.VehicleSelectionModule.CrewSelectionEnabled = true;
                    // From the Personnel step on, the deployment screen is no longer skipped.
                    _level.View.SkipnDeployemntScreen = false;
                    SetHighlightedController(_level.View.GeoscapeModules.GeoSectionBarModule.RosterButton);
                    SetEquipmentHighlight(true);
                    break;
                case GeoscapeTutorialStepType.Equipment:
                    _level.View.CommonModules.ActorCycleModule.ProgressButton.transform.GetChildren().ForEach(g => g.gameObject.SetActive(true));
                    SetEquipmentHighlight(false);
                    SetTrainingHighlight(true);
                    break;
                case GeoscapeTutorialStepType.Training:
                    SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.ResearchButton, true);
                    SetHighlightedController(_level.View.GeoscapeModules.GeoSectionBarModule.ResearchButton);
                    SetTrainingHighlight(false);
                    break;
                case GeoscapeTutorialStepType.Research:
                    _level.View.GeoscapeModules.ResourcesModule.ResearchRoot.SetActive(true);
                    break;
                case GeoscapeTutorialStepType.H_ResearchStarted:
                    SetHighlightedController(_level.View.GeoscapeModules.GeoSectionBarModule.GeoscapeButton);
                    SetTimeHighlight(true);
                    break;
                case GeoscapeTutorialStepType.Mist:
                    SetTimeHighlight(false);
                    // The research tab closes again at Mist and reopens only at TutorialCompleted.
                    SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.ResearchButton, false);
                    SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.ManufacturingButton, true);
                    SetHighlightedController(_level.View.GeoscapeModules.GeoSectionBarModule.ManufacturingButton);
                    break;
                case GeoscapeTutorialStepType.Manufacturing:
                    _level.View.CommonModules.SoldierEquipModule.ManufactureEnabled = true;
                    _level.View.GeoscapeModules.ResourcesModule.ProductionRoot.SetActive(true);
                    break;
                case GeoscapeTutorialStepType.H_ManufactureDone:
                    SetHighlightedController(_level.View.GeoscapeModules.GeoSectionBarModule.GeoscapeButton);
                    break;
                case GeoscapeTutorialStepType.AreaScan:
                    _hideVehicleAbilities.Remove(typeof(ScanAbility));
                    SetScanHighlight(true);
                    break;
                case GeoscapeTutorialStepType.H_ScanStarted:
                    SetScanHighlight(false);
                    break;
                // Removes every filter and limit installed by SetupInitialUI, including the
                // objectives filter and the build lock.
                case GeoscapeTutorialStepType.TutorialCompleted:
                    SetScanHighlight(false);
                    SetHighlightedController(null);            // no highlights at the end of tutorial
                    SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.ResearchButton, true);
                    SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.DiplomacyButton, true);
                    SetTabState(_level.View.GeoscapeModules.GeoSectionBarModule.PhoenixpediaButton, true);

                    _level.View.GeoscapeModules.ResearchModule.ResearchFilter = null;
                    _level.View.GeoscapeModules.ActionsBarModule.AbilityFilter = null;
                    _level.View.GeoscapeModules.SiteContextualMenuModule.AbilityFilter = null;
                    _level.View.GeoscapeModules.ManufacturingModule.OverrideFilter = null;
                    _level.View.GeoscapeModules.ManufacturingModule.ScrapModeButton.gameObject.SetActive(true);
                    _hideVehicleAbilities.Clear();
                    RestoreBaseStandartFunctionality();
                    SetObjectivesFilter(false);
                    break;
            }
        }

        /// <summary>
        /// Skips steps already completed, for example one the player triggered before its objective
        /// existed. The title comes from the step data, or is null when there is no entry.
        /// </summary>
        private void CreateObjective(GeoscapeTutorialStepType forStep, GeoActor actor = null)
        {
            if (_completedSteps.Contains(forStep))
            {
                return;
            }

            var stepData = TutorialSteps.FirstOrDefault(s => s.StepType == forStep);
            _level.PhoenixFaction.AddObjective(new TutorialFactionObjective(_level.PhoenixFaction, forStep, actor)
            {
                Title = stepData?.ObjectiveTitle
            });
        }

        /// <summary>
        /// Can fire on any tag change; ShowTutorialStep ignores repeats, so SDI shows only the
        /// first time visibility is unlocked.
        /// </summary>
        private void GameTags_Changed()
        {
            if (_level.PhoenixFaction.SDIVisibilityUnlocked)
            {
                ShowTutorialStep(GeoscapeTutorialStepType.SDI);
            }
        }

        #region WorldEvents

        /// <summary>
        /// Arriving at the scavenging site shows Exploration. Arriving at any Phoenix base after
        /// MissionRewardsFatigue is done shows Personnel.
        /// </summary>
        private void PhoenixFaction_VehicleArrived(GeoFaction controller, GeoVehicle vehicle, bool justPassing)
        {
            if (vehicle.CurrentSite == _scavengingSite)
            {
                ShowTutorialStep(GeoscapeTutorialStepType.Exploration);
            }

            if (vehicle.CurrentSite.Type == GeoSiteType.PhoenixBase && IsStepCompleted(GeoscapeTutorialStepType.MissionRewardsFatigue))
            {
                ShowTutorialStep(GeoscapeTutorialStepType.Personnel);
            }
        }

        /// <summary>
        /// Until TutorialCompleted is complete, each new scanner shows H_ScanStarted and is
        /// watched, so the first site it reveals finishes the tutorial.
        /// </summary>
        private void PhoenixFaction_ScannerAdded(GeoFaction controller, GeoScanner scanner)
        {
            if (!IsStepCompleted(GeoscapeTutorialStepType.TutorialCompleted))
            {
                ShowTutorialStep(GeoscapeTutorialStepType.H_ScanStarted);

                var scanComponent = scanner.GetComponent<GeoScanComponent>();
                scanComponent.OnSiteRevealed += GeoScanner_OnSiteRevealed;
            }
        }

        /// <summary>
        /// Later reveals do nothing once TutorialCompleted is done, or when the tutorial is off.
        /// </summary>
        private void GeoScanner_OnSiteRevealed(GeoSite site)
        {
            if (!IsStepCompleted(GeoscapeTutorialStepType.TutorialCompleted))
            {
                ShowTutorialStep(GeoscapeTutorialStepType.TutorialCompleted);
            }
        }

        /// <summary>
        /// Matches by the queue item's related item def, so only the tutorial item counts.
        /// </summary>
        private void Manufacture_OnItemCompleted(ItemManufacturing.ManufactureQueueItem item)
        {
            if (item.Item.RelatedItemDef == ManufactureItemDef)
            {
                ShowTutorialStep(GeoscapeTutorialStepType.H_ManufactureDone);
            }
        }

        /// <summary>
        /// Only the first mission ended at the scavenging site, before MissionRewardsFatigue
        /// completes, shows that step.
        /// </summary>
        private void Map_SiteMissionEnded(GeoSite site, GeoMission value)
        {
            if (site == _scavengingSite && !IsStepCompleted(GeoscapeTutorialStepType.MissionRewardsFatigue))
            {
                ShowTutorialStep(GeoscapeTutorialStepType.MissionRewardsFatigue);
            }
        }

        /// <summary>
        /// Reapplies highlights the new screen may have reset, then maps the entered screen to its
        /// step. AreaScan is shown only after H_ManufactureDone.
        /// </summary>
        private void View_OnShowViewState(GeoscapeViewState state, StateStackSwitchReason reason)
        {
            UpdateHighlightController();
            UpdateEquipmentHighlight();
            UpdateTrainingHighlight();

            if (state is UIStateEquipSoldier) ShowTutorialStep(GeoscapeTutorialStepType.Equipment);
            else if (state is UIStateCharacterProgression) ShowTutorialStep(GeoscapeTutorialStepType.Training);
            else if (state is UIStatePhoenixBaseLayout) ShowTutorialStep(GeoscapeTutorialStepType.PhoenixBase);
            else if (state is UIStateResearch) ShowTutorialStep(GeoscapeTutorialStepType.Research);
            else if (state is UIStateManufacturing) ShowTutorialStep(GeoscapeTutorialStepType.Manufacturing);
            else if (state is UIStateVehicleSelected && IsStepCompleted(GeoscapeTutorialStepType.H_ManufactureDone))
            {
                ShowTutorialStep(GeoscapeTutorialStepType.AreaScan);
            }
        }

        /// <summary>
        /// When a facility enters Repairing and its def is still in the fast list, the repair is
        /// restarted with the remaining fraction. With the default 90, that is 0.1. The def is
        /// removed even when the percentage is 0. On reaching Functioning, matching defs show their
        /// steps.
        /// </summary>
        private void PxBase_OnFacilityStateChanged(GeoPhoenixFacility facility, GeoPhoenixFacility.FacilityState prevState)
        {
            if (facility.State == GeoPhoenixFacility.FacilityState.Repairing)
            {
                if (_fastManufactureFacilities.Contains(facility.Def))
                {
                    _fastManufactureFacilities.Remove(facility.Def);
                    float completition = TutorialFacilitiesManufactureInitialCompletion / 100f;
                    if (completition > 0)
                    {
                        float remainder = 1 - completition;
                        if (facility.State == GeoPhoenixFacility.FacilityState.Repairing)
                        {
                            facility.StartRepair(remainder);
                        }
                        else
                        {
                            facility.FacilityUnderConstruction(remainder);
                        }
                    }
                }

                if (facility.Def == VehicleBayFacilityDef)
                {
                    ShowTutorialStep(GeoscapeTutorialStepType.H_FacilityRepairing);
                }
            }
            if (facility.State == GeoPhoenixFacility.FacilityState.Functioning)
            {
                if (facility.Def == VehicleBayFacilityDef)
                {
                    ShowTutorialStep(GeoscapeTutorialStepType.ManticoreNavigation);
                }

                if (facility.Def == MutationLabFacilityDef)
                {
                    ShowTutorialStep(GeoscapeTutorialStepType.Mutations);
                }

                if (facility.Def == ContainmentFacilityDef)
                {
                    ShowTutorialStep(GeoscapeTutorialStepType.AlienCapture);
                }
            }
        }

        /// <summary>
        /// Each research ID maps to one step, and the else-if chain stops at the first matching ID.
        /// </summary>
        private void Research_OnResearchCompleted(ResearchElement research)
        {
            if (research.ResearchID == AtmosphericAnaysisResearchId)
            {
                ShowTutorialStep(GeoscapeTutorialStepType.Mist);
            }
            else if (research.ResearchID == RecruitmentResearchId)
            {
                ShowTutorialStep(GeoscapeTutorialStepType.Recruitment);
            }
            else if (research.ResearchID == AlienCaptureResearchId)
            {
                ShowTutorialStep(GeoscapeTutorialStepType.Paralysis);
            }
        }

        private void Research_OnResearchStarted(ResearchElement research)
        {
            if (research.ResearchID == AtmosphericAnaysisResearchId)
            {
                ShowTutorialStep(GeoscapeTutorialStepType.H_ResearchStarted);
            }
        }

        /// <summary>
        /// The highlight depends on the paused state, so it is rechecked on each pause or resume
        /// request.
        /// </summary>
        private void TimeControlModule_OnTimePauseChangeRequested(bool pause)
        {
            UpdateTimeHighlight();
        }

        #endregion

        /// <summary>
        /// Copies the current progress into a new snapshot; the lists are filled from the sets, so
        /// later changes do not affect it.
        /// </summary>
        public InstanceData RecordInstanceData()
        {
            InstanceData instanceData = new InstanceData
            {
                Enabled = TutorialEnabled,
                ShowDiplomacyAfter = _showDiplomacyAfter,
                ScavengingSite = _scavengingSite,
                ShowHavenAfter = _showHavenAfter
            };

            instanceData.ShownSteps.AddRange(_shownSteps);
            instanceData.CompletedSteps.AddRange(_completedSteps);
            instanceData.FastManufactureFacilities.AddRange(_fastManufactureFacilities);

            return instanceData;
        }

        /// <summary>
        /// Replaces both step sets, and marks the game as loaded so OnAfterFactionsLevelStart skips
        /// new-game setup. A snapshot read at version 3 sets the unsupported flag, which makes that
        /// method call CompleteTutorial.
        /// </summary>
        public void ProcessInstanceData(InstanceData instanceData)
        {
            TutorialEnabled = instanceData.Enabled;

            _shownSteps.Clear();
            foreach (var step in instanceData.ShownSteps)
            {
                _shownSteps.Add(step);
            }

            _completedSteps.Clear();
            foreach (var step in instanceData.CompletedSteps)
            {
                _completedSteps.Add(step);
            }

            _loadedSaveGame = true;
            _unsupportedSaveGameTutorial = instanceData.Version < 4;
            _fastManufactureFacilities.Clear();
            _fastManufactureFacilities.AddRange(instanceData.FastManufactureFacilities);
            _showDiplomacyAfter = instanceData.ShowDiplomacyAfter;
            _showHavenAfter = instanceData.ShowHavenAfter;
            _scavengingSite = instanceData.ScavengingSite;
        }

        /// <summary>
        /// Only sets the static flag; it does not change the tutorial in the current level.
        /// </summary>
        [ConsoleCommand(Command = "tutorial_enabled", Description = "Set tutorial enabled for next new game")]
        public static void EnableTutorial(IConsole console, bool enabled)
        {
            _debugTutorialEnabled = enabled;
        }

        /// <summary>
        /// Finishes the current level's tutorial through CompleteTutorial, which does nothing if
        /// the tutorial is already off.
        /// </summary>
        [ConsoleCommand(Command = "tutorial_complete", Description = "Finishes geoscape tutorial immediatly")]
        public static void Complete(IConsole console)
        {
            GeoLevelController._ConsoleGetLevelController().Tutorial.CompleteTutorial();
        }

        /// <summary>
        /// Enum.Parse here is case-sensitive and throws on an unknown name. The step then goes
        /// through the normal path, so a step that was already shown is ignored.
        /// </summary>
        [ConsoleCommand(Command = "tutorial_show_step", Description = "Set tutorial enabled for next new game")]
        public static void ShowTutorialStep(IConsole console, string step)
        {
            var stepType = (GeoscapeTutorialStepType) Enum.Parse(typeof(GeoscapeTutorialStepType), step);
            GeoLevelController._ConsoleGetLevelController().Tutorial.ShowTutorialStep(stepType);
        }
    }
}
