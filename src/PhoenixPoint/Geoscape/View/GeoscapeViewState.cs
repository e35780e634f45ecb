/*
 * Base class for geoscape view states run by a StateStack. Push stores the stack and context.
 * Enter subscribes to input and resets the view's input state, and Exit unsubscribes, so only
 * entered states receive input. During a frame, input events only set sticky select and cancel
 * flags. Update consumes them once per frame: a cancel returns to the previous state unless a
 * subclass disables that, and otherwise select and cancel reach the subclass hooks only while the
 * cursor is away from GUI. Subclasses customise behaviour through the protected virtual hooks and
 * flag properties.
 */
using System;
using Base.Input;
using Base.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PhoenixPoint.Geoscape.View
{
    public class GeoscapeViewState : IState<GeoscapeViewContext>
    {
        protected bool CursorOverGui { get; private set; }

        protected GeoscapeViewContext Context { get; private set; }

        /// <summary>
        /// When true, a pending cancel switches to the previous state, and OnCancel is not called
        /// for that frame.
        /// </summary>
        protected virtual bool ProcessBackToPreviousState
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// When true, select and cancel reach the hooks even while the cursor is over GUI.
        /// </summary>
        protected virtual bool AlwaysProcessSelectCancel
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// When true, Update restores the last GUI selection whenever the EventSystem loses it.
        /// </summary>
        protected virtual bool PreventGuiToLoseFocus
        {
            get
            {
                return false;
            }
        }

        protected GeoscapeModulesData _geoscapeModules
        {
            get
            {
                return this.Context.View.GeoscapeModules;
            }
        }

        protected CommonModulesData _commonModules
        {
            get
            {
                return this.Context.View.CommonModules;
            }
        }

        public void Update()
        {
            // The subclass is told when the cursor enters or leaves GUI. If that hook switches
            // state, pending input is dropped and this state stops for the frame.
            bool overGui = this.Context.View.IsCursorOverGui();
            if (overGui != this.CursorOverGui)
            {
                this.CursorOverGui = overGui;
                this.OnCursorOverGui(overGui);
                if (this._stateStack.CurrentState != this)
                {
                    this._selectEventPending = (this._cancelEventPending = false);
                    return;
                }
            }

            if (this.ProcessBackToPreviousState && this._cancelEventPending)
            {
                // Cancel takes precedence, and any select from the same frame is dropped.
                this._selectEventPending = false;
                this._cancelEventPending = false;
                this.SwitchToPreviousState();
            }
            else
            {
                // Over GUI, select and cancel are discarded, but UpdateState still runs.
                if (!overGui || this.AlwaysProcessSelectCancel)
                {
                    if (this._selectEventPending)
                    {
                        this.OnSelect();
                    }
                    if (this._cancelEventPending)
                    {
                        this.OnCancel();
                    }
                    // A hook that switched states ends processing before UpdateState.
                    if (this._stateStack.CurrentState != this)
                    {
                        this._selectEventPending = (this._cancelEventPending = false);
                        return;
                    }
                }
                
                // Both flags are cleared every frame, so each event is handled at most once.
                this._selectEventPending = (this._cancelEventPending = false);
                if (this.PreventGuiToLoseFocus)
                {
                    // Restores the remembered selection if the current one is cleared; otherwise
                    // the current selection, even a null one, is remembered.
                    if (EventSystem.current.currentSelectedGameObject == null && this._lastGuiSelected != null)
                    {
                        EventSystem.current.SetSelectedGameObject(this._lastGuiSelected);
                    }
                    else
                    {
                        this._lastGuiSelected = EventSystem.current.currentSelectedGameObject;
                    }
                }
                this.UpdateState();
            }
        }

        public void Push(StateStack<GeoscapeViewContext> stateStack)
        {
            // Push must come before Enter, because Enter reads the Context set here.
            this._stateStack = stateStack;
            this.Context = stateStack.Context;
            this.PushState();
        }

        public void Enter(StateStack<GeoscapeViewContext> stateStack)
        {
            this.Context.Input.EventHandlers.AddUnique(new InputController.HandlerMethod(this.OnInputEventInternal), 0);
            this.Context.View.SetInputState("None");
            this.EnterState();
        }

        public void Exit(StateStack<GeoscapeViewContext> stateStack)
        {
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in Enter.
            this.Context.Input.EventHandlers.Remove(new InputController.HandlerMethod(this.OnInputEventInternal));
            this.ExitState();
        }

        public void Pop(StateStack<GeoscapeViewContext> stateStack)
        {
            this.PopState();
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

        protected void SwitchToState(GeoscapeViewState newState, StateStackAction stackAction)
        {
            this._stateStack.SwitchToState(newState, stackAction);
        }

        protected void SwitchToPreviousState()
        {
            // With no previous state on the stack, the view resets its state instead.
            if (this._stateStack.HasPreviousState)
            {
                this._stateStack.SwitchToPreviousState();
                return;
            }
            this.Context.View.ResetViewState(null);
        }

        private bool OnInputEventInternal(InputEvent ev)
        {
            // Flags stay set until Update clears them. Select fires on release, cancel on press.
            // Quick save, quick load and the help screen act immediately, whatever the GUI state.
            if (!this._selectEventPending)
            {
                this._selectEventPending = (ev.Type == InputEventType.Released && ev.Name == "Select");
            }
            if (!this._cancelEventPending)
            {
                this._cancelEventPending = (ev.Type == InputEventType.Pressed && ev.Name == "Cancel");
            }
            if (ev.Type == InputEventType.Pressed && ev.Name == "QuickSave")
            {
                Context.View.QuickSaveGame();
            }
            if (ev.Type == InputEventType.Pressed && ev.Name == "QuickLoad")
            {
                Context.View.QuickLoadGame();
            }
            if (ev.Type == InputEventType.Pressed && ev.Name == "ShowGeoscapeHelpScreen")
            {
                Context.View.ShowHelpScreen();
            }
            return this.OnInputEvent(ev);
        }

        /// <summary>
        /// GUI object last selected, restored when PreventGuiToLoseFocus is true.
        /// </summary>
        private GameObject _lastGuiSelected;

        private StateStack<GeoscapeViewContext> _stateStack;

        private bool _selectEventPending;

        private bool _cancelEventPending;
    }
}
