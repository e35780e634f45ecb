// Stand-in of the Unity engine's UI RawImage: keeps its texture and UV rectangle; nothing is drawn.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }
}
