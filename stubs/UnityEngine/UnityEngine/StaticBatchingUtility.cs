// Stand-in of the Unity engine's StaticBatchingUtility: nothing is rendered, so there are no meshes to combine.
namespace UnityEngine
{
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }
}
