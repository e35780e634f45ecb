// Stand-in of the Unity engine's Graphic: the base of the UI elements that would be drawn. It keeps its colour,
// material and raycast flag; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private Color _color = Color.white;

        public virtual Color color
        {
            get => _color;
            set => _color = value;
        }

        public virtual bool raycastTarget { get; set; } = true;

        public virtual Material material { get; set; }

        public RectTransform rectTransform => transform as RectTransform;

        public Canvas canvas => GetComponentInParent<Canvas>();

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer canvasRenderer = GetComponent<CanvasRenderer>();
                return canvasRenderer != null ? canvasRenderer : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        // Nothing is drawn, so there is no mesh or material to rebuild.
        public virtual void SetMaterialDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        // The fade has no frames to run over while nothing is drawn: the target alpha is set at once.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.SetAlpha(alpha);
        }
    }
}
