/*
 * Crops a RawImage's UV rect horizontally every frame, so its texture keeps the Proportion aspect
 * ratio at whatever size its RectTransform has.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    public class UIRawImageAspectController : MonoBehaviour
    {
        public Vector2 Proportion = Vector2.one;
        RawImage _rawImage => GetComponent<RawImage>();
        private Rect _rect;
        private RectTransform _rectTransform => GetComponent<RectTransform>();

        private void Update()
        {
            if (_rawImage == null)
            {
                return;
            }

            if (_rectTransform == null)
            {
                return;
            }

            var width = Proportion.x;
            var height = Proportion.y;

            float targetAspect = width / height;

            Vector2 size = _rectTransform.rect.size;
            // This is the rect's aspect divided by the target aspect. Example: a 200x100 rect with
            // Proportion 1:1 gives 2, so the UV width is 2 and x is -0.5, which centres the
            // texture.
            float screenAspect = size.x / size.y / targetAspect;

            float difference = screenAspect - 1;
            _rect.x = -difference / 2.0f;
            _rect.y = 0;
            _rect.width = screenAspect;
            _rect.height = 1.0f;
            _rawImage.uvRect = _rect;
        }
    }
}
