// Stand-in of the Unity engine's Texture2DArray: a plain texture asset of several equal-sized layers.
namespace UnityEngine
{
    public sealed class Texture2DArray : Texture
    {
    }
}
