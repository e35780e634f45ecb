// Stand-in of the Unity engine's ColorBlock: the tints of a control in its states.
namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color highlightedColor { get; set; }

        public Color pressedColor { get; set; }

        public Color disabledColor { get; set; }

        public float colorMultiplier { get; set; }

        public float fadeDuration { get; set; }
    }
}
