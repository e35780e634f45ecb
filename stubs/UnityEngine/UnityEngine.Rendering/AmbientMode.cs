// Stand-in of the Unity engine's UnityEngine.Rendering.AmbientMode: where ambient light comes from.
namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0,
        Trilight = 1,
        Flat = 3,
        Custom = 4
    }
}
