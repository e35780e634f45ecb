// Stand-in of the Unity engine's GUIStyle: the look of an immediate-mode GUI element; kept, nothing is drawn.
namespace UnityEngine
{
    public class GUIStyle
    {
        public GUIStyle()
        {
            name = string.Empty;
        }

        public GUIStyle(string styleName)
        {
            name = styleName;
        }

        public string name { get; set; }

        public bool wordWrap { get; set; }

        public bool richText { get; set; }

        public static implicit operator GUIStyle(string str) => new GUIStyle(str);
    }
}
