// Stand-in of the Unity engine's Event: the immediate-mode GUI event being handled. There is one, a
// Repaint, while EngineLoop runs the OnGUI pass (GUI.RunPass); none outside it.
namespace UnityEngine
{
    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type { get; set; }
    }
}
