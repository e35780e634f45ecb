// Stand-in of the Unity engine's UI LayoutRebuilder. No layout is computed in the stand-in, so a rebuild leaves
// every rectangle as it was set.
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
