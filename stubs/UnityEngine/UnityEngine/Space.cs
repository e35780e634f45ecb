// Stand-in of the Unity engine's Space: whether a Transform operation is in world or local axes.
namespace UnityEngine
{
    public enum Space
    {
        World,
        Self,
    }
}
