/*
 * Keeps a stack of UI states where only the top one is active. Pushing exits the old top and
 * enters the new one; popping exits and pops the top, then re-enters the state below; clearing
 * exits the top and pops every state. State callbacks run immediately, while OnExitState and
 * OnEnterState are queued during a switch and fired afterwards in queue order, so handlers see the
 * stack already changed. Update forwards to the top state.
 */
using System;
using System.Collections.Generic;

namespace Base.UI
{
    public enum StateStackAction
    {
        Push,
        ReplaceTop,
        ClearStackAndPush,
        /// <summary>
        /// PushOnTop has the same value as Push, so the switch handles both through the Push case.
        /// </summary>
        PushOnTop = Push
    }

    /// <summary>
    /// Passed to the enter and exit events; a state exited by SwitchToState is reported with Push
    /// even under ReplaceTop.
    /// </summary>
    public enum StateStackSwitchReason
    {
        Push,
        Pop,
        Clear
    }

    // Generic state stack from which a state can be popped and pushed states are applied on top
    public class StateStack<TContext>
    {
        #region Fields and Properties

        /// <summary>
        /// Returns null when the stack is empty rather than throwing, unlike Update.
        /// </summary>
        public IState<TContext> CurrentState
        {
            get
            {
                if (IsEmpty)
                {
                    return null;
                }

                // Always first state in the stack must be active.
                return _statesStack.Peek();
            }
        }

        /// <summary>
        /// Context which will be passed to a state constructor.
        /// </summary>
        public TContext Context { get; }

        /// <summary>
        /// Determines if the stack is empty.
        /// </summary>
        public bool IsEmpty => _statesStack.Count == 0;

        /// <summary>
        /// Determines if the stack has one more element (we use this method to determine if we need show a Back navigation button).
        /// </summary>
        public bool HasPreviousState => _statesStack.Count > 1;

        /// <summary>
        /// Handlers receive the state and reason from ProcessQueuedEvents, after all state
        /// callbacks of the switch have run.
        /// </summary>
        public delegate void StateStackStateHandler(IState<TContext> state, StateStackSwitchReason reason);
        public event StateStackStateHandler OnEnterState;
        public event StateStackStateHandler OnExitState;

        #endregion


        #region Variables

        /// <summary>
        /// Stack of states
        /// </summary>
        private readonly Stack<IState<TContext>> _statesStack = new Stack<IState<TContext>>();

        /// <summary>
        /// Collects notifications during a switch so that event handlers run only once the stack
        /// changes and state callbacks are complete.
        /// </summary>
        private Queue<SwitchStateEventParam> _eventQueue = new Queue<SwitchStateEventParam>();

        #endregion


        #region Lifecycle Methods
        public StateStack(TContext context)
        {
            Context = context;
        }

        #endregion


        #region Public Management Methods

        /// <summary>
        /// The default keeps the old top below the new state; ReplaceTop pops it first, and
        /// ClearStackAndPush empties the stack before the new state is pushed and entered.
        /// </summary>
        public void SwitchToState(IState<TContext> state, StateStackAction stackAction = StateStackAction.PushOnTop)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            // Captured before the switch, so the old top can still be notified after ReplaceTop
            // has removed it.
            var prevState = _statesStack.Count == 0 ? null : _statesStack.Peek();
            bool popped = false;

            switch (stackAction)
            {
                case StateStackAction.ReplaceTop:
                    if (_statesStack.Count > 0)
                    {
                        // On an empty stack, ReplaceTop acts like Push because there is nothing to
                        // pop.
                        _statesStack.Pop();
                        popped = true;
                    }
                    break;

                case StateStackAction.ClearStackAndPush:
                    Clear();
                    // Clear already exited the old top, so it is dropped here to avoid a second
                    // Exit.
                    prevState = null;
                    break;

                case StateStackAction.Push:
                    break;

                default:
                    throw new ArgumentException(nameof(stackAction), $"Unknown {nameof(StateStackAction)} value: {stackAction}");
            }

            //notify previous state
            if (prevState != null)
            {
                // A popped previous state gets Exit and then Pop.
                QueueExitStateEvent(prevState, StateStackSwitchReason.Push);
                prevState.Exit(this);
                if (popped)
                {
                    prevState.Pop(this);
                }
            }

            //switch to this state
            state.Push(this);
            // The new state's Push callback ran before this line, so CurrentState inside it still
            // returns whatever was on top after any ReplaceTop or Clear.
            _statesStack.Push(state);

            //notify that state is now active
            QueueEnterStateEvent(state, StateStackSwitchReason.Push);
            // Enter runs after the push, so CurrentState inside it is the new state.
            state.Enter(this);

            // For ReplaceTop on stack A,B with new state C, the order is B.Exit, B.Pop, C.Push,
            // C.Enter, then OnExitState(B, Push) and OnEnterState(C, Push).
            ProcessQueuedEvents();
        }

        public void SwitchToPreviousState()
        {
            // With fewer than two states this does nothing, so the bottom state is never popped
            // here; HasPreviousState reports the same condition.
            if (_statesStack.Count < 2)
            {
                return;
            }

            //remove current state
            var state = _statesStack.Pop();
            // Exit comes before Pop, matching the order SwitchToState uses when replacing the top.
            state.Exit(this);
            state.Pop(this);
            QueueExitStateEvent(state, StateStackSwitchReason.Pop);

            //activate new current state
            var newState = _statesStack.Peek();
            // The state below is entered again but gets no Push, since it never left the stack.
            newState.Enter(this);
            QueueEnterStateEvent(newState, StateStackSwitchReason.Pop);

            ProcessQueuedEvents();
        }

        /// <summary>
        /// Only the top state gets Exit, because lower states were exited when they were covered;
        /// every state gets Pop, top first. Exit events are queued but not fired here, so they fire
        /// with the next switch.
        /// </summary>
        public void Clear()
        {
            bool first = true;
            while (_statesStack.Count > 0)
            {
                var state = _statesStack.Pop();
                if (first)
                {
                    state.Exit(this);
                    first = false;
                }

                state.Pop(this);
                QueueExitStateEvent(state, StateStackSwitchReason.Clear);
            }
        }

        /// <summary>
        /// When using States, methods and transitions are called from MonoBehaviour Update.
        /// </summary>
        public void Update()
        {
            // Peek throws InvalidOperationException on an empty stack, so Update needs at least
            // one pushed state.
            _statesStack.Peek().Update();
        }

        public override string ToString()
        {
            // Lists states top first, because Stack enumerates from the top.
            return "StateStack: " + string.Join(", ", _statesStack);
        }

        #endregion


        #region Help Methods

        private void QueueEnterStateEvent(IState<TContext> state, StateStackSwitchReason reason)
        {
            _eventQueue.Enqueue(new SwitchStateEventParam
            {
                State = state,
                SwitchReason = reason
            });
        }

        private void QueueExitStateEvent(IState<TContext> state, StateStackSwitchReason reason)
        {
            _eventQueue.Enqueue(new SwitchStateEventParam
            {
                State = state,
                SwitchReason = reason,
                IsExitEvent = true
            });
        }

        /// <summary>
        /// Drains the queue first in, first out; with no subscriber, the null-conditional call
        /// drops the entry.
        /// </summary>
        private void ProcessQueuedEvents()
        {
            while (_eventQueue.Count > 0)
            {
                var param = _eventQueue.Dequeue();
                if (param.IsExitEvent)
                {
                    OnExitState?.Invoke(param.State, param.SwitchReason);
                }
                else
                {
                    OnEnterState?.Invoke(param.State, param.SwitchReason);
                }
            }
        }

        /// <summary>
        /// One queued notification; IsExitEvent selects which event fires.
        /// </summary>
        private struct SwitchStateEventParam
        {
            public IState<TContext> State;
            public bool IsExitEvent;
            public StateStackSwitchReason SwitchReason;
        }
        #endregion
    }
}
