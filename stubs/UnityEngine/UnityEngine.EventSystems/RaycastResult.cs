// Stand-in of the Unity engine's RaycastResult: one UI object under a pointer, as a raycaster reports it.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;

        public bool isValid => gameObject != null;

        public void Clear()
        {
            this = default;
        }
    }
}
