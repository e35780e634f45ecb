// Stand-in of the Unity engine's TextMesh: keeps its text and style; nothing is drawn.
namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }
}
