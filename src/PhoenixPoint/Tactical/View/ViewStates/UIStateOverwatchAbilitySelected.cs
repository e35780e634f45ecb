/*
 * Drives the tactical UI while an overwatch ability is being aimed. Entering the state sets the
 * input state and overwatch visuals and subscribes to the confirmation button, navigation bar and
 * ability bar. Exiting removes those handlers and stops the cone drawing. Each update rebuilds the
 * targeting cone from the cursor position and the current spread angle, then draws the hover
 * marker. Input events widen or narrow the spread, cycle or pick abilities, or confirm; confirming
 * activates the overwatch with the last cone computed. Picking a different ability replaces this
 * state with a shooting or generic ability-selected state.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Input;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.UI.Abilities;
using PhoenixPoint.Tactical.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Tactical.View.ViewStates
{
    public class UIStateOverwatchAbilitySelected : TacticalViewState
    {
        /// <summary>
        /// Spread values are in radians. Every change moves the spread by this 5 degree step and is
        /// clamped to the 5 to 80 degree range below.
        /// </summary>
        private static readonly float _coneSpreadAngleStep = 5f * Mathf.Deg2Rad;

        private static readonly float _minConeSpreadAngle = 5f * Mathf.Deg2Rad;

        private static readonly float _maxConeSpreadAngle = 80f * Mathf.Deg2Rad;

        private OverwatchAbility _overwatchAbility;

        private TacticalAbilityTarget _abilityTarget;

        /// <summary>
        /// The starting spread is 20 degrees. Four increments give 40; from 75, one increment gives
        /// 80 and a further increment stays at 80 because of the clamp.
        /// </summary>
        private float _coneSpreadAngle = 20f * Mathf.Deg2Rad;

        /// <summary>
        /// Holds the last cone computed in UpdateState, and AbilityConfirmed activates with it.
        /// Confirming before any valid update uses the constructor's cone, which has only its tip
        /// set.
        /// </summary>
        private Cone _cone;

        protected override bool ProcessBackToPreviousState => false;

        private UIModuleAbilities _abilitiesModule => _tacticalModules.AbilitiesModule;

        private UIModuleAbilityConfirmationButton _abilityConfirmationButtonModule =>
            _tacticalModules.AbilityConfirmationButtonModule;

        private UIModuleActionBar _actionBarModule => _tacticalModules.ActionBarModule;

        private UIModuleEndTurnContainer _endTurnModule => _tacticalModules.EndTurnContainer;

        private UIModuleNavigation _navigationModule => _tacticalModules.NavigationModule;

        private UIModuleSpottedEnemies _spottedEnemiesModule => _tacticalModules.SpottedEnemiesModule;

        /// <summary>
        /// This is an optional restriction. When it is set, confirmation proceeds only if the
        /// grid-snapped base centre of the cone passes its check.
        /// </summary>
        public ForcedSelectionTarget ForcedSelectionTarget { get; set; }

        public UIStateOverwatchAbilitySelected(OverwatchAbility overwatchAbility)
        {
            _overwatchAbility = overwatchAbility;
            _abilityTarget = new TacticalAbilityTarget();
            // Until the first valid update replaces it, the cone has only its tip, placed at the
            // actor's vision point.
            _cone = new Cone
            {
                Tip = _overwatchAbility.TacticalActor.VisionPoint
            };
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("AbilitySelected");
            Context.View.SetInputState("OverwatchAbilitySelected");
            Context.View.SetOverwatchVisuals(true, true, false);
            // The third argument shows the confirmation button unless the ability's view
            // definition hides it.
            _abilityConfirmationButtonModule.SetAbility(_overwatchAbility, true,
                !_overwatchAbility.TacticalAbilityDef.ViewElementDef.HideConfirmationButton);
            // This handler is removed in ExitState; additions and removals must stay paired, or
            // re-entering the state would confirm twice.
            _abilityConfirmationButtonModule.OnAbilityConfirmed += AbilityConfirmed;
            _abilityConfirmationButtonModule.SetDescriptionApAndWpValues(_overwatchAbility, _overwatchAbility.PredictionActionPointCost);
            _actionBarModule.SetPredictions(_overwatchAbility.PredictionActionPointCost);
            _navigationModule.SetVisibleButtons(UIModuleNavigation.CharacterSelectedButtons);
            _navigationModule.OnButtonPress += OnNavigationButtonPress;
            _abilitiesModule.SelectedAbility = _overwatchAbility;
            _abilitiesModule.SetAbilities(_overwatchAbility.TacticalActor, Context.Input);
            _abilitiesModule.ShowGamepadHints(Context.Input.InputType == InputType.Joystick);
            _abilitiesModule.OnAbilitySelected += OnAbilitySelected;
            _spottedEnemiesModule.ResetTargetButtons();
        }

        protected override void ExitState()
        {
            _abilityConfirmationButtonModule.OnAbilityConfirmed -= AbilityConfirmed;
            _abilitiesModule.OnAbilitySelected -= OnAbilitySelected;
            _abilitiesModule.SelectedAbility = null;
            _navigationModule.OnButtonPress -= OnNavigationButtonPress;
            _endTurnModule.OnButtonPress -= EndTurn;
            Context.View.SetOverwatchVisuals(false, false, true);
            // Stops the hover marker that UpdateState redraws on every update.
            _overwatchAbility.SceneViewElement.StopDrawing();
        }

        protected override void OnCancel()
        {
            base.OnCancel();
            // Cancelling returns to character selection and clears the state stack, so earlier
            // states are not resumed.
            UIStateCharacterSelected state = new UIStateCharacterSelected(false, true);
            SwitchToState(state, StateStackAction.ClearStackAndPush);
        }

        protected override void UpdateState()
        {
            // While the ability is disabled, the cone keeps its last value.
            if (!this._overwatchAbility.IsEnabled())
            {
                return;
            }
            SelectionInfo selectionInfo = base.Context.View.SelectAtCursor();
            Vector3 cursorTargetPosition = GetCursorTargetPosition(this._overwatchAbility, selectionInfo);
            // A NaN position means there is no usable target under the cursor, so the previous
            // valid cone is kept.
            if (cursorTargetPosition.IsNaN())
            {
                return;
            }
            // The same cone goes to both fields, so the drawn marker and a later confirmation
            // match.
            this._cone = (this._abilityTarget.Cone = this._overwatchAbility.GetAbilityTargetCone(cursorTargetPosition, this._coneSpreadAngle));
            ((ConeAbilitySceneViewElement)this._overwatchAbility.SceneViewElement).DrawHoverMarker(base.Context, this._abilityTarget);
        }

        protected override bool OnInputEvent(InputEvent ev)
        {
            if (ev.Type == InputEventType.AxisUpdate)
            {
                // Only the sign of the axis is used, so any nonzero value moves exactly one step
                // per event. For example, an axis value of 0.3 at 20 degrees gives 25 degrees.
                if (ev.Name == "OverwatchSpreadAxis" && !Utl.Equals(ev.AxisValue, 0f))
                {
                    float angleChange = _coneSpreadAngleStep * Mathf.Sign(ev.AxisValue);
                    this._coneSpreadAngle = Mathf.Clamp(this._coneSpreadAngle + angleChange, _minConeSpreadAngle,
                        _maxConeSpreadAngle);
                    return true;
                }
            }
            else
            {
                if (ev.Type == InputEventType.Pressed)
                {
                    // Cycling does not return true, so these presses fall through to the
                    // item-label check and then report the event as unhandled.
                    if (ev.Name == "PrevAbility")
                    {
                        this._abilitiesModule.CyclePrevAbility();
                    }
                    else if (ev.Name == "NextAbility")
                    {
                        this._abilitiesModule.CycleNextAbility();
                    }
                    else
                    {
                        // Gamepad select and activate confirm on press; the keyboard and mouse
                        // versions below confirm on release.
                        if (ev.Name == "SelectAbility" && ev.InputType == InputType.Joystick)
                        {
                            this.AbilityConfirmed();
                            return true;
                        }

                        if (ev.Name == "ActivateAbility" && ev.InputType == InputType.Joystick)
                        {
                            this.AbilityConfirmed();
                            return true;
                        }

                        if (ev.Name == "OverwatchSpreadIncrement")
                        {
                            this._coneSpreadAngle = Mathf.Clamp(this._coneSpreadAngle + _coneSpreadAngleStep,
                                _minConeSpreadAngle, _maxConeSpreadAngle);
                            return true;
                        }

                        if (ev.Name == "OverwatchSpreadDecrement")
                        {
                            this._coneSpreadAngle = Mathf.Clamp(this._coneSpreadAngle - _coneSpreadAngleStep,
                                _minConeSpreadAngle, _maxConeSpreadAngle);
                            return true;
                        }
                    }

                    if (ev.Name == "Show Item Labels" && ev.InputType == InputType.Joystick)
                    {
                        // The inventory opens only if the selected actor has an inventory ability,
                        // but the press is consumed either way.
                        if (Context.View.SelectedActor.GetAbility<InventoryAbility>() != null)
                        {
                            Context.View.ToInventoryViewState();
                        }
                        return true;
                    }
                }
                else if (ev.Type == InputEventType.Released && ev.InputType == InputType.KeyboardMouse)
                {
                    // A click is ignored while the cursor is over the GUI, so clicking a UI widget
                    // does not confirm the overwatch.
                    if (ev.Name == "Select" && !base.Context.View.IsCursorOverGUI())
                    {
                        this.AbilityConfirmed();
                        return true;
                    }

                    if (ev.Name == "SelectAbility")
                    {
                        this.AbilityConfirmed();
                        return true;
                    }

                    if (ev.Name == "ActivateAbility")
                    {
                        this.AbilityConfirmed();
                        return true;
                    }
                }
            }
            return false;
        }

        private void OnAbilitySelected(TacticalAbility ability)
        {
            // An ability that is not enabled, even with the no-valid-targets filter applied, still
            // opens the generic ability-selected state in place of this one.
            if (!ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
            {
                UIStateAbilitySelected state = new UIStateAbilitySelected(ability);
                base.SwitchToState(state, StateStackAction.ReplaceTop);
            }
            else
            {
                // Picking the overwatch ability again confirms it with the current cone.
                if (ability == _overwatchAbility)
                {
                    AbilityConfirmed();
                }
                else if (ability is ShootAbility shootAbility)
                {
                    Context.View.Markers.ClearGroundMarkers();
                    // Shots that target the ground get no preloaded targets; other shots pass
                    // their current target list.
                    List<TacticalAbilityTarget> preloadTargets = TacticalViewState.IsTargetingGround(shootAbility) ? null : ability.GetTargets().ToList();
                    UIStateShoot state = new UIStateShoot(ability, base.Context.View.SelectedActor, preloadTargets);
                    SwitchToState(state, StateStackAction.ReplaceTop);
                }
                else if (ability is InventoryAbility)
                {
                    Context.View.ToInventoryViewState();
                }
                else
                {
                    Context.View.Markers.ClearGroundMarkers();
                    UIStateAbilitySelected state = new UIStateAbilitySelected(ability);
                    base.SwitchToState(state, StateStackAction.ReplaceTop);
                }
            }
        }

        private void OnNavigationButtonPress(NavigationButtons button)
        {
            switch (button)
            {
                case NavigationButtons.EndTurn:
                    EndTurn();
                    break;
                case NavigationButtons.RotateCameraClockwise:
                    RotateCameraClockwise();
                    break;
                case NavigationButtons.RotateCameraCntrClockwise:
                    RotateCameraCntrClockwise();
                    break;
                case NavigationButtons.ShowOptions:
                    ShowOptions();
                    break;
            }
        }

        private void ShowOptions()
        {
            SwitchToState(new UIStateTacticalOptions(), StateStackAction.PushOnTop);
        }

        private void RotateCameraCntrClockwise()
        {
            // Negative rotates counter-clockwise; RotateCameraClockwise passes 1.
            base.Context.CameraDirector.Hint(Base.Cameras.CameraHint.Rotate, -1);
        }

        private void RotateCameraClockwise()
        {
            base.Context.CameraDirector.Hint(Base.Cameras.CameraHint.Rotate, 1);
        }

        private void EndTurn()
        {
            _endTurnModule.PlayEndTurnSound();
            // The end turn is only requested from the viewer faction; this state does not switch
            // away by itself.
            base.Context.View.ViewerFaction.RequestEndTurn();
        }

        private void AbilityConfirmed()
        {
            // Activation needs the ability to be enabled and, if ForcedSelectionTarget is set, its
            // approval of the snapped base centre. Otherwise nothing happens. A new target wraps
            // _cone rather than reusing _abilityTarget.
            if (_overwatchAbility.IsEnabled() && (this.ForcedSelectionTarget == null || this.ForcedSelectionTarget.CheckSelectionTarget(TacticalMap.SnapXZToGrid(this._cone.BaseCenter))))
            {
                ActivateAbility(_overwatchAbility, new TacticalAbilityTarget
                {
                    Cone = _cone
                });
            }
        }
    }
}
