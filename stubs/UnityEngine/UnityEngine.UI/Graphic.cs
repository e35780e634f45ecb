// Stand-in of the Unity engine's Graphic: the base of the UI elements that would be drawn. It keeps its colour,
// material and raycast flag; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material _defaultMaterial;

        private Color _color = Color.white;

        private Material _material;

        public virtual Color color
        {
            get => _color;
            set => _color = value;
        }

        public virtual bool raycastTarget { get; set; } = true;

        // Without a material of its own a graphic uses the shared default UI material.
        public virtual Material material
        {
            get
            {
                if (_material != null)
                {
                    return _material;
                }
                if (_defaultMaterial == null)
                {
                    _defaultMaterial = new Material((Shader)null) { name = "Default UI Material" };
                }
                return _defaultMaterial;
            }
            set => _material = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer existingRenderer = GetComponent<CanvasRenderer>();
                return existingRenderer != null ? existingRenderer : gameObject.AddComponent<CanvasRenderer>();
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
