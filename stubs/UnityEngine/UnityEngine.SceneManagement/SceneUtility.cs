// Stand-in of the Unity engine's SceneUtility: the build settings list no scene, so no path is found.
namespace UnityEngine.SceneManagement
{
    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) => null;
    }
}
