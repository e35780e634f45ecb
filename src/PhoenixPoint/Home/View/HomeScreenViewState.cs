/*
 * Base class for every home-screen menu state on the view's stack. Input events are not acted on
 * when they arrive: the handler only latches Select (on release) and Cancel (on press), runs quick
 * load at once, and Update then uses the flags once per frame. On cancel Update returns to the
 * previous state, or it calls the OnSelect and OnCancel hooks, and then calls UpdateState. Push,
 * Enter, Exit and Pop wrap empty virtual hooks. The input handler is added on Enter and removed on
 * Exit, so a state gets input only between those two calls.
 */
using Base.Input;
using Base.Platforms;
using Base.UI;
using Base.UI.MessageBox;
using PhoenixPoint.Home.View.ViewModules;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PhoenixPoint.Home.View;

public class HomeScreenViewState : IState<HomeScreenViewContext>
{
    /// <summary>
    /// The last GUI object that held selection; it is restored when PreventGuiToLoseFocus is on and
    /// the selection becomes empty.
    /// </summary>
    private GameObject _lastGuiSelected;

    private StateStack<HomeScreenViewContext> _stateStack;

    /// <summary>
    /// Set by OnInputEventInternal and cleared in Update, so several events within one frame count
    /// as a single select.
    /// </summary>
    private bool _selectEventPending;

    private bool _cancelEventPending;

    /// <summary>
    /// Makes BindFields run only once per instance, even when the same state object is pushed
    /// again.
    /// </summary>
    private bool _fieldsBound;

    protected bool CursorOverGui { get; private set; }

    protected HomeScreenViewContext Context { get; private set; }

    protected virtual bool ProcessBackToPreviousState => true;

    /// <summary>
    /// When true, the select and cancel hooks run even while the cursor is over GUI.
    /// </summary>
    protected virtual bool AlwaysProcessSelectCancel => false;

    protected virtual bool PreventGuiToLoseFocus => false;

    protected CommonModulesData _commonModules => Context.View.CommonModules;

    protected HomeScreenModulesData _homeScreenModules => Context.View.HomeScreenModules;

    public void Update()
    {
        bool isCursorOverGui = Context.View.IsCursorOverGui();
        // The hook fires only when the cursor crosses a GUI boundary. If the hook switched state,
        // this state stops the rest of its update.
        if (isCursorOverGui != CursorOverGui)
        {
            CursorOverGui = isCursorOverGui;
            OnCursorOverGui(isCursorOverGui);
            if (_stateStack.CurrentState != this)
            {
                return;
            }
        }
        // With back navigation on, cancel comes first: both flags are dropped, so a select latched
        // in the same frame is ignored.
        if (ProcessBackToPreviousState && _cancelEventPending)
        {
            _selectEventPending = false;
            _cancelEventPending = false;
            SwitchToPreviousState();
            return;
        }
        // While the cursor is over GUI, and AlwaysProcessSelectCancel is off, the latched events
        // skip the hooks and are cleared below.
        if (!isCursorOverGui || AlwaysProcessSelectCancel)
        {
            if (_selectEventPending)
            {
                OnSelect();
            }
            if (_cancelEventPending)
            {
                OnCancel();
            }
            // OnSelect or OnCancel may have switched state, so this state stops updating.
            if (_stateStack.CurrentState != this)
            {
                return;
            }
        }
        // Both flags are cleared on every update that reaches this line, so each latched event is
        // handled at most once.
        _selectEventPending = (_cancelEventPending = false);
        if (PreventGuiToLoseFocus)
        {
            // Puts back the last selection when it was lost; otherwise it records the current one
            // for next time.
            if (EventSystem.current.currentSelectedGameObject == null && _lastGuiSelected != null)
            {
                EventSystem.current.SetSelectedGameObject(_lastGuiSelected);
            }
            else
            {
                _lastGuiSelected = EventSystem.current.currentSelectedGameObject;
            }
        }
        UpdateState();
    }

    public void Push(StateStack<HomeScreenViewContext> stateStack)
    {
        _stateStack = stateStack;
        Context = stateStack.Context;
        // Context has to be set before binding, because BindFields is reached through
        // Context.View.
        if (!_fieldsBound)
        {
            Context.View.BindFields(this);
            _fieldsBound = true;
        }
        PushState();
    }

    public void Enter(StateStack<HomeScreenViewContext> stateStack)
    {
        // AddUnique keeps the handler from being added twice if Enter runs again without Exit.
        Context.Input.EventHandlers.AddUnique(OnInputEventInternal);
        // Input state is reset to "None" before EnterState, which subclasses use to set their own
        // input state.
        Context.View.SetInputState("None");
        EnterState();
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

    protected void SwitchToState(HomeScreenViewState newState, StateStackAction stackAction)
    {
        _stateStack.SwitchToState(newState, stackAction);
    }

    /// <summary>
    /// When no earlier state exists, this resets to UIStateInitial, so back navigation never leaves
    /// the stack empty.
    /// </summary>
    protected void SwitchToPreviousState()
    {
        if (_stateStack.HasPreviousState)
        {
            _stateStack.SwitchToPreviousState();
        }
        else
        {
            Context.View.ResetViewState();
        }
    }

    private bool OnInputEventInternal(InputEvent ev)
    {
        // A latched flag is not overwritten by later events until Update clears it.
        if (!_selectEventPending)
        {
            _selectEventPending = ev.Type == InputEventType.Released && ev.Name == "Select";
        }
        if (!_cancelEventPending)
        {
            _cancelEventPending = ev.Type == InputEventType.Pressed && ev.Name == "Cancel";
        }
        // Quick load runs immediately in any entered state and is not held until Update.
        if (ev.Type == InputEventType.Pressed && ev.Name == "QuickLoad")
        {
            Context.View.QuickLoadGame();
        }
        // The subclass hook decides the value returned to the input controller; the base hook
        // returns false.
        return OnInputEvent(ev);
    }

    public void Exit(StateStack<HomeScreenViewContext> stateStack)
    {
        Context.Input.EventHandlers.Remove(OnInputEventInternal);
        ExitState();
    }

    public void Pop(StateStack<HomeScreenViewContext> stateStack)
    {
        PopState();
    }
}
