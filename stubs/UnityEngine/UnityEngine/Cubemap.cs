// Stand-in of the Unity engine's Cubemap: a plain six-faced texture asset.
namespace UnityEngine
{
    public sealed class Cubemap : Texture
    {
    }
}
