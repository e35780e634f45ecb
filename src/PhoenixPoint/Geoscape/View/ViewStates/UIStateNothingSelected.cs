/*
 * Runs the geoscape view while no actor is selected. On entry it clears the selection, initialises
 * the time, outliner, navigation, crosshair, diplomacy, resources and faction-tracker modules, and
 * subscribes to vehicle and site events that keep the outliner current. Picking an actor, either
 * with the cursor or from the outliner, pushes that actor's state on top of this one, so this
 * state stays underneath. Key input controls game speed, cycles vehicles and opens options. None
 * of these events is consumed, so other handlers still see them.
 */
using Base.Core;
using Base.Input;
using System;
using Base.Cameras;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.View;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine.UI;
using Base;
using Base.UI;
using Base.UI.MessageBox;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    public class UIStateNothingSelected : GeoscapeViewState
    {
        private UIModuleTimeControl _timeControlModule
        {
            get
            {
                return _geoscapeModules.TimeControlModule;
            }
        }

        private UIModuleOutliner _outlinerModule
        {
            get
            {
                return _geoscapeModules.OutlinerModule;
            }
        }

        private UIModuleInfoBar _resourcesModule
        {
            get
            {
                return _geoscapeModules.ResourcesModule;
            }
        }

        private UIModuleStatusBarMessages _statusBarMessagesModule
        {
            get
            {
                return _geoscapeModules.StatusBarMessagesModule;
            }
        }

        private UIModuleControllerCrosshair _controllerCrosshairModule
        {
            get
            {
                return _geoscapeModules.ControllerCrosshairModule;
            }
        }

        private UIModuleInputType _inputTypeModule
        {
            get
            {
                return _geoscapeModules.InputTypeModule;
            }
        }

        private UIModuleDiplomacyDisplay _diplomacyDisplayModule
        {
            get
            {
                return _geoscapeModules.DiplomacyDisplayModule;
            }
        }

        private UIModuleFactionAgendaTracker _factionTrackerModule
        {
            get
            {
                return _geoscapeModules.FactionDataTracker;
            }
        }

        private UIModuleNavigation _navigationModule
        {
            get
            {
                return _commonModules.NavigationModule;
            }
        }

        protected override bool ProcessBackToPreviousState
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Only the options button is shown in the navigation bar.
        /// </summary>
        private NavigationButtons _stateNavigationButtons = NavigationButtons.ShowOptions;

        protected override void EnterState()
        {
            base.Context.View.MainUILayer.SetActiveState("NothingSelected");
            base.Context.View.SetInputState("NothingSelected");
            // Entering this state always clears the selected actor.
            base.Context.View.SetSelectedActor(null, SelectActorCameraChaseMode.DetermineIfChaseIsNeeded);
            this._timeControlModule.Init(base.Context);
            this._statusBarMessagesModule.Context = base.Context;
            this._outlinerModule.Context = base.Context;
            this._outlinerModule.OutlinerActorSelected += OnOutlinerActorSelected;
            this._outlinerModule.RefreshOutliner();
            this._navigationModule.OnButtonPress += OnNavigationButtonPress;
            this._navigationModule.SetVisibleButtons(_stateNavigationButtons);
            // Joystick input gets the controller button layout; any other input type gets the
            // default one.
            this._navigationModule.SwitchButtonInterfaces(Context.Input.InputType == InputType.Joystick);
            this._controllerCrosshairModule.Context = base.Context;
            this._diplomacyDisplayModule.SetDiplomacyDisplay(base.Context);
            this._resourcesModule.Init(base.Context);
            this._factionTrackerModule.Init(base.Context);
            // These view events are unsubscribed again in ExitState, together with the outliner
            // and navigation handlers.
            base.Context.View.FactionVehicleTravelStarted += OnVehicleTravelStarted;
            base.Context.View.FactionVehicleArrived += OnVehicleArrived;
            base.Context.View.FactionSiteOwnerChanged += OnSiteOwnerChanged;
            Debug.Log("Geoscape UI State: NothingSelected");
        }

        protected override void ExitState()
        {
            this._resourcesModule.Done();
            base.Context.View.FactionVehicleTravelStarted -= OnVehicleTravelStarted;
            base.Context.View.FactionVehicleArrived -= OnVehicleArrived;
            base.Context.View.FactionSiteOwnerChanged -= OnSiteOwnerChanged;
            _outlinerModule.OutlinerActorSelected -= OnOutlinerActorSelected;
            _navigationModule.OnButtonPress -= OnNavigationButtonPress;
            _diplomacyDisplayModule.ClearDiplomacyDisplay();
            _factionTrackerModule.Uninit();
        }

        /// <summary>
        /// A click on empty space does nothing. If the view has no state for the clicked actor, the
        /// selection is ignored and this state stays active.
        /// </summary>
        protected override void OnSelect()
        {
            GeoscapeSelectionInfo geoscapeSelectionInfo = base.Context.View.SelectAtCursor(false);
            if (geoscapeSelectionInfo.Actor != null)
            {
                GeoscapeViewState geoscapeViewState = base.Context.View.GetProperViewStateForSelectedActor(geoscapeSelectionInfo.Actor, false);
                if (geoscapeViewState == null)
                {
                    return;
                }
                this.SwitchToState(geoscapeViewState, StateStackAction.PushOnTop);
            }
        }

        /// <summary>
        /// Cancel has no effect in this state.
        /// </summary>
        protected override void OnCancel()
        {

        }

        /// <summary>
        /// An input-type change updates the input module and the navigation buttons, then goes on
        /// to the pressed checks. The method always returns false, so no event is consumed here.
        /// </summary>
        protected override bool OnInputEvent(InputEvent ev)
        {
            if (ev.Type == InputEventType.InputTypeChanged)
            {
                _inputTypeModule.SetInputType(Context.View, ev.InputType);
                _navigationModule.SwitchButtonInterfaces(ev.InputType == InputType.Joystick);
            }
            if (ev.Type == InputEventType.Pressed)
            {
                if (ev.Name == "GeoscapeTimeBreak")
                {
                    _timeControlModule.OnPauseTimeKeyPressed();
                }
                else if (ev.Name == "GeoscapeTimeIncrement")
                {
                    _timeControlModule.OnTimeIncrease();
                }
                else if (ev.Name == "GeoscapeTimeDecrement")
                {
                    _timeControlModule.OnTimeDecrease();
                }
                else if (ev.Name == "PrevCharacter")
                {
                    // false steps to the previous vehicle in the rotation and true to the next,
                    // matching the PrevCharacter and NextCharacter actions.
                    Context.View.SelectVehicleIndexRotation(false);
                }
                else if (ev.Name == "NextCharacter")
                {
                    Context.View.SelectVehicleIndexRotation(true);
                }
                else if (ev.Name == "OptionsMenu")
                {
                    ShowOptions();
                }
            }
            return false;
        }

        /// <summary>
        /// Any change of site owner rebuilds the whole outliner, while vehicle departures and
        /// arrivals update just that vehicle's entry.
        /// </summary>
        private void OnSiteOwnerChanged(GeoSite site, GeoFaction prevOwner, GeoFaction owner)
        {
            this._outlinerModule.RefreshOutliner();
        }

        private void OnVehicleAdded()
        {
            this._outlinerModule.RefreshOutliner();
        }

        private void OnVehicleTravelStarted(GeoVehicle vehicle)
        {
            this._outlinerModule.VehicleTravelStarted(vehicle);
        }

        /// <summary>
        /// justPassing is not used; every arrival is passed on to the outliner.
        /// </summary>
        private void OnVehicleArrived(GeoVehicle vehicle, bool justPassing)
        {
            this._outlinerModule.VehicleArrived(vehicle);
        }

        private void OnOutlinerActorSelected(GeoActor actor)
        {
            GeoscapeViewState geoscapeViewState = base.Context.View.GetProperViewStateForSelectedActor(actor, false);
            if (geoscapeViewState == null)
            {
                return;
            }
            this.SwitchToState(geoscapeViewState, StateStackAction.PushOnTop);
        }

        /// <summary>
        /// Load, Save and ShowOptions have handlers; other buttons do nothing.
        /// </summary>
        private void OnNavigationButtonPress(NavigationButtons button)
        {
            switch (button)
            {
                case NavigationButtons.Load:
                    OnLoadGame();
                    break;
                case NavigationButtons.Save:
                    OnSaveGame();
                    break;
                case NavigationButtons.ShowOptions:
                    ShowOptions();
                    break;
            }
        }

        private void ShowOptions()
        {
            // Pushed on top of this state, which stays on the stack underneath the options.
            SwitchToState(new UIStateGeoscapeOptions(), StateStackAction.PushOnTop);
        }

        private void OnSaveGame()
        {
            // The quick save and quick load actions are delegated to the view.
            Context.View.QuickSaveGame();
        }

        private void OnLoadGame()
        {
            Context.View.QuickLoadGame();
        }
    }
}
