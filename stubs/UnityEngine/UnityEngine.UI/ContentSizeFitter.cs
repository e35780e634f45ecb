// Stand-in of the Unity engine's UI ContentSizeFitter: sizes its object to the preferred size of the Text on it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        public FitMode horizontalFit { get; set; }

        public FitMode verticalFit { get; set; }

        // A preferred vertical fit gives the rectangle the height its text asks for.
        public virtual void SetLayoutVertical()
        {
            Text text = GetComponent<Text>();
            if (verticalFit == FitMode.PreferredSize && text != null && transform is RectTransform rectTransform)
            {
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, text.preferredHeight);
            }
        }
    }
}
