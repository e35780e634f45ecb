// Stand-in of the Unity engine's Sprite: a plain asset that keeps its texture, rectangle and pivot.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }
    }
}
