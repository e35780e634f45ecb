// Stand-in of the Unity engine's RaycastResult: one UI object under a pointer, as a raycast reports it.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
