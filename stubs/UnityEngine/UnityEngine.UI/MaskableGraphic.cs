// Stand-in of the Unity engine's MaskableGraphic: a Graphic that a mask may clip; nothing is drawn.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
