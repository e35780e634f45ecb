// Stand-in of the Unity engine's Gizmos: the editor's scene-view drawing; there is no editor, so
// nothing is drawn, and the colour and matrix are kept as set.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling)
        {
        }
    }
}
