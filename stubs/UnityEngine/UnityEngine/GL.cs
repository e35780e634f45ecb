// Stand-in of the Unity engine's GL immediate-mode drawing: nothing is drawn; a clear of the colour fills the active render texture.
namespace UnityEngine
{
    public static class GL
    {
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            if (clearColor) RenderTexture.active?.Fill(backgroundColor);
        }
    }
}
