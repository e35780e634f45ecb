// Stand-in of the Unity engine's GUILayout (immediate mode): nothing is drawn or laid out, and a
// scroll view keeps its position; controls are drawn and clicked through GUI's pass, by their labels.
namespace UnityEngine
{
    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Button(text);

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Button(text);

        public static bool Button(GUIContent content, params GUILayoutOption[] options) => GUI.Button(content.text);

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUI.Toggle(value, text);

        public static string TextField(string text, params GUILayoutOption[] options) => GUI.TextField(text, false);

        public static string TextArea(string text, params GUILayoutOption[] options) => GUI.TextField(text, true);

        public static void Label(string text, params GUILayoutOption[] options) => GUI.Label(text);

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Label(text);

        public static void Space(float pixels)
        {
        }

        public static void BeginArea(Rect screenRect)
        {
        }

        public static void BeginArea(Rect screenRect, GUIStyle style)
        {
        }

        public static void BeginArea(Rect screenRect, string text, GUIStyle style)
        {
        }

        /// <summary>
        /// Begin and End calls are never matched here. Unity reports an error when layout groups or
        /// areas are left unbalanced.
        /// </summary>
        public static void EndArea()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;

        public static void EndScrollView()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static GUILayoutOption Height(float height) => new GUILayoutOption(nameof(Height), height);

        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(nameof(ExpandWidth), expand);
    }
}
