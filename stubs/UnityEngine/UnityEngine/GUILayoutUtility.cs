// Stand-in of the Unity engine's GUILayoutUtility: nothing is laid out, so the last element's rectangle is empty.
namespace UnityEngine
{
    public static class GUILayoutUtility
    {
        public static Rect GetLastRect() => default;
    }
}
