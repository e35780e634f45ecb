// Stand-in of the Unity engine's UI layout groups: they keep their padding, spacing and child settings. No layout
// is computed in the stand-in, so children stay where they are put.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        private RectOffset _padding = new RectOffset();

        public RectOffset padding
        {
            get => _padding;
            set => _padding = value;
        }

        public TextAnchor childAlignment { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        public bool childForceExpandWidth { get; set; } = true;

        public bool childForceExpandHeight { get; set; } = true;

        public bool childControlWidth { get; set; } = true;

        public bool childControlHeight { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
    }
}
