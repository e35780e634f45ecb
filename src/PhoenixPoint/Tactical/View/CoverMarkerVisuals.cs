/*
 * Shows a single cover marker sprite, high or low. Its colour depends on whether the spot is
 * within action range. Cover that is not the main cover is drawn with _adjacentAlpha and loses its
 * highlight scale-fade.
 */
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.View 
{
    public class CoverMarkerVisuals : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer _highCoverSprite;

        [SerializeField]
        private SpriteRenderer _lowCoverSprite;

        [SerializeField]
        private Color _moveAndShootColor;

        [SerializeField]
        private Color _moveColor;

        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _adjacentAlpha = 1.0f;

        public void Refresh(CoverInfo cover, bool inActionRange, bool mainCover)
        {
            // Every cover type other than High uses the low sprite.
            var sprite = cover.CoverType == CoverType.High ? _highCoverSprite : _lowCoverSprite;

            var color = inActionRange ? _moveAndShootColor : _moveColor;
            if (!mainCover)
            {
                // Only the alpha of the chosen colour is replaced; with 0.5, for example, the
                // marker is half as opaque.
                color.a = _adjacentAlpha;
            }

            sprite.color = color;
            sprite.GetComponent<HilightScaleFade>().enabled = mainCover;

            // Exactly one of the two sprites is left active.
            _highCoverSprite.gameObject.SetActive(_highCoverSprite == sprite);
            _lowCoverSprite.gameObject.SetActive(_lowCoverSprite == sprite);
        }
    }
}
