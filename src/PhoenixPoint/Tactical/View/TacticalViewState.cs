/*
 * Base class for tactical UI states run by a state stack. Push stores the stack and its context
 * and binds fields once, Enter subscribes an input handler and Exit removes it, so only entered
 * states see input. The handler only latches Select releases and Cancel presses, and runs quick
 * save and load. Update consumes those latches each frame: it steps back to the previous state or
 * calls OnSelect and OnCancel when the cursor is off the GUI, then runs the subclass hook. Static
 * helpers find revealed actors, classify ground targeting and order targets by angle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Input;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.UI;
using PhoenixPoint.Tactical.View.ViewStates;
using UnityEngine;

namespace PhoenixPoint.Tactical.View
{
    public abstract class TacticalViewState : IState<TacticalViewContext>
    {
        /// <summary>
        /// Last value seen by Update; only a change calls OnCursorOverGui.
        /// </summary>
        protected bool CursorOverGui { get; private set; }
        protected TacticalViewContext Context { get; private set; }

        protected virtual bool ShowSquareSelection => true;

        protected virtual bool ProcessBackToPreviousState => true;

        protected virtual bool PreventGuiToLoseFocus => false;

        public virtual bool HandlesGameOver => false;
        protected TacticalModulesData _tacticalModules { get { return Context.View.TacticalModules; } }
        protected CommonModulesData _commonModules { get { return Context.View.CommonModules; } }

        /// <summary>
        /// Selection restored when the event system loses it; used only while PreventGuiToLoseFocus
        /// is true.
        /// </summary>
        private GameObject _lastGuiSelected;

        private StateStack<TacticalViewContext> _stateStack;
        /// <summary>
        /// Set by the input handler and cleared by Update every frame, so each press is handled at
        /// most once.
        /// </summary>
        private bool _selectEventPending;
        private bool _cancelEventPending;
        /// <summary>
        /// Guards BindFields so pushing the same instance again does not bind its fields a second
        /// time.
        /// </summary>
        private bool _fieldsBound;


        /// <summary>
        /// Any hook that switches states ends this frame's work early, because after the switch
        /// this instance is no longer the current state.
        /// </summary>
        public void Update()
        {
            bool cursorOverGui = Context.View.IsCursorOverGUI();
            if (cursorOverGui != CursorOverGui)
            {
                CursorOverGui = cursorOverGui;
                OnCursorOverGui(cursorOverGui);
                // OnCursorOverGui may have switched states
                if (_stateStack.CurrentState != (IState<TacticalViewContext>) this)
                    return;
            }

            // Cancel takes priority over select: both latches clear and the stack steps back,
            // skipping OnSelect, OnCancel and UpdateState this frame.
            if (ProcessBackToPreviousState && _cancelEventPending)
            {
                _selectEventPending = false;
                _cancelEventPending = false;
                SwitchToPreviousState();
                return;
            }

            if (!cursorOverGui)
            {
                if (_selectEventPending)
                    OnSelect();
                if (_cancelEventPending)
                    OnCancel();
                // OnSelect & OnCancel may have switched states
                if (_stateStack.CurrentState != (IState<TacticalViewContext>) this)
                    return;
            }

            // Cleared even when the cursor was over the GUI, so clicks made on the GUI are dropped
            // rather than reaching OnSelect or OnCancel on a later frame.
            _selectEventPending = _cancelEventPending = false;

            // When nothing is selected, the remembered object is reselected; otherwise the current
            // selection is remembered for next time.
            if (PreventGuiToLoseFocus)
            {
                if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null && _lastGuiSelected != null)
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_lastGuiSelected);
                else
                    _lastGuiSelected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            }

            UpdateState();
        }

        /// <summary>
        /// Must run before Enter, because Enter reads the Context assigned here.
        /// </summary>
        public void Push(StateStack<TacticalViewContext> stateStack)
        {
            _stateStack = stateStack;
            Context = stateStack.Context;
            if (!_fieldsBound)
            {
                Context.View.BindFields(this);
                _fieldsBound = true;
            }
            PushState();
        }

        public void Enter(StateStack<TacticalViewContext> stateStack)
        {
            Debug.Log((object) $"Entering UI state {GetType().Name}. Stack contents: {(object) stateStack}");
            // AddUnique keeps a state that is entered again from getting each event twice.
            Context.Input.EventHandlers.AddUnique(OnInputEventInternal);
            Context.View.SetInputState("None");
            EnterState();
        }

        public void Exit(StateStack<TacticalViewContext> stateStack)
        {
            Debug.Log((object) $"Exiting UI state {GetType().Name}. Stack contents: {(object) stateStack}");
            Context.Input.EventHandlers.Remove(OnInputEventInternal);
            ExitState();
        }

        public void Pop(StateStack<TacticalViewContext> stateStack)
        {
            PopState();
        }

        protected virtual void PushState()
        {
        }

        protected virtual void EnterState()
        {
        }

        protected virtual void ExitState()
        {
        }

        protected virtual void PopState()
        {
        }

        protected virtual void UpdateState()
        {
        }

        protected virtual void OnSelect()
        {
        }

        protected virtual void OnCancel()
        {
        }

        protected virtual void OnCursorOverGui(bool overGui)
        {
        }

        protected virtual bool OnInputEvent(InputEvent ev)
        {
            return false;
        }

        protected void SwitchToState(TacticalViewState newState, StateStackAction stackAction)
        {
            _stateStack.SwitchToState(newState, stackAction);
        }

        protected void SwitchToPreviousState()
        {
            _stateStack.SwitchToPreviousState();
        }

        /// <summary>
        /// Latches are only ever set here and cleared by Update. Select counts on release but
        /// Cancel on press. Quick save and quick load work in every entered state. The subclass's
        /// OnInputEvent result is returned to the input controller.
        /// </summary>
        private bool OnInputEventInternal(InputEvent ev)
        {
            if (!_selectEventPending)
                _selectEventPending = ev.Type == InputEventType.Released && ev.Name == "Select";
            if (!_cancelEventPending)
                _cancelEventPending = ev.Type == InputEventType.Pressed && ev.Name == "Cancel";

            if (ev.Type == InputEventType.Pressed && ev.Name == "QuickSave")
            {
                Context.View.QuickSaveGame();
            }
            if (ev.Type == InputEventType.Pressed && ev.Name == "QuickLoad")
            {
                Context.View.QuickLoadGame();
            }

            return OnInputEvent(ev);
        }

        protected static IEnumerable<TacticalActorBase> GetActorsInLOS(TacticalActorBase actor,
            TacticalTargetData targetData, bool includeDeadActors = false)
        {
            FactionRelation factionRelation = targetData.GetFactionRelation();
            return GetActorsInLOS(actor, factionRelation, includeDeadActors);
        }

        /// <summary>
        /// Takes actors the faction has revealed for the given relation, keeping only those in play
        /// and interactable.
        /// </summary>
        protected static IEnumerable<TacticalActorBase> GetActorsInLOS(TacticalActorBase actor,
            FactionRelation relation, bool includeDeadActors = false)
        {
            return actor.TacticalFaction.Vision.GetKnownActors(KnownState.Revealed, relation, includeDeadActors)
                .Where(a => a.InPlay && a.Interactable);
        }

        /// <summary>
        /// Every null link in the ability, weapon and damage-type chain ends as a null damage type,
        /// which counts as ground targeting; otherwise only parabola, cone and sphere delivery do.
        /// </summary>
        protected static bool IsTargetingGround(ShootAbility shootAbility)
        {
            DamageDeliveryType? damageType = shootAbility?.Weapon?.WeaponDef.DamagePayload.DamageDeliveryType;
            if (damageType != null)
            {
                return damageType == DamageDeliveryType.Parabola
                    || damageType == DamageDeliveryType.Cone
                    || damageType == DamageDeliveryType.Sphere;
            }

            return true;
        }

        /// <summary>
        /// Orders targets by their angle around the up axis, starting from the target closest to
        /// startingPos. Every target must have an Actor.
        /// </summary>
        protected static void SortTargets(Vector3 startingPos, List<TacticalAbilityTarget> targets)
        {
            if (targets.Count <= 1)
                return;

            // find closest target
            TacticalAbilityTarget first = targets[0];
            float shortestDistance = Vector3.Distance(first.Actor.Pos, startingPos);
            foreach (var target in targets)
            {
                float distance = Vector3.Distance(target.Actor.Pos, startingPos);
                if (distance < shortestDistance)
                {
                    first = target;
                    shortestDistance = distance;
                }
            }

            Vector3 firstTargetDir = first.Actor.Pos - startingPos;
            firstTargetDir.Normalize();
            // Each angle from SignedAngle is mapped into 0 to 360, so the closest target sorts
            // first. For example, a target at -90 degrees becomes 270 and comes after one at 90.
            targets.Sort((v1, v2) =>
            {
                Vector3 v1Dir = (v1.Actor.Pos - startingPos).normalized;
                Vector3 v2Dir = (v2.Actor.Pos - startingPos).normalized;
                float v1Angle = Vector3.SignedAngle(firstTargetDir, v1Dir, Vector3.up);
                float v2Angle = Vector3.SignedAngle(firstTargetDir, v2Dir, Vector3.up);
                if (v1Angle < 0)
                    v1Angle += 360.0f;
                if (v2Angle < 0)
                    v2Angle += 360.0f;
                // The difference is floored, so a pair 10.2 and 10.5 gives -1 one way and 0 the
                // other.
                return Mathf.FloorToInt(v1Angle - v2Angle);
            });
        }

        /// <summary>
        /// Activates the ability and refreshes the squad's action and will points. If the current
        /// state did not change during activation, it switches to a waiting state, which runs the
        /// optional callback with this ability, using ClearStackAndPush by default.
        /// </summary>
        protected virtual void ActivateAbility(TacticalAbility ability, TacticalAbilityTarget target, StateStackAction stateStackActionToApply = StateStackAction.ClearStackAndPush, Func<TacticalAbility, bool> onAbilityFinishedExecutionHandler = null)
        {
            if (ability is ShootAbility)
                _ = PhoenixPoint.Common.Entities.IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter;
            if (ability is EndTurnAbility)
                _ = PhoenixPoint.Common.Entities.IgnoredAbilityDisabledStatesFilter.IgnoreOffMapFilter;
            
            // Captured before Activate so the check below can tell whether activation already
            // switched states.
            IState<TacticalViewContext> state = _stateStack.CurrentState;

            ability.Activate(target);
            Context.View.UpdateSquadMembersActionAndWillPoints();

            if (_stateStack.CurrentState == state) // if the state wasn't changed as a result of activating the ability
            {
                SwitchToState(onAbilityFinishedExecutionHandler != null
                    ? new UIStateWaiting(() => onAbilityFinishedExecutionHandler(ability)) : new UIStateWaiting(), stateStackActionToApply);
            }
        }
        
        /// <summary>
        /// Takes the cursor hit, clamps it to the ability's range around the actor, optionally
        /// snaps it to the grid, then nudges it 0.05 back toward the actor and 0.05 up. Example:
        /// actor at origin, hit at (10,0,0), range 6 gives (6,0,0), then (5.95,0.05,0).
        /// </summary>
        protected Vector3 GetCursorTargetPosition(TacticalAbility ability, SelectionInfo selectionInfo)
        {
            Vector3 targetPosition = selectionInfo.RawHit.point;
            // A NaN hit means there is no valid point, so it is returned unchanged.
            if (Utl.IsNaN(targetPosition))
                return targetPosition;

            Vector3 toTarget = targetPosition - ability.TacticalActor.transform.position;
            // The direction is taken before clamping and is reused for the final nudge, even after
            // snapping.
            Vector3 toTargetNorm = toTarget.normalized;
            if (toTarget.magnitude > ability.OriginTargetData.Range)
                targetPosition = ability.TacticalActor.transform.position + toTargetNorm * ability.OriginTargetData.Range;
            if (ability.OriginTargetData.SnapResultPosition)
                targetPosition = TacticalMap.SnapXZToGrid(targetPosition);
            targetPosition -= toTargetNorm * 0.05f;
            targetPosition += Vector3.up * 0.05f;
            return targetPosition;
        }
    }
}
