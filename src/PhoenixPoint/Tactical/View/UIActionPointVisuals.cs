/*
 * Displays a single action-point pip by activating the one visual variant whose mode matches the
 * request. A partial pip is shrunk horizontally.
 */
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
namespace PhoenixPoint.Tactical.View
{
    public class UIActionPointVisuals : MonoBehaviour
    {
        public enum DisplayMode
        {
            Hidden,
            Full,
            Partial,
            Disabled,
        }

        [System.Serializable]
        public class ActionPointVariant
        {
            /// <summary>
            /// Mode this variant answers to. Visualize takes the first variant with a matching
            /// mode.
            /// </summary>
            [SerializeField] private DisplayMode _displayMode = DisplayMode.Full;

            public DisplayMode DisplayMode => _displayMode;
            public RectTransform Visual;
        }

        /// <summary>
        /// Deactivates every variant's visual. The whole object is deactivated as well only when
        /// asked.
        /// </summary>
        public void Clear(bool disableGameObject)
        {
            foreach (var variant in ActionPointVariants)
            {
                variant.Visual.gameObject.SetActive(false);
            }

            if (disableGameObject)
            {
                gameObject.SetActive(false);
            }
            
        }

        /// <summary>
        /// Needs a variant configured for the requested mode. The object is activated again after
        /// Clear, so disableGameObject has no lasting effect here. A Partial value of 0.25 gives a
        /// local scale of (0.25,1,1).
        /// </summary>
        public void Visualize(DisplayMode displayMode, bool disableGameObject, float value = 1f)
        {
            Clear(disableGameObject);
            gameObject.SetActive(true);
            ActionPointVariant variantFound = System.Linq.Enumerable.FirstOrDefault<ActionPointVariant>(ActionPointVariants, x => x.DisplayMode == displayMode);
			variantFound.Visual.gameObject.SetActive(true);
            switch(displayMode) {
            case DisplayMode.Partial:
                variantFound.Visual.localScale = Vector3.one - (1 - value) * Vector3.right;
                break;
            }
        }

        public ActionPointVariant[] ActionPointVariants;
    }
}
