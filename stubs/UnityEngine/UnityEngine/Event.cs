// Stand-in of the Unity engine's Event: the immediate-mode GUI event being handled. No GUI events are
// sent here, so there is no current event.
namespace UnityEngine
{
    public class Event
    {
        public static Event current => null;

        public EventType type { get; set; }
    }
}
