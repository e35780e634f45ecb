// Stand-in of the Unity engine's Input: the player has no keyboard, mouse or gamepad, so no key or
// button is pressed, every axis is 0 and the mouse stays at the screen's corner.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;

        public static bool GetKey(KeyCode key) => false;

        public static bool GetKey(string name) => false;

        public static bool GetKeyDown(KeyCode key) => false;

        public static bool GetKeyDown(string name) => false;

        public static bool GetKeyUp(KeyCode key) => false;

        public static bool GetMouseButton(int button) => false;

        public static bool GetMouseButtonDown(int button) => false;

        public static float GetAxis(string axisName) => 0f;
    }
}
