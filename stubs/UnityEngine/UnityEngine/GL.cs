// Stand-in of the Unity engine's GL immediate-mode drawing: nothing is drawn; a clear of the colour fills the active render texture.
namespace UnityEngine
{
    public static class GL
    {
        public const int LINES = 1;
        public const int TRIANGLES = 4;
        public const int QUADS = 7;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            if (clearColor) RenderTexture.active?.Fill(backgroundColor);
        }
    }
}
