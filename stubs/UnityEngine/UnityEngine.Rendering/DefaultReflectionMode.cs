// Stand-in of the Unity engine's UnityEngine.Rendering.DefaultReflectionMode: where the default reflection comes from.
namespace UnityEngine.Rendering
{
    public enum DefaultReflectionMode
    {
        Skybox,
        Custom
    }
}
