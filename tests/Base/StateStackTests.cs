/*
 * Checks StateStack's order of calls: each State appends its name and callback to the list passed
 * in as the stack's Context, so the log shows every Push, Enter, Exit and Pop in order. The
 * OnEnterState and OnExitState events are recorded separately, along with their reason.
 */
using System.Collections.Generic;
using Base.UI;
using Xunit;

namespace Tests.Base
{
    public class StateStackTests
    {
        private class State : IState<List<string>>
        {
            private readonly string _name;
            public State(string name) { _name = name; }
            public void Push(StateStack<List<string>> stack) => stack.Context.Add(_name + ".Push");
            public void Enter(StateStack<List<string>> stack) => stack.Context.Add(_name + ".Enter");
            public void Exit(StateStack<List<string>> stack) => stack.Context.Add(_name + ".Exit");
            public void Pop(StateStack<List<string>> stack) => stack.Context.Add(_name + ".Pop");
            public void Update() { }
        }

        [Fact]
        public void PushReplaceAndPopCallTheStatesInOrderAndKeepTheBottom() {
            var log = new List<string>();
            var stack = new StateStack<List<string>>(log);
            var events = new List<string>();
            stack.OnEnterState += (s, reason) => events.Add("enter " + reason);
            stack.OnExitState += (s, reason) => events.Add("exit " + reason);
            var a = new State("A");
            var c = new State("C");

            stack.SwitchToState(a);
            stack.SwitchToState(new State("B"));
            stack.SwitchToState(c, StateStackAction.ReplaceTop);
            Assert.Same(c, stack.CurrentState);
            // Only the events from the two backward switches are kept.
            events.Clear();
            stack.SwitchToPreviousState();
            // With A left at the bottom, this second call changes nothing: no callback runs and no
            // event fires.
            stack.SwitchToPreviousState();

            // Pushing B over A only exits A; ReplaceTop exits and pops B before pushing C; going
            // back pops C and enters A again without a new Push.
            Assert.Equal(new[] {
                "A.Push", "A.Enter",
                "A.Exit", "B.Push", "B.Enter",
                "B.Exit", "B.Pop", "C.Push", "C.Enter",
                "C.Exit", "C.Pop", "A.Enter",
            }, log);
            Assert.Equal(new[] { "exit Pop", "enter Pop" }, events);
            Assert.Same(a, stack.CurrentState);
            Assert.False(stack.HasPreviousState);
        }
    }
}
