// Stand-in of the Unity engine's UI Shadow and Outline effects: they keep their colour and offset; nothing is
// drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);

        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class Outline : Shadow
    {
    }
}
