// Stand-in of the Unity engine's LoadSceneMode: whether a loaded scene replaces the others or is added to them.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }
}
