// Stand-in of the Unity engine's Input: there is no device. The host (the player) presses a key or a mouse
// button for one frame and sets the mouse position; otherwise nothing is pressed. The "Mouse X" and "Mouse Y"
// axes report, in pixels, how far the mouse moved since the frame before; every other axis is 0. Keys are
// known by the engine's key names ("a", "left ctrl", "mouse 0") or by their KeyCode names, in any case.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static HashSet<string> _pressed = new HashSet<string>();
        private static HashSet<string> _held = new HashSet<string>();
        private static HashSet<string> _released = new HashSet<string>();

        /// <summary>Stand-in only: the host sets it; it stays until set again.</summary>
        public static Vector3 mousePosition { get; set; }

        /// <summary>Stand-in only: the key is down in the next frame and up in the one after.</summary>
        public static void PressKey(string name) => _pressed.Add(KeyName(name));

        /// <summary>Stand-in only: the mouse button (0 left, 1 right, 2 middle) is down in the next frame.</summary>
        public static void PressMouseButton(int button) => PressKey("mouse " + button);

        public static bool GetKey(KeyCode key) => _held.Contains(KeyName(key.ToString()));

        public static bool GetKey(string name) => _held.Contains(KeyName(name));

        public static bool GetKeyDown(KeyCode key) => GetKeyDown(key.ToString());

        public static bool GetKeyDown(string name) => _held.Contains(KeyName(name));

        public static bool GetKeyUp(KeyCode key) => _released.Contains(KeyName(key.ToString()));

        public static bool GetMouseButton(int button) => GetKey("mouse " + button);

        public static bool GetMouseButtonDown(int button) => GetKeyDown("mouse " + button);

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return _mouseDelta.x;
                case "Mouse Y": return _mouseDelta.y;
            }
            return 0f;
        }

        private static Vector3 _lastMousePosition;
        private static Vector3 _mouseDelta;

        // A press lasts one frame, so a key held is one pressed in this frame.
        internal static void NextFrame()
        {
            _released = _held;
            _held = _pressed;
            _pressed = new HashSet<string>();
            _mouseDelta = mousePosition - _lastMousePosition;
            _lastMousePosition = mousePosition;
        }

        // The engine's key name without spaces, lower case; a KeyCode name becomes its key name.
        private static string KeyName(string name)
        {
            string key = name.Replace(" ", string.Empty).ToLowerInvariant();
            switch (key)
            {
                case "leftcontrol": return "leftctrl";
                case "rightcontrol": return "rightctrl";
                case "backquote": return "`";
                case "slash": return "/";
                case "keypadenter": return "enter";
            }
            if (key.EndsWith("arrow", StringComparison.Ordinal))
            {
                return key.Substring(0, key.Length - "arrow".Length);
            }
            return key.StartsWith("alpha", StringComparison.Ordinal) ? key.Substring("alpha".Length) : key;
        }
    }
}
