// Stand-in of the Unity engine's UI CanvasScaler: keeps the reference resolution and how width and height are
// weighed when the canvas is scaled to the screen.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        private float _matchWidthOrHeight;

        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);

        public float matchWidthOrHeight
        {
            get => _matchWidthOrHeight;
            set => _matchWidthOrHeight = Mathf.Clamp01(value);
        }
    }
}
