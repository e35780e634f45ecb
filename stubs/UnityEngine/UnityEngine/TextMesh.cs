// Stand-in of the Unity engine's TextMesh: keeps its text; nothing is drawn.
namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
    }
}
