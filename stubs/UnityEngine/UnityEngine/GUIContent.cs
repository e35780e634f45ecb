// Stand-in of the Unity engine's GUIContent: the text, image and tooltip of an immediate-mode GUI element.
namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent(Texture image, string tooltip) : this(string.Empty, image, tooltip)
        {
        }

        public GUIContent(string text, Texture image, string tooltip)
        {
            this.text = text;
            this.image = image;
            this.tooltip = tooltip;
        }

        public string text { get; set; }

        public Texture image { get; set; }

        public string tooltip { get; set; }
    }
}
