/*
 * A queued view state with its priority. PauseGame can be set after construction and asks the view
 * to pause when the request starts.
 */
using Base.UI;

namespace PhoenixPoint.Geoscape.View
{
    public class GeoscapeViewStateSwitchRequest
    {
        public GeoscapeViewStateSwitchRequest(IState<GeoscapeViewContext> state, int priority = 0)
        {
            this.State = state;
            this.Priority = priority;
        }

        public readonly IState<GeoscapeViewContext> State;

        public readonly int Priority;

        public bool PauseGame;
    }
}
