// Stand-in of the Unity engine's GUI (immediate mode): nothing is drawn, and nothing is ever clicked.
namespace UnityEngine
{
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        public static void Box(Rect position, string text)
        {
        }
    }
}
