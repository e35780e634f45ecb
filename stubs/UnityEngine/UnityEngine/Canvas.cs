// Stand-in of the Unity engine's Canvas: the root of a UI hierarchy. It keeps its drawing order and scale; nothing
// is drawn.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }

        public float scaleFactor { get; set; } = 1f;

        // A canvas is a root canvas when no canvas stands above it.
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        // Canvases are rebuilt only when drawn, and nothing is drawn.
        public static void ForceUpdateCanvases()
        {
        }
    }
}
