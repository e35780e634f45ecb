/*
 * Queues view state switch requests by priority and runs them one at a time.
 * ProcessQueriedStateSwitch pushes the next request on top of the stack, optionally pausing the
 * game first. No further request starts until FinishCurrentStateSwitch clears the current one and
 * returns to the previous state.
 */
using System.Collections.Generic;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View
{
    public class GeoscapeViewSwitchQuery
    {
        public GeoscapeViewSwitchQuery(GeoscapeView view, StateStack<GeoscapeViewContext> statesStack)
        {
            _statesStack = statesStack;
            _view = view;
        }

        public void ProcessQueriedStateSwitch()
        {
            // Only one request runs at a time; until it is finished, this call does nothing.
            if (this._currentStateSwitchRequest != null)
            {
                return;
            }

            _currentStateSwitchRequest = GetNextQueriedStateSwitch();
            if (this._currentStateSwitchRequest == null)
            {
                return;
            }
            if (_currentStateSwitchRequest.PauseGame)
            {
                _view.RequestGamePause();
            }

            _statesStack.SwitchToState(this._currentStateSwitchRequest.State, StateStackAction.PushOnTop);
        }

        public void QueryStateSwitch(GeoscapeViewStateSwitchRequest request)
        {
            // The request is inserted before the first one with lower priority. Higher priorities
            // run first, and equal priorities keep arrival order. Example: [5, 2] plus a new 2
            // finds no lower entry and appends, giving [5, 2, 2]; a new 3 then goes in at index 1,
            // giving [5, 3, 2, 2].
            int insertIndex = this._viewStateSwitchRequests.FindIndex((GeoscapeViewStateSwitchRequest r) => r.Priority < request.Priority);
            if (insertIndex < 0)
            {
                insertIndex = this._viewStateSwitchRequests.Count;
            }
            this._viewStateSwitchRequests.Insert(insertIndex, request);
            Debug.Log(string.Format("Queuerd state switch {0} with priority {1}", request.State, request.Priority));
        }

        private GeoscapeViewStateSwitchRequest GetNextQueriedStateSwitch()
        {
            if (this._viewStateSwitchRequests.Count == 0)
            {
                return null;
            }
            GeoscapeViewStateSwitchRequest result = this._viewStateSwitchRequests[0];
            this._viewStateSwitchRequests.RemoveAt(0);
            return result;
        }

        public void FinishCurrentStateSwitch()
        {
            this._currentStateSwitchRequest = null;
            // Returns to the state below the pushed one. The next queued request starts on a later
            // ProcessQueriedStateSwitch call.
            this._statesStack.SwitchToPreviousState();
        }

        private readonly StateStack<GeoscapeViewContext> _statesStack;

        private readonly GeoscapeView _view;

        private GeoscapeViewStateSwitchRequest _currentStateSwitchRequest;

        private List<GeoscapeViewStateSwitchRequest> _viewStateSwitchRequests = new List<GeoscapeViewStateSwitchRequest>();
    }
}
