// Stand-in of the Unity engine's Cursor: there is no mouse cursor; its lock mode and visibility are kept as set.
namespace UnityEngine
{
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }
}
