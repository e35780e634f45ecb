// Stand-in of the Unity engine's UI LayoutElement: keeps the sizes an object asks of its layout group; -1 asks
// nothing. No layout is computed in the stand-in.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public virtual float minWidth { get; set; } = -1f;

        public virtual float preferredWidth { get; set; } = -1f;

        public virtual float preferredHeight { get; set; } = -1f;
    }
}
