// Stand-in of the Unity engine's NPOTSupport: how the graphics device supports textures whose sides are not powers of two.
namespace UnityEngine
{
    public enum NPOTSupport
    {
        None,
        Restricted,
        Full,
    }
}
