// Stand-in of the Unity engine's CursorLockMode: whether the mouse cursor is held in the window.
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None,
        Locked,
        Confined,
    }
}
