// Stand-in of the Unity engine's SpriteRenderer: keeps its sprite and colour.
namespace UnityEngine
{
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
