// Stand-in of the Unity engine's UI Image: keeps its sprite and fill settings; nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        private Sprite _overrideSprite;

        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        // The sprite shown: the override while one is set, else the sprite.
        public Sprite overrideSprite
        {
            get => _overrideSprite != null ? _overrideSprite : sprite;
            set => _overrideSprite = value;
        }

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }

        public bool preserveAspect { get; set; }
    }
}
