// Stand-in of the Unity engine's EventType: the kind of an immediate-mode GUI event.
namespace UnityEngine
{
    public enum EventType
    {
        Repaint,
    }
}
