/*
 * Drives the geoscape screen while one of the viewer faction's aircraft is selected. EnterState
 * subscribes to view, faction, camera and UI module events and picks the starting vehicle through
 * SelectVehicle; ExitState removes each subscription and clears the markers. Clicks, right clicks
 * and gamepad presses arrive through OnSelect, OnCancel and OnInputEvent and end either in a
 * contextual menu of abilities for a site or in a route handed to the vehicle by AddTravelSite.
 * Every frame UpdateState redraws the route or a hover preview and, while the vehicle travels,
 * recomputes the fuel-range markers kept in _reachableMarkers. SelectedVehicle must be set before
 * any handler runs, because many of them dereference it without a null check.
 */
using Base.Core;
using Base.Input;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.Cameras;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Abilities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Objectives;
using PhoenixPoint.Geoscape.View.ViewModules;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    public class UIStateVehicleSelected : GeoscapeViewState
    {
        #region Modules

        /// <summary>
        /// Each module accessor reads through _geoscapeModules or _commonModules on every access,
        /// so it returns whatever instance those holders expose at call time rather than a cached
        /// reference.
        /// </summary>
        private UIModuleBuildStructures _buildStructuresModule { get { return this._geoscapeModules.BuildStructuresModule; } }

        private UIModuleStatusBarMessages _statusBarMessagesModule { get { return this._geoscapeModules.StatusBarMessagesModule; } }

        private UIModuleTimeControl _timeControlModule { get { return this._geoscapeModules.TimeControlModule; } }

        private UIModuleInfoBar _resourcesModule { get { return this._geoscapeModules.ResourcesModule; } }

        private UIModuleInputType _inputTypeModule { get { return this._geoscapeModules.InputTypeModule; } }

        private UIModuleActionsBar _actionsBarModule { get { return this._geoscapeModules.ActionsBarModule; } }

        private UIModuleSelectionInfoBox _selectionInfoBoxModule { get { return this._geoscapeModules.SelectionInfoBoxModule; } }

        private UIModuleDiplomacyDisplay _diplomacyDisplayModule { get { return this._geoscapeModules.DiplomacyDisplayModule; } }

        private UIModuleGeoSectionBar _sectionBarModule { get { return this._geoscapeModules.GeoSectionBarModule; } }

        private UIModuleVehicleSelection _vehicleSelectionModule { get { return this._geoscapeModules.VehicleSelectionModule; } }

        private UIModuleFactionAgendaTracker _factionTracker { get { return this._geoscapeModules.FactionDataTracker; } }

        private UIModuleSiteContextualMenu _contextualMenuModule { get { return this._geoscapeModules.SiteContextualMenuModule; } }

        private UIModuleGeoObjectives _objectivesModule { get { return this._geoscapeModules.ObjectivesModule; } }

        private UIModuleNavigation _navigationModule { get { return this._commonModules.NavigationModule; } }

        #endregion

        #region Properties

        /// <summary>
        /// Set only by SelectVehicle. It is null until EnterState runs SelectVehicle, and
        /// ExitState, UpdateState and most event handlers dereference it directly.
        /// </summary>
        private GeoVehicle SelectedVehicle { get; set; }

        protected override bool ProcessBackToPreviousState { get { return false; } }

        #endregion

        #region Fields

        /// <summary>
        /// Single selection-marker instance, created on the first SelectVehicle call, reparented to
        /// each newly selected vehicle and destroyed in ExitState.
        /// </summary>
        private GameObject _selectionMarker = null;
        /// <summary>
        /// At most one globe marker per site. SetSiteReachabilityMarker is the only code that adds
        /// entries, and it removes the old marker before adding one of a different type.
        /// </summary>
        private readonly Dictionary<GeoSite, GlobeMarker> _reachableMarkers = new Dictionary<GeoSite, GlobeMarker>();
        /// <summary>
        /// Cleared on every press and release of the chained-travel bindings. On a PrevCharacter
        /// release, a non-empty buffer ends chained travel instead of cycling to the previous
        /// vehicle.
        /// </summary>
        private List<GeoSite> _chainedTravelBuffer = new List<GeoSite>();
        /// <summary>
        /// True while the chained-travel binding is held. It makes UpdateReachableSitesMarkers pass
        /// the vehicle's queued destinations and makes GetReachableLocations measure range from the
        /// last queued stop instead of from the vehicle.
        /// </summary>
        private bool _vehicleChainedTravel = false;
        /// <summary>
        /// Reusable list that AddTravelSite clears and refills with the route's sites before
        /// calling StartTravel.
        /// </summary>
        private readonly List<GeoSite> _destinations = new List<GeoSite>();
        /// <summary>
        /// Captured by the constructor and applied once in EnterState through SelectVehicle.
        /// </summary>
        private readonly GeoVehicle _initiallySelectedVehicle = null;

        private NavigationButtons _stateNavigationButtons = NavigationButtons.ShowOptions;
        private bool _isCameraDragging = false;
        /// <summary>
        /// Set when a contextual menu item is chosen with a joystick; the next gamepad OnSelect is
        /// dropped and the flag is reset.
        /// </summary>
        private bool _suppressGamepaadSelectEvent = false;
        /// <summary>
        /// Applied on the first EnterState and then reset to false, so later EnterState calls on
        /// this instance select the initial vehicle without a camera chase.
        /// </summary>
        private bool _initialChaseTarget = false;

        #endregion

        #region Interface

        /// <summary>
        /// Only stores the vehicle and the chase flag; no selection or event wiring happens until
        /// EnterState.
        /// </summary>
        public UIStateVehicleSelected(GeoVehicle selectedVehicle, bool chaseTarget = true)
        {
            this._initiallySelectedVehicle = selectedVehicle;
            this._initialChaseTarget = chaseTarget;
        }

        #endregion

        #region State

        protected override void EnterState()
        {
            // Activates the UI layer and input map named after this state before any module is
            // initialised.
            Context.View.MainUILayer.SetActiveState("VehicleSelected");
            Context.View.SetInputState("VehicleSelected");
            Context.View.SetCameraInputEnabled(true);

            Context.Level.SceneReferences.ActivateScene(GeoSceneReferences.ActiveSceneReference.Geoscape);
            // Each subscription here has a matching removal in ExitState. A handler added here
            // without its removal there would keep firing against this state after it has exited.
            Context.View.FactionVehicleSiteVisited += OnVehicleSiteVisited;
            Context.View.FactionVehicleArrived += OnVehicleArrived;
            Context.View.FactionVehicleAdded += OnFactionVehicleAdded;
            Context.View.FactionVehicleRemoved += OnFactionVehicleRemoved;
            Context.View.FactionVehicleRefill += OnVehicleRefill;
            Context.View.FactionVehicleTravelStarted += OnVehicleTravelStarted;
            Context.View.FactionSiteOwnerChanged += OnSiteOwnerChanged;
            Context.View.SiteVisiblityChanged += OnSiteVisiblityChanged;
            Context.View.ForceVehicleReachableSitesUpdate += OnForceVehicleReachableSitesUpdate;
            Context.View.FactionSiteAddonsChanged += OnFactionSiteAddonsChanged;
            Context.View.SiteStateChanged += OnSiteStateChanged;
            Context.View.SiteMissionChanged += OnSiteMissionChanged;
            Context.View.FactionObjectivesChanged += this.OnFactionObjectivesChanged;
            Context.View.SiteMouseHover += OnSiteMouseHover;
            Context.ViewerFaction.ScannerAdded += OnFactionScannerChanged;
            Context.ViewerFaction.ScannerCompletedScan += OnFactionScannerChanged;
            Context.ViewerFaction.ScannerCapacityChanged += OnFactionScannerCapacityChanged;

            // The status bar and build modules receive the context before any hint or event wiring
            // that may depend on it.
            this._statusBarMessagesModule.Context = Context;  

            this._buildStructuresModule.Context = Context;
            this._buildStructuresModule.ConsiderRefillStationValueChanged += this.OnConsiderRefillStationValueChanged;
            this._buildStructuresModule.SwitchToVehicleHints();

            this._actionsBarModule.ActionConfirmed += OnActionConfirmed;
            this._navigationModule.OnButtonPress += OnNavigationButtonPress;
            this._navigationModule.SetVisibleButtons(this._stateNavigationButtons);
            this._navigationModule.SwitchButtonInterfaces(Context.Input.InputType == InputType.Joystick);
            this._timeControlModule.Init(Context);
            this._resourcesModule.Init(Context);
            this._resourcesModule.ShowGeoscapeOnlyResources();
            this._vehicleSelectionModule.CycleNextVehicle += OnCycleNextVehicle;
            this._vehicleSelectionModule.CyclePreviousVehicle += OnCyclePreviousVehicle;
            this._vehicleSelectionModule.VehicleSoldierSlotClicked += this.OnVehicleSoldierSlotClicked;
            this._vehicleSelectionModule.VehicleAircraftElementClicked += this.OnVehicleAircraftElementClicked;
            this._vehicleSelectionModule.FocusOnCurrentAircraft += this.OnVehicleFocusCurrentAircraftClicked;
            this._vehicleSelectionModule.VehicleSoldierCharInfoClicked += this.OnVehicleSoldierCharInfoClicked;

            // Cycling between aircraft only makes sense with two or more vehicles; the same
            // Count() > 1 test is repeated in OnInputEvent, OnFactionVehicleAdded and
            // OnFactionVehicleRemoved to keep the buttons and gamepad hints in step.
            var enableCycling = Context.ViewerFaction.Vehicles.Count() > 1;
            this._vehicleSelectionModule.SetCyclingEnabled(enableCycling);
            this._vehicleSelectionModule.ShowGamepadHints(Context.Input.InputType == InputType.Joystick && enableCycling);

            this._sectionBarModule.Init(Context, UIGeoSection.Geoscape);
            this._diplomacyDisplayModule.SetDiplomacyDisplay(Context);
            this._factionTracker.Init(Context);
            this._objectivesModule.RefreshObjectives(Context.ViewerFaction.Objectives, Context.ViewerFaction.Def);
            this._objectivesModule.OnObjectiveClicked += OnObjectiveClicked;
            this._sectionBarModule.Show(true);
            // The section bar shows the number of diplomatic objectives;
            // OnFactionObjectivesChanged recomputes the same count.
            this._sectionBarModule.UpdateDiplomacyObjectiveMissions(Context.ViewerFaction.Objectives.OfType<DiplomaticGeoFactionObjective>().Count());
            // The camera is looked up by type and may be absent; in that case drag tracking is
            // skipped and _isCameraDragging stays false.
            var geoscapeCamera = Context.CameraDirector.Manager.GetCameraOfType<GeoscapeCamera>();
            if (geoscapeCamera != null)
            {
                geoscapeCamera.CameraDragging += this.OnCameraDragging;
            }

            // Runs after all subscriptions and module inits, because SelectVehicle fills the
            // actions bar, vehicle info and reachability markers through those modules.
            SelectVehicle(this._initiallySelectedVehicle, this._initialChaseTarget);
            this._initialChaseTarget = false;

            ShowTabModules();

            this._contextualMenuModule.ItemSelected += this.OnContextualItemSelected;
            this._contextualMenuModule.HideContextualMenu();

            Debug.Log("Geoscape UI State: VehicleSelected");
        }

        protected override void ExitState()
        {
            // Mirrors the vehicle-specific part of SelectVehicle for the vehicle still selected on
            // exit; SelectVehicle only undoes it for the vehicle being replaced.
            this.SelectedVehicle.Range.RangeIndicatorVisible = false;
            this.SelectedVehicle.OnCharacterAdded -= OnVehicleCharacterAdded;
            this.SelectedVehicle.OnCharacterRemoved -= OnVehicleCharacterRemoved;
            this.SelectedVehicle.OnMaintenanceChanged -= this.OnVehicleMaintenanceChanged;
            this.SelectedVehicle.SiteExplored -= OnVehicleSiteExplored;

            // Destroys the shared marker and nulls the field so the next SelectVehicle call
            // instantiates a fresh one.
            UnityEngine.Object.Destroy(this._selectionMarker);
            this._selectionMarker = null;

            this.SelectedVehicle.Animator.SetBool("IsSelected", false);

            // Markers must be cleared while Context.View.Markers is still reachable;
            // ClearReachableSitesMarkers removes every entry through it.
            this.ClearReachableSitesMarkers();
            Context.View.ClearPathLinksFor(this.SelectedVehicle);
            this._resourcesModule.Done();
            this._sectionBarModule.Deinit();

            Context.View.FactionVehicleSiteVisited -= OnVehicleSiteVisited;
            Context.View.FactionVehicleArrived -= OnVehicleArrived;
            Context.View.FactionVehicleAdded -= OnFactionVehicleAdded;
            Context.View.FactionVehicleRemoved -= OnFactionVehicleRemoved;
            Context.View.FactionVehicleTravelStarted -= OnVehicleTravelStarted;
            Context.View.FactionVehicleRefill -= OnVehicleRefill;
            Context.View.FactionSiteOwnerChanged -= OnSiteOwnerChanged;
            Context.View.SiteVisiblityChanged -= OnSiteVisiblityChanged;
            Context.View.ForceVehicleReachableSitesUpdate -= OnForceVehicleReachableSitesUpdate;
            Context.View.FactionSiteAddonsChanged -= OnFactionSiteAddonsChanged;
            Context.View.SiteStateChanged -= this.OnSiteStateChanged;
            Context.View.SiteMissionChanged -= this.OnSiteMissionChanged;
            Context.View.SiteMouseHover -= this.OnSiteMouseHover;
            Context.ViewerFaction.ScannerAdded -= this.OnFactionScannerChanged;
            Context.ViewerFaction.ScannerCapacityChanged -= this.OnFactionScannerCapacityChanged;
            Context.ViewerFaction.ScannerCompletedScan -= this.OnFactionScannerChanged;
            Context.View.FactionObjectivesChanged -= OnFactionObjectivesChanged;

            this._buildStructuresModule.ConsiderRefillStationValueChanged -= this.OnConsiderRefillStationValueChanged;
            this._actionsBarModule.ActionConfirmed -= OnActionConfirmed;
            this._navigationModule.OnButtonPress -= OnNavigationButtonPress;
            this._objectivesModule.OnObjectiveClicked -= OnObjectiveClicked;
            this._vehicleSelectionModule.CycleNextVehicle -= OnCycleNextVehicle;
            this._vehicleSelectionModule.CyclePreviousVehicle -= OnCyclePreviousVehicle;
            this._vehicleSelectionModule.VehicleSoldierSlotClicked -= this.OnVehicleSoldierSlotClicked;
            this._vehicleSelectionModule.VehicleAircraftElementClicked -= this.OnVehicleAircraftElementClicked;
            this._vehicleSelectionModule.FocusOnCurrentAircraft -= this.OnVehicleFocusCurrentAircraftClicked;
            this._vehicleSelectionModule.VehicleSoldierCharInfoClicked -= this.OnVehicleSoldierCharInfoClicked;

            // Resets the vehicle selector, action bar and info box so no panel keeps showing this
            // state's vehicle after exit.
            this._vehicleSelectionModule.Uninit();
            this._actionsBarModule.ClearAbilitySelection();
            // A null actor with a zero position and zero field of view is the same call
            // OnSiteMouseHover uses to blank the info box.
            this._selectionInfoBoxModule.SetActorInfo(Context, null, Vector3.zero, 0);

            this._contextualMenuModule.HideContextualMenu();
            this._contextualMenuModule.ItemSelected -= this.OnContextualItemSelected;

            this._factionTracker.Uninit();
            this._vehicleSelectionModule.HideAircraftInfo();

            var geoscapeCamera = Context.CameraDirector.Manager.GetCameraOfType<GeoscapeCamera>();
            if (geoscapeCamera != null)
            {
                geoscapeCamera.CameraDragging -= this.OnCameraDragging;
            }

            Debug.Log("Geoscape UI Exit State: VehicleSelected");
        }

        /// <summary>
        /// Handles the primary select action. Pop-ups are hidden first, and clicks over GUI are
        /// ignored so that buttons do not also select globe actors behind them.
        /// </summary>
        protected override void OnSelect()
        {
            this._vehicleSelectionModule.HideVehiclePopUp();
            this._vehicleSelectionModule.HideAircraftInfo();

            if (this.CursorOverGui)
            {
                return;
            }

            GeoscapeSelectionInfo selection;
            // The joystick path passes true to SelectAtCursor; the same gamepad test decides the
            // branch below.
            if (Context.Input.IsGamepadEnabled && Context.Input.InputType == InputType.Joystick)
            {
                selection = Context.View.SelectAtCursor(true);
            }
            else
            {
                selection = Context.View.SelectAtCursor();
            }

            if (Context.Input.IsGamepadEnabled && Context.Input.InputType == InputType.Joystick)
            {
                // Drops the select that follows a joystick contextual-menu choice; see
                // OnContextualItemSelected.
                if (this._suppressGamepaadSelectEvent)
                {
                    this._suppressGamepaadSelectEvent = false;
                    return;
                }

                // While the gamepad is scrolling through abilities, select confirms the
                // highlighted ability instead of picking on the globe.
                if (this._actionsBarModule.GamepadAbilityScrolling)
                {
                    this._actionsBarModule.TriggerGamepadSelection();
                    return;
                }

                // A hidden site or a vehicle resolves to the vehicle's current site. On a gamepad,
                // selecting a vehicle therefore opens the menu for its site rather than switching
                // the selected aircraft.
                var site = selection.Actor as GeoSite;

                if (site == null || !site.GetVisible(Context.ViewerFaction))
                {
                    var vehicle = selection.Actor as GeoVehicle;
                    if (vehicle != null)
                    {
                        site = vehicle.CurrentSite;
                    }
                }

                if (site != null)
                {
                    // hasPath is computed even for hidden sites but is only passed to the menu
                    // when the site is visible.
                    var hasPath = HasPathToSite(this.SelectedVehicle, site);

                    if (site.GetVisible(Context.ViewerFaction))
                    {
                        // The menu is placed at the site's screen position at this moment;
                        // UpdateState hides it once the camera is dragged, because that position
                        // is not recomputed.
                        this._contextualMenuModule.SetMenuItems(site, GetContextualAbilities(site), Context.CameraDirector.Manager.WorldToScreenPosition(site.GlobePosition.WorldPosition), hasPath);
                        TryToSnapCursor(this._contextualMenuModule.NavigationHolder);
                    }
                    else
                    {
                        this._contextualMenuModule.HideContextualMenu();
                    }
                }
                else
                {
                    this._contextualMenuModule.HideContextualMenu();
                }
            }
            else
            {
                // Mouse path: clicking a vehicle selects it only if the viewer owns it, and the
                // menu is hidden either way; clicking a site plays a sound and opens the menu if
                // the site is visible.
                if (selection.Actor != null)
                {
                    if (selection.Actor is GeoVehicle)
                    {
                        var vehicle = (GeoVehicle)selection.Actor;

                        if (vehicle.IsOwnedByViewer)
                        {
                            // Clears the animator flag on the old vehicle before switching;
                            // SelectVehicle also clears it on the previous vehicle.
                            SelectedVehicle.Animator.SetBool("IsSelected", false);

                            SelectVehicle(vehicle, false);
                        }

                        this._contextualMenuModule.HideContextualMenu();
                    }
                    else if (selection.Actor is GeoSite)
                    {
                        var site = selection.Actor as GeoSite;
                        var hasPath = HasPathToSite(this.SelectedVehicle, site);

                        Context.Sound.OnSiteSelected();

                        if (site.GetVisible(Context.ViewerFaction))
                        {
                            this._contextualMenuModule.SetMenuItems(site, GetContextualAbilities(site), Context.CameraDirector.Manager.WorldToScreenPosition(site.GlobePosition.WorldPosition), hasPath);
                            TryToSnapCursor(this._contextualMenuModule.NavigationHolder);
                        }
                        else
                        {
                            this._contextualMenuModule.HideContextualMenu();
                        }
                    }
                }
                else
                {
                    this._contextualMenuModule.HideContextualMenu();
                }
            }
        }

        /// <summary>
        /// Called when a contextual menu entry is picked. A move ability is not activated here; it
        /// queues a route through AddTravelSite. Any other ability is activated directly.
        /// </summary>
        private void OnContextualItemSelected(GeoAbility ability)
        {
            if (ability is MoveVehicleAbility)
            {
                // SelectedSite may be null if the menu was opened without a site; the move is then
                // ignored.
                if (this._contextualMenuModule.SelectedSite != null)
                {
                    this.AddTravelSite(this._contextualMenuModule.SelectedSite);
                }
            }
            else
            {
                if (ability is ExploreSiteAbility)
                {
                    // Exploring a site calls SetTimeState(false), the same call AddTravelSite
                    // makes after a destination is set, before the ability starts.
                    this._timeControlModule.SetTimeState(false);
                }

                ability.Activate();
            }

            // Marks the joystick press as consumed so the following OnSelect does not reopen a
            // menu at the cursor.
            if (Context.Input.InputType == InputType.Joystick)
            {
                this._suppressGamepaadSelectEvent = true;
            }

            this._contextualMenuModule.HideContextualMenu();
        }

        /// <summary>
        /// Cancel is handled only for gamepad input. It first backs out of ability scrolling and
        /// only otherwise resets the geoscape view state; keyboard and mouse cancel does nothing
        /// here.
        /// </summary>
        protected override void OnCancel()
        {
            if (Context.Input.IsGamepadEnabled && Context.Input.InputType == InputType.Joystick)
            {
                if (this._actionsBarModule.GamepadAbilityScrolling)
                {
                    this._actionsBarModule.ClearAbilitySelection();
                    return;
                }

                Context.View.ResetViewState();
            }
        }

        /// <summary>
        /// Called every frame. While the vehicle travels, the reachable-site markers are recomputed
        /// each frame through GetReachableLocations.
        /// </summary>
        protected override void UpdateState()
        {
            if (this.SelectedVehicle.Travelling)
            {
                this.UpdateReachableSitesMarkers();
            }

            // A hovered site takes priority: its preview path replaces the drawn route until the
            // hover ends, and OnSiteMouseHover clears the links when it does.
            if (this._siteHover == null)
            {
                if (this.SelectedVehicle.Travelling)
                {
                    this.DrawCurrentPath();
                }
            }
            else
            {
                this.DrawPathToSite(this._siteHover);
            }

            // Camera drags move the globe under a contextual menu whose screen position was fixed
            // when it opened, so the menu is closed instead.
            if (this._contextualMenuModule.IsContextualMenuVisible && this._isCameraDragging)
            {
                this._contextualMenuModule.HideContextualMenu();
            }
        }

        /// <summary>
        /// Returns true only for the right-click selection, marking that event as handled; every
        /// other event returns false after its side effects.
        /// </summary>
        protected override bool OnInputEvent(InputEvent ev)
        {
            // On a switch between gamepad and keyboard/mouse, the input hints, cursor, navigation
            // buttons and vehicle-cycling hints are all refreshed to the new type.
            if (ev.Type == InputEventType.InputTypeChanged)
            {
                this._inputTypeModule.SetInputType(Context.View, ev.InputType);
                Context.View.ToggleGamePadCursor(ev.InputType);
                this._navigationModule.SwitchButtonInterfaces(ev.InputType == InputType.Joystick);

                var enableCycling = Context.ViewerFaction.Vehicles.Count() > 1;
                this._vehicleSelectionModule.ShowGamepadHints(ev.InputType == InputType.Joystick && enableCycling);
            }

            if (ev.Type == InputEventType.Pressed)
            {
                if (ev.Name == "GeoscapeTimeBreak")
                {
                    this._timeControlModule.OnPauseTimeKeyPressed();
                }
                else if (ev.Name == "GeoscapeTimeIncrement" && !this._actionsBarModule.GamepadAbilityScrolling && !this._contextualMenuModule.IsContextualMenuVisible)
                {
                    this._timeControlModule.OnTimeIncrease();
                }
                else if (ev.Name == "GeoscapeTimeDecrement" && !this._actionsBarModule.GamepadAbilityScrolling && !this._contextualMenuModule.IsContextualMenuVisible)
                {
                    this._timeControlModule.OnTimeDecrease();
                }
                else if (ev.Name == "VehicleChainedTravel")
                {
                    // Pressing the chained-travel binding clears the buffer and sets
                    // _vehicleChainedTravel, which changes how reachability is measured until the
                    // binding is released.
                    this._chainedTravelBuffer.Clear();
                    this._vehicleChainedTravel = true;
                    this.OnVehicleChainTravelKeyAction(ev);
                }
                else if (ev.Name == "PrevCharacter" && ev.InputType == InputType.Joystick)
                {
                    this._chainedTravelBuffer.Clear();
                    this._vehicleChainedTravel = true;
                    this.OnVehicleChainTravelKeyAction(ev);
                }
                else if (ev.Name == "VehicleRightMouseClickSelection")
                {
                    OnRightClickSelection();
                    return true;
                }
                else if (ev.Name == "ConsiderBuildingRefuelingStation")
                {
                    this._buildStructuresModule.ConsiderRefillStationToggle();
                }
                else if (ev.Name == "OptionsMenu")
                {
                    // The options binding first closes an open contextual menu; only a second
                    // press with no menu open pushes the options state.
                    if (this._contextualMenuModule.IsContextualMenuVisible)
                    {
                        this._contextualMenuModule.HideContextualMenu();
                    }
                    else
                    {
                        ShowOptions();
                    }
                }
                else if (ev.Name == "ChaseGeoscapeActor")
                {
                    Context.View.ChaseTarget(this.SelectedVehicle, false);
                }
                else if (ev.Name == "Show Character Status Screen")
                {
                    this._vehicleSelectionModule.ShowAircraftInfo();
                }
                else if (ev.Name == "EndTurn")
                {
                    Context.View.ToGeoscapeLog();
                }
            }
            else if (ev.Type == InputEventType.Released)
            {
                if (ev.Name == "VehicleChainedTravel")
                {
                    // The flag is cleared before the key action and the buffer after it, so the
                    // action still sees the buffered sites.
                    this._vehicleChainedTravel = false;
                    this.OnVehicleChainTravelKeyAction(ev);
                    this._chainedTravelBuffer.Clear();
                }
                else if (ev.Name == "PrevCharacter")
                {
                    // A non-empty buffer means the hold was used for chained travel; an empty one
                    // turns the release into a cycle-to-previous-vehicle.
                    if (this._chainedTravelBuffer.Count > 0)
                    {
                        this._vehicleChainedTravel = false;
                        this.OnVehicleChainTravelKeyAction(ev);
                    }
                    else
                    {
                        OnCyclePreviousVehicle();
                    }

                    this._chainedTravelBuffer.Clear();
                }
                else if (ev.Name == "NextCharacter")
                {
                    OnCycleNextVehicle();
                }
                else if (ev.Name == "Mouse Scroll Zoom Out" && ev.InputType == InputType.KeyboardMouse)
                {
                    Context.View.ChaseTarget(this.SelectedVehicle, false);
                }
            }
            else if (ev.Type == InputEventType.AxisUpdate)
            {
                // Any non-zero horizontal scroll, from mouse or joystick, closes the contextual
                // menu and the aircraft info panel.
                if ((ev.Name == "Scroll Horizontal" || ev.Name == "Joystick Scroll Horizontal"
                    || ev.Name == "Scroll Horizontal" || ev.Name == "Joystick Scroll Horizontal")
                    && ev.AxisValue != 0)
                {
                    this._contextualMenuModule.HideContextualMenu();
                    this._vehicleSelectionModule.HideAircraftInfo();
                }
            }

            return false;
        }
        /// <summary>
        /// Lets other code force the objectives list to rebuild from the viewer faction's current
        /// objectives.
        /// </summary>
        public void ForceRefreshObjectives()
        {
            this._objectivesModule.RefreshObjectives(Context.ViewerFaction.Objectives, Context.ViewerFaction.Def);
        }
#endregion

        #region Implementation

        //Vehicle Selection
        private void SelectVehicle(GeoVehicle vehicle, bool chaseTarget)
        {
            // Undoes the previous vehicle's wiring first, so only one vehicle at a time has this
            // state's handlers, range indicator and path links.
            if (this.SelectedVehicle != null)
            {
                this.SelectedVehicle.Range.RangeIndicatorVisible = false;
                this.SelectedVehicle.OnCharacterAdded -= OnVehicleCharacterAdded;
                this.SelectedVehicle.OnCharacterRemoved -= OnVehicleCharacterRemoved;
                this.SelectedVehicle.OnMaintenanceChanged -= this.OnVehicleMaintenanceChanged;
                this.SelectedVehicle.SiteExplored -= OnVehicleSiteExplored;
                this.SelectedVehicle.Animator.SetBool("IsSelected", false);
                Context.View.ClearPathLinksFor(this.SelectedVehicle);
            }

            // SetSelectedActor is called only when the view's selection actually changes;
            // reselecting the same vehicle only re-chases it when requested.
            if (Context.View.SelectedActor != vehicle)
            {
                Context.View.SetSelectedActor(vehicle, chaseTarget ? SelectActorCameraChaseMode.DoCameraChase : SelectActorCameraChaseMode.DontDoCameraChase);
            }
            else if (chaseTarget)
            {
                Context.View.ChaseTarget(vehicle, false);
            }

            Context.Sound.OnVehicleSelected();

            this.SelectedVehicle = vehicle;
            this.SelectedVehicle.Range.RangeIndicatorVisible = true;
            this.SelectedVehicle.OnCharacterAdded += OnVehicleCharacterAdded;
            this.SelectedVehicle.OnCharacterRemoved += OnVehicleCharacterRemoved;
            this.SelectedVehicle.OnMaintenanceChanged += this.OnVehicleMaintenanceChanged;
            this.SelectedVehicle.SiteExplored += this.OnVehicleSiteExplored;

            // The marker is instantiated once and then reused for every later selection.
            if (this._selectionMarker == null)
            {
                this._selectionMarker = UnityEngine.Object.Instantiate<GameObject>(Context.View.Markers.GetMarkerPrefab(GlobeMarkerType.VehicleSelection));
            }

            // The marker is parented to the vehicle's mesh root, and its local transform is reset
            // to identity so it sits on the vehicle wherever it was before.
            this._selectionMarker.transform.parent = vehicle != null ? vehicle.MeshRoot.transform : null;
            this._selectionMarker.transform.localPosition = new Vector3(0, 0, 0);
            this._selectionMarker.transform.localRotation = Quaternion.Euler(0, 0, 0);
            this._selectionMarker.transform.localScale = new Vector3(1, 1, 1);
            this._selectionMarker.SetActive(vehicle != null);

            // The actions bar is filled from the new vehicle's current site; a travelling vehicle
            // with no current site shows only vehicle abilities.
            PopulateActionsBar(this.SelectedVehicle.CurrentSite);

            // Vehicle info receives the list in VehicleID order; OnVehicleAircraftElementClicked
            // relies on that same order when mapping an index back to a vehicle.
            this._vehicleSelectionModule.SetVehicleInfo(vehicle, this.GetFactionVehicles());
            this._vehicleSelectionModule.HideVehiclePopUp();
            this._vehicleSelectionModule.HideAircraftInfo();

            vehicle.Animator.SetBool("IsSelected", true);

            // Runs last, after SelectedVehicle is updated, because reachability is measured from
            // the selected vehicle.
            UpdateReachableSitesMarkers();
        }

        //Vehicle path drawing
        private void DrawCurrentPath()
        {
            // Builds the polyline as the vehicle's own position followed by each queued
            // destination. For example, two queued sites give three points.
            if (!this.SelectedVehicle.Travelling)
                return;

            this._pathCollection.Clear();
            this._pathCollection.Add(this.SelectedVehicle.WorldPosition);
            this._pathCollection.AddRange(this.SelectedVehicle.DestinationSites.Select(s => s.WorldPosition));
            Context.View.DrawVehiclePathLinks(this.SelectedVehicle, this._pathCollection);
        }

        /// <summary>
        /// Preview path to a hovered site. It starts at the vehicle's current site when docked,
        /// otherwise at its world position, and clears the drawn links when navigation finds no
        /// path.
        /// </summary>
        private void DrawPathToSite(GeoSite site)
        {
            if (site == null) { return; }

            Vector3 from = this.SelectedVehicle.CurrentSite != null ? this.SelectedVehicle.CurrentSite.WorldPosition : this.SelectedVehicle.WorldPosition;

            bool hasPath;
            IList<SitePathNode> path = this.SelectedVehicle.Navigation.FindPath(from, site.WorldPosition, out hasPath);
            if (!hasPath)
            {
                Context.View.ClearPathLinksFor(this.SelectedVehicle);
                return;
            }

            this._pathCollection.Clear();
            // The polyline follows every navigation node, including nodes without a site, unlike
            // AddTravelSite, which keeps only nodes that carry a site.
            this._pathCollection.AddRange(path.Select(node => node.Pos.WorldPosition));
            Context.View.DrawVehiclePathLinks(this.SelectedVehicle, this._pathCollection);
        }

        /// <summary>
        /// The ordering by VehicleID defines the indices the vehicle selection module shows and
        /// reports back.
        /// </summary>
        private List<GeoVehicle> GetFactionVehicles()
        {
            return Context.ViewerFaction.Vehicles.OrderBy(v => v.VehicleID).ToList();
        }

        //Travel
        private void OnRightClickSelection()
        {
            this._vehicleSelectionModule.HideVehiclePopUp();
            this._vehicleSelectionModule.HideAircraftInfo();
            this._contextualMenuModule.HideContextualMenu();
            if (this._actionsBarModule.SelectedAbility != null)
            {
                this._actionsBarModule.ClearAbilitySelection();
                return;
            }

            var selection = Context.View.SelectSiteAtCursor();

            GeoSite site = selection.Actor as GeoSite;
            if (site == null || !site.GetVisible(Context.ViewerFaction))
            {
                var vehicle = selection.Actor as GeoVehicle;
                if (vehicle != null)
                {
                    site = vehicle.CurrentSite;
                }
            }

            if (site != null)
            {
                this.AddTravelSite(site);
                // The selection sound plays whenever a site was resolved, even if AddTravelSite
                // then rejects it.
                Context.Sound.OnSiteSelected();
            }
        }

        /// <summary>
        /// Reports whether navigation finds any route. The origin is taken from the selected
        /// vehicle while pathing uses the passed vehicle's navigation; every caller here passes
        /// SelectedVehicle.
        /// </summary>
        private bool HasPathToSite(GeoVehicle vehichle, GeoSite site)
        {
            if (site == null)
            {
                return false;
            }

            Vector3 from = this.SelectedVehicle.CurrentSite != null ? this.SelectedVehicle.CurrentSite.WorldPosition : this.SelectedVehicle.WorldPosition;

            bool leadsTo;
            vehichle.Navigation.FindPath(from, site.WorldPosition, out leadsTo);

            return leadsTo;
        }

        /// <summary>
        /// Sets a new route for the selected vehicle. The check on site is Unity's object
        /// truthiness, so null or destroyed sites are rejected, as are hidden ones.
        /// </summary>
        private void AddTravelSite(GeoSite site)
        {
            if (site && site.GetVisible(Context.ViewerFaction))
            {
                // Clicking the site the vehicle already sits at, with nothing queued, does
                // nothing.
                if (this.SelectedVehicle.DestinationSites.Count == 0 && site == this.SelectedVehicle.CurrentSite)
                {
                    return;
                }

                // Re-picking the current final destination keeps the route and only runs the
                // unpause step.
                if (this.SelectedVehicle.DestinationSites.LastOrDefault() == site)
                {
                    if (this.ShouldUnpauseOnVehicleDestinationSet())
                    {
                        this._timeControlModule.SetTimeState(false);
                    }
                    return;
                }

                this._destinations.Clear();
                // The route is always computed from the vehicle's current site or position, not
                // from its last queued destination, so a new target replaces the whole route.
                Vector3 from = this.SelectedVehicle.CurrentSite != null ? this.SelectedVehicle.CurrentSite.WorldPosition : this.SelectedVehicle.WorldPosition;
                bool hasPath;
                var path = this.SelectedVehicle.Navigation.FindPath(from, site.WorldPosition, out hasPath);
                if (!hasPath)
                {
                    return;
                }

                // Keeps only nodes that carry a site and drops the vehicle's current site. For
                // example, nodes [A (current), waypoint, B, C] become [B, C].
                this._destinations.AddRange(path.Where(pn => pn.Site != null && pn.Site != this.SelectedVehicle.CurrentSite).Select(pn => pn.Site));

                if (this._destinations.Count == 0)
                {
                    return;
                }

                var vehicle = this.SelectedVehicle;
                vehicle.StartTravel(this._destinations);

                if (this.ShouldUnpauseOnVehicleDestinationSet())
                {
                    this._timeControlModule.SetTimeState(false);
                }
            }
        }

        /// <summary>
        /// Recomputes which sites the selected vehicle can reach on its remaining fuel and updates
        /// their markers. Sites from which a refill site can still be reached get ReachableSite;
        /// sites in range without one get UnsafeReachableSite.
        /// </summary>
        private void UpdateReachableSitesMarkers()
        {
            // Queued destinations affect the range only while chained travel is held; otherwise an
            // empty list is passed.
            IList<GeoSite> dest = this._vehicleChainedTravel ? this.SelectedVehicle.DestinationSites : new List<GeoSite>();

            var reachable = this.GetReachableLocations(dest).ToList();
            if (!GeoNavComponent.InfFuel)
            {
                // When a refuel station is being considered, every refill-backed site is marked
                // ReachableSite and none are marked unsafe.
                if (Context.View.ConsiderBuildingRefuelStation)
                {
                    this.DiffSites(new List<GeoSite>(), reachable);
                }
                else
                {
                    // safe starts as all sites in raw range and has the refill-backed ones
                    // removed. For example, raw {A,B,C} with refill-backed {A} leaves {B,C}, which
                    // are marked UnsafeReachableSite while A gets ReachableSite.
                    var safe = this.GetReachableLocations(dest, false).ToList();

                    foreach (var site in reachable)
                    {
                        if (safe.IndexOf(site) > -1)
                        {
                            safe.Remove(site);
                        }
                    }

                    this.DiffSites(safe, reachable);
                }
            }
            else
            {
                // With infinite fuel, refills do not matter, so every site in raw range gets
                // ReachableSite.
                var safe = this.GetReachableLocations(dest, false).ToList();

                this.DiffSites(new List<GeoSite>(), safe);
            }

            // Restarts the animation on every remaining marker, including ones whose type did not
            // change.
            foreach (var marker in this._reachableMarkers.Values)
            {
                marker.ResetAnimation();
            }
        }

        /// <summary>
        /// Sites in the first list get UnsafeReachableSite markers and sites in the second get
        /// ReachableSite; any site already marked but in neither list loses its marker.
        /// </summary>
        private void DiffSites(List<GeoSite> reachableSites, List<GeoSite> safeSites)
        {
            // Iterates over a copy of the keys because SetSiteReachabilityMarker removes
            // dictionary entries, and changing a Dictionary while enumerating it throws
            // InvalidOperationException.
            foreach (GeoSite site in this._reachableMarkers.Keys.ToArray())
            {
                bool reachable = reachableSites.Contains(site);
                bool safe = safeSites.Contains(site);

                if (reachable)
                {
                    SetSiteReachabilityMarker(site, GlobeMarkerType.UnsafeReachableSite);
                }
                else if (safe)
                {
                    SetSiteReachabilityMarker(site, GlobeMarkerType.ReachableSite);
                }
                else
                {
                    SetSiteReachabilityMarker(site, GlobeMarkerType.None);
                }
            }

            // Adds markers for sites that had none. The second list is applied last, so a site in
            // both lists ends up with ReachableSite.
            foreach (GeoSite reached in reachableSites)
            {
                SetSiteReachabilityMarker(reached, GlobeMarkerType.UnsafeReachableSite);
            }

            foreach (GeoSite safeSite in safeSites)
            {
                SetSiteReachabilityMarker(safeSite, GlobeMarkerType.ReachableSite);
            }
        }

        /// <summary>
        /// Keeps at most one marker per site. The same type is a no-op, a different type removes
        /// and replaces the marker, and None only removes it.
        /// </summary>
        private void SetSiteReachabilityMarker(GeoSite site, GlobeMarkerType type)
        {
            GlobeMarker marker = null;
            if (this._reachableMarkers.TryGetValue(site, out marker))
            {
                if (marker.Type == type)
                {
                    return;
                }

                Context.View.Markers.RemoveMarker(marker);
                this._reachableMarkers.Remove(site);
                marker = null;
            }

            if (type == GlobeMarkerType.None)
            {
                return;
            }

            marker = Context.View.Markers.AddMarker(site, type, 0);
            this._reachableMarkers.Add(site, marker);
        }

        /// <summary>
        /// Removes every reachability marker from the globe and empties the map, so later
        /// SetSiteReachabilityMarker calls start from no markers.
        /// </summary>
        private void ClearReachableSitesMarkers()
        {
            foreach (var marker in this._reachableMarkers.Values)
            {
                Context.View.Markers.RemoveMarker(marker);
            }

            this._reachableMarkers.Clear();
        }

        /// <summary>
        /// Objective updates for other factions are ignored; for the viewer, both the list and the
        /// diplomatic-mission count on the section bar are refreshed.
        /// </summary>
        private void OnFactionObjectivesChanged(GeoFaction faction)
        {
            if (faction != Context.ViewerFaction)
            {
                return;
            }

            this._objectivesModule.RefreshObjectives(Context.ViewerFaction.Objectives, Context.ViewerFaction.Def);
            this._sectionBarModule.UpdateDiplomacyObjectiveMissions(Context.ViewerFaction.Objectives.OfType<DiplomaticGeoFactionObjective>().Count());
        }

        /// <summary>
        /// Scanner changes can enable or disable abilities, so the actions bar is rebuilt.
        /// </summary>
        private void OnFactionScannerCapacityChanged(GeoFaction faction)
        {
            UpdateVehicleActions();
        }

        private void OnFactionScannerChanged(GeoFaction controller, GeoScanner scanner)
        {
            UpdateVehicleActions();
        }

        /// <summary>
        /// Stores the build module's toggle on the view; UpdateReachableSitesMarkers reads it on
        /// its next run.
        /// </summary>
        private void OnConsiderRefillStationValueChanged(bool on)
        {
            Context.View.ConsiderBuildingRefuelStation = on;
        }

        private void OnForceVehicleReachableSitesUpdate()
        {
            this.UpdateReachableSitesMarkers();
        }

        private void OnVehicleChainTravelKeyAction(InputEvent ev)
        {
        }

        private bool ShouldUnpauseOnVehicleDestinationSet()
        {
            return true;
        }

        /// <summary>
        /// Returns visible sites with a state other than None within the remaining range. With
        /// considerRefill, a candidate is kept only if an inspected site with a refill addon lies
        /// within the range left after flying there.
        /// </summary>
        private IEnumerable<GeoSite> GetReachableLocations(IList<GeoSite> pendingDestinations, bool considerRefill = true)
        {
            var distanceLeft = Context.ViewerFaction.CalculateRemainingPossibleRange(this.SelectedVehicle, this.SelectedVehicle.WorldPosition, pendingDestinations);
            // A negative remaining range yields no sites at all.
            if (distanceLeft < EarthUnits.Zero)
            {
                return Enumerable.Empty<GeoSite>();
            }

            var from = Vector3.zero;
            // In chained mode, range is measured from the last queued stop, or from the current
            // site when nothing is queued, falling back to the vehicle's own position.
            if (this._vehicleChainedTravel)
            {
                var lastDest = pendingDestinations.LastOrDefault() ?? this.SelectedVehicle.CurrentSite;
                from = lastDest ? lastDest.WorldPosition : this.SelectedVehicle.WorldPosition;
            }
            else
            {
                from = this.SelectedVehicle.WorldPosition;
            }

            // A zero vector is treated as having no usable origin and yields no sites.
            if (from == Vector3.zero)
            {
                return new GeoSite[0];
            }

            var sitesInRange = GeoMap.GetSitesInRange(from, distanceLeft, true).Where(site => site.GetVisible(Context.ViewerFaction)).Where(site => site.State != GeoSiteState.None);
            var result = new List<GeoSite>();
            foreach (var candidate in sitesInRange)
            {
                // For example, with 1000 units left and a candidate 600 away, newDist is 400, and
                // the candidate passes the refill test only if an inspected refill site lies
                // within 400 of it.
                EarthUnits newDist = distanceLeft - GeoMap.Distance(from, candidate.WorldPosition);
                if (considerRefill)
                {
                    var inRangeOfAnySite = GeoMap.GetSitesInRange(candidate, newDist, true, false);
                    var feulToHave = inRangeOfAnySite.Any(s => s.GetInspected(Context.ViewerFaction) && s.Addons.Any(p => p.Refill));

                    if (feulToHave)
                    {
                        result.Add(candidate);
                    }
                }
                else
                {
                    result.Add(candidate);
                }
            }

            return result;
        }

        private static void AlignMarkerToSite(GameObject marker, GeoSite site)
        {
            marker.transform.parent = site.PivotTransform;
            marker.transform.localPosition = site.PivotTransform.localPosition;
            marker.transform.localRotation = site.PivotTransform.localRotation;
        }

        /// <summary>
        /// Only the Save, Load and ShowOptions buttons are handled; any other value does nothing.
        /// </summary>
        private void OnNavigationButtonPress(NavigationButtons button)
        {
            switch (button)
            {
                case NavigationButtons.Save:
                    this.OnSaveGame();
                    break;
                case NavigationButtons.Load:
                    this.OnLoadGame();
                    break;
                case NavigationButtons.ShowOptions:
                    ShowOptions();
                    break;
            }
        }

        private void ShowOptions()
        {
            // Options are pushed on top of this state rather than replacing it.
            SwitchToState(new UIStateGeoscapeOptions(), StateStackAction.PushOnTop);
        }

        private void OnSaveGame()
        {
            Context.View.QuickSaveGame();
        }

        private void OnLoadGame()
        {
            Context.View.QuickLoadGame();
        }

        /// <summary>
        /// Only joystick input moves the cursor onto the given navigation holder; mouse users keep
        /// their pointer.
        /// </summary>
        private void TryToSnapCursor(UINavigationalElementsHolder navigationHolder)
        {
            if (Context.Input.InputType == InputType.Joystick)
            {
                Context.View.ForceJoystickCursorToPosition(navigationHolder, true);
            }
        }

        /// <summary>
        /// Repeated clicks on one objective step through its related actors: clickIndex modulo the
        /// actor count picks one. For example, with 3 actors, click 4 focuses the actor at index 1.
        /// </summary>
        private void OnObjectiveClicked(Geoscape.View.ViewControllers.GeoObjectiveElementController element, int clickIndex)
        {
            GeoFactionObjective objective = Context.ViewerFaction.Objectives[element.ObjectiveIndex];
            int actorCount = objective.GetRelatedActors().Count();
            // An objective with no related actors is ignored, which also avoids a modulo by zero.
            if (actorCount == 0)
            {
                return;
            }

            int actorIndex = clickIndex % actorCount;
            GeoActor actor = objective.GetRelatedActors().Skip(actorIndex).FirstOrDefault();
            if (actor != null)
            {
                GeoSite site = actor as GeoSite;
                // Sites the viewer has not inspected are not focused by the camera.
                if (site != null && !site.GetInspected(Context.ViewerFaction))
                {
                    return;
                }
                Context.View.ChaseTarget(actor, false);
            }
        }

        /// <summary>
        /// Exploring a site through the selected vehicle requests a game pause.
        /// </summary>
        private void OnVehicleSiteExplored(GeoVehicle vehicle)
        {
            Context.View.RequestGamePause();
        }

        /// <summary>
        /// Markers are refreshed only when the vehicle needs no repair. Actions are rebuilt only
        /// when maintenance crosses zero, for example 0→5 or 3→0 but not 3→5.
        /// </summary>
        private void OnVehicleMaintenanceChanged(GeoVehicle vehicle, int oldValue, int newValue)
        {
            if (!vehicle.RequiresRepair)
            {
                this.UpdateReachableSitesMarkers();
            }

            if (newValue == 0 || oldValue == 0)
            {
                this.UpdateVehicleActions();
            }
        }

        private void OnVehicleCharacterRemoved(IGeoCharacterContainer container, GeoCharacter character)
        {
            this._vehicleSelectionModule.SetVehicleInfo(this.SelectedVehicle, this.GetFactionVehicles());
        }

        private void OnVehicleCharacterAdded(IGeoCharacterContainer container, GeoCharacter character)
        {
            this._vehicleSelectionModule.SetVehicleInfo(this.SelectedVehicle, this.GetFactionVehicles());
        }

        /// <summary>
        /// Arrivals of other factions and intermediate pass-throughs are ignored. A final arrival
        /// pauses the game; another own vehicle is only flagged for attention, while the selected
        /// one refreshes markers, path and actions.
        /// </summary>
        private void OnVehicleArrived(GeoVehicle vehicle, bool justPassing)
        {
            if (vehicle.Owner != Context.ViewerFaction)
            {
                return;
            }

            if (!justPassing)
            {
                Context.View.RequestGamePause();
                if (vehicle != this.SelectedVehicle)
                {
                    Context.View.VehicleNeedsAttention(vehicle);
                    return;
                }
                UpdateReachableSitesMarkers();
                if (!justPassing)
                {
                    Context.View.ClearPathLinksFor(this.SelectedVehicle);
                    PopulateActionsBar(this.SelectedVehicle.CurrentSite);

                    // An uninspected site that takes time to explore opens the contextual menu
                    // immediately, with hasPath false because the vehicle is already there.
                    if (!vehicle.CurrentSite.GetInspected(vehicle.Owner) && vehicle.CurrentSite.ExplorationTime > TimeUnit.Zero)
                    {
                        this._contextualMenuModule.SetMenuItems(vehicle.CurrentSite, GetContextualAbilities(vehicle.CurrentSite), Context.CameraDirector.Manager.WorldToScreenPosition(vehicle.CurrentSite.GlobePosition.WorldPosition), false);
                        TryToSnapCursor(this._contextualMenuModule.NavigationHolder);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only for the viewer's vehicles that have no final destination left, meaning they
        /// have stopped.
        /// </summary>
        private void OnVehicleSiteVisited(GeoVehicle vehicle)
        {
            if (vehicle.FinalDestination != null)
            {
                return;
            }

            if (vehicle.Owner != Context.ViewerFaction)
            {
                return;
            }

            // The actions bar is rebuilt for the selected vehicle's site even when a different
            // vehicle visited.
            PopulateActionsBar(this.SelectedVehicle.CurrentSite);

            if (vehicle.CurrentSite.GetInspected(vehicle.Owner) && vehicle.CurrentSite.ActiveMission != null)
            {
                Context.View.RequestGamePause();

                //When we arrive to enter a mission, and we aren't haivng another mission underway, trigger the vehicle's launch mission ability
                var launchAbility = vehicle.GetAbility<LaunchMissionAbility>();
                // The launch is attempted only when the ability reports no disabled state;
                // OnActionConfirmed then activates it if it has valid targets and is not already
                // executing.
                if (launchAbility.GetDisabledState() == AbilityDisabledState.NotDisabled)
                {
                    Context.View.VehicleNeedsAttention(vehicle);
                    OnActionConfirmed(launchAbility);
                }
            }
        }

        /// <summary>
        /// Only a refill of the selected vehicle changes the displayed range, so other vehicles are
        /// ignored.
        /// </summary>
        private void OnVehicleRefill(GeoVehicle vehicle)
        {
            if (vehicle != this.SelectedVehicle)
            {
                return;
            }

            //update markers;
            this.OnForceVehicleReachableSitesUpdate();
        }

        /// <summary>
        /// Starting travel changes which abilities apply, because UpdateVehicleActions drops site
        /// abilities while travelling.
        /// </summary>
        private void OnVehicleTravelStarted(GeoVehicle vehicle)
        {
            if (vehicle != this.SelectedVehicle)
            {
                return;
            }

            this.UpdateVehicleActions();
        }

        private void OnFactionVehicleAdded(GeoVehicle vehicle)
        {
            this._vehicleSelectionModule.SetCyclingEnabled(Context.ViewerFaction.Vehicles.Count() > 1);
        }

        /// <summary>
        /// If the selected vehicle is removed, the first remaining vehicle is selected without a
        /// camera chase; with none left, the state returns to the previous one.
        /// </summary>
        private void OnFactionVehicleRemoved(GeoVehicle vehicle)
        {
            this._vehicleSelectionModule.SetCyclingEnabled(Context.ViewerFaction.Vehicles.Count() > 1);

            if (vehicle == this.SelectedVehicle)
            {
                var firstVeh = Context.ViewerFaction.Vehicles.FirstOrDefault();
                if (firstVeh != null)
                {
                    SelectVehicle(firstVeh, false);
                }
                else
                {
                    SwitchToPreviousState();
                }
            }
        }

        private void OnSiteOwnerChanged(GeoSite site, GeoFaction prevOwner, GeoFaction owner)
        {
        }

        /// <summary>
        /// Mission changes only matter for the site the selected vehicle is at, since that site's
        /// abilities are in the actions bar.
        /// </summary>
        private void OnSiteMissionChanged(GeoSite site)
        {
            if (site == this.SelectedVehicle.CurrentSite)
            {
                PopulateActionsBar(this.SelectedVehicle.CurrentSite);
            }
        }

        /// <summary>
        /// Recomputes markers only when the site is visible, not in state None, and within the
        /// vehicle's RangeRemaining as a straight-line distance; other changes cannot add a marker.
        /// </summary>
        private void OnSiteVisiblityChanged(GeoSite site)
        {
            if (site.GetVisible(Context.ViewerFaction) && site.State != GeoSiteState.None
                && this.SelectedVehicle.RangeRemaining > GeoMap.Distance(this.SelectedVehicle.WorldPosition, site.WorldPosition))
            {
                this.UpdateReachableSitesMarkers();
            }
        }

        /// <summary>
        /// Uses the same visibility, state and straight-line range filter as
        /// OnSiteVisiblityChanged.
        /// </summary>
        private void OnSiteStateChanged(GeoSite site)
        {
            if (site.GetVisible(Context.ViewerFaction) && site.State != GeoSiteState.None
                && this.SelectedVehicle.RangeRemaining > GeoMap.Distance(this.SelectedVehicle.WorldPosition, site.WorldPosition))
            {
                this.UpdateReachableSitesMarkers();
            }
        }

        /// <summary>
        /// Addon changes can add or remove refill sites and site abilities, so both the actions bar
        /// and the markers are rebuilt.
        /// </summary>
        private void OnFactionSiteAddonsChanged(GeoSite site, GeoSiteAddonDef addons)
        {
            PopulateActionsBar(this.SelectedVehicle.CurrentSite);
            this.OnForceVehicleReachableSitesUpdate();
        }

        /// <summary>
        /// Clears the bar's selection before activation, and skips abilities without valid targets
        /// or already executing.
        /// </summary>
        private void OnActionConfirmed(GeoAbility ability)
        {
            if (ability.HasValidTargets && !ability.IsExecuting)
            {
                this._actionsBarModule.ClearAbilitySelection();
                ability.Activate();
            }
        }
        
        #region InfoBox

        /// <summary>
        /// Stores the hovered site for UpdateState's path preview. A null site clears the info box
        /// and the drawn path; a site fills the info box at its screen position with the camera's
        /// field of view.
        /// </summary>
        private void OnSiteMouseHover(GeoSite site)
        {
            if (site == null)
            {
                this._selectionInfoBoxModule.SetActorInfo(Context, null, Vector3.zero, 0);
                Context.View.ClearPathLinksFor(this.SelectedVehicle);
            }
            else
            {
                this._selectionInfoBoxModule.SetActorInfo(Context, site, Context.CameraDirector.Manager.WorldToScreenPosition(site.GlobePosition.WorldPosition), Context.CameraDirector.Manager.Camera.fieldOfView);
            }

            this._siteHover = site;
        }

        #endregion

        #region Actions Bar

        /// <summary>
        /// Rebuilds the bar from vehicle abilities, plus site abilities only when the vehicle is
        /// parked at a site. Unlike PopulateActionsBar, it does not filter refuel abilities when
        /// fuel is infinite.
        /// </summary>
        private void UpdateVehicleActions()
        {
            List<GeoAbility> abilities = new List<GeoAbility>();

            abilities.AddRange(this.SelectedVehicle.GetAbilities<GeoAbility>());

            if (!SelectedVehicle.Travelling)
            {
                if (this.SelectedVehicle.CurrentSite != null)
                {
                    abilities.AddRange(this.SelectedVehicle.CurrentSite.GetAbilities<GeoAbility>());
                }
            }

            this._actionsBarModule.SetActions(abilities);
        }

        /// <summary>
        /// Vehicle abilities come first, then the given site's abilities. With infinite fuel,
        /// emergency refuel and refill-station build abilities are removed.
        /// </summary>
        private void PopulateActionsBar(GeoSite site)
        {
            List<GeoAbility> abilities = new List<GeoAbility>();

            //vehicle abilities

            abilities.AddRange(this.SelectedVehicle.GetAbilities<GeoAbility>());

            //site abilities

            if (site != null)
            {
                abilities.AddRange(site.GetAbilities<GeoAbility>());
            }

            // hide refueling abilities when fuel is infinite
            if (GeoNavComponent.InfFuel)
            {
                abilities.RemoveAll(p => p is EmergencyRefuelAbility || (p is BuildAddonAbility && (p as BuildAddonAbility).BuildAddonAbilityDef.AddonDef.Refill));
            }

            this._actionsBarModule.SetActions(abilities);
        }

        /// <summary>
        /// Builds the contextual menu. At the vehicle's own site it lists all vehicle abilities
        /// except move; elsewhere it lists only move. Site abilities are added, then the list is
        /// sorted by DisplayPriority, highest first.
        /// </summary>
        private List<GeoAbility> GetContextualAbilities(GeoSite site)
        {
            List<GeoAbility> abilities = new List<GeoAbility>();

            var allVehicleAbilities = this.SelectedVehicle.GetAbilities<GeoAbility>();
            // The vehicle must have a MoveVehicleAbility; First() throws InvalidOperationException
            // otherwise.
            var moveAbility = (MoveVehicleAbility)allVehicleAbilities.Where(a => a is MoveVehicleAbility).First();

            if (this.SelectedVehicle.CurrentSite == site)
            {
                abilities.AddRange(allVehicleAbilities);
                abilities.Remove(moveAbility);
            }
            else
            {
                abilities.Add(moveAbility);
            }

            if (site != null)
            {
                // Until haven details are unlocked, that single site ability is filtered out.
                if (Context.View.HavenDetailsFunctionalityUnlocked)
                {
                    abilities.AddRange(site.GetAbilities<GeoAbility>());
                }
                else
                {
                    var havenDetails = site.GetAbility<HavenDetailsAbility>();
                    abilities.AddRange(site.GetAbilities<GeoAbility>().Where(a => a != havenDetails));
                }
            }

            // hide refueling abilities when fuel is infinite
            if (GeoNavComponent.InfFuel)
            {
                abilities.RemoveAll(p => p is EmergencyRefuelAbility || (p is BuildAddonAbility && (p as BuildAddonAbility).BuildAddonAbilityDef.AddonDef.Refill));
            }

            // A travelling vehicle cannot launch a mission from the menu; the vehicle must have a
            // LaunchMissionAbility or First() throws.
            if (this.SelectedVehicle.Travelling)
            {
                var launchAbility = (LaunchMissionAbility)allVehicleAbilities.Where(a => a is LaunchMissionAbility).First();
                abilities.Remove(launchAbility);
            }

            // Descending sort: priorities 1, 5, 3 come out as 5, 3, 1.
            abilities.Sort((x, y) => y.DisplayPriority - x.DisplayPriority);

            return abilities;
        }
        #endregion

        #region Vehicle Selector Module Implementation

        /// <summary>
        /// Cycling is delegated to the view, which chooses the next vehicle and reselects it.
        /// </summary>
        private void OnCycleNextVehicle()
        {
            Context.View.SelectVehicleIndexRotation(true);
        }

        private void OnCyclePreviousVehicle()
        {
            Context.View.SelectVehicleIndexRotation(false);
        }

        /// <summary>
        /// charIndex must be within the vehicle's character count, or ElementAt throws
        /// ArgumentOutOfRangeException; the equip state is pushed on top with the whole crew.
        /// </summary>
        private void OnVehicleSoldierSlotClicked(int charIndex)
        {
            GeoCharacter character = this.SelectedVehicle.Characters.ElementAt(charIndex);
            Context.View.ToEquipSoldierState(character, this.SelectedVehicle.Characters, StateStackAction.PushOnTop);
        }

        private void OnVehicleSoldierCharInfoClicked(int charIndex)
        {
            GeoCharacter character = this.SelectedVehicle.Characters.ElementAt(charIndex);
            UIStateGeoCharacterStatus charInfo = new UIStateGeoCharacterStatus(character, false);
            SwitchToState(charInfo, Base.UI.StateStackAction.PushOnTop);
        }

        private void OnVehicleAircraftElementClicked(int aircraftIndex)
        {
            // Uses the same VehicleID ordering as GetFactionVehicles, so the clicked index maps to
            // the vehicle shown at that position.
            GeoVehicle vehicle = Context.ViewerFaction.Vehicles.OrderBy(v => v.VehicleID).ElementAt(aircraftIndex);
            this.SelectVehicle(vehicle, true);
        }

        private void OnVehicleFocusCurrentAircraftClicked()
        {
            Context.View.ChaseTarget(this.SelectedVehicle, false);
        }

        #endregion

        private void OnCameraDragging(bool dragging)
        {
            if (this._isCameraDragging != dragging)
            {
                this._isCameraDragging = dragging;
            }
        }

        /// <summary>
        /// In deployment mode the section bar stays in the hierarchy but is made invisible,
        /// non-interactive and transparent to raycasts through its CanvasGroup.
        /// </summary>
        private void ShowTabModules()
        {
            bool isVisible = !Context.View.SetUiInDeploymentMode;
            this._sectionBarModule.GetComponent<CanvasGroup>().interactable = isVisible;
            this._sectionBarModule.GetComponent<CanvasGroup>().alpha = isVisible ? 1 : 0;
            this._sectionBarModule.GetComponent<CanvasGroup>().blocksRaycasts = isVisible;
        }


        #endregion

        /// <summary>
        /// Reusable point buffer for DrawCurrentPath and DrawPathToSite, which clear it before each
        /// draw.
        /// </summary>
        private List<Vector3> _pathCollection = new List<Vector3>();
        /// <summary>
        /// Site under the cursor, set by OnSiteMouseHover. While non-null, UpdateState draws a
        /// preview path to it instead of the current route.
        /// </summary>
        private GeoSite _siteHover = null;
    }
}
