// Stand-in of the Unity engine's GUILayout (immediate mode): nothing is drawn or laid out, no button
// is ever clicked, and a scroll view keeps its position.
namespace UnityEngine
{
    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) => false;

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => false;

        public static bool Button(GUIContent content, params GUILayoutOption[] options) => false;

        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
        }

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
