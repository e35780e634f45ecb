// Stand-in of the Unity engine's GUI (immediate mode): nothing is drawn. EngineLoop runs one OnGUI
// pass a frame, with a Repaint event. The host plays the user's mouse and keyboard by the controls'
// labels or names: the controls drawn in the last pass are listed (Controls); Click(name) clicks a
// button or toggle of that label, or focuses a text field of that control name, in the next pass;
// Type(text) types into the focused text field in the next pass.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class GUI
    {
        private static List<string> drawing = new List<string>();
        private static List<string> drawn = new List<string>();
        private static HashSet<string> clickable = new HashSet<string>();
        private static HashSet<string> clickableDrawn = new HashSet<string>();
        private static readonly HashSet<string> fieldsDrawn = new HashSet<string>();
        private static string pendingClick;
        private static string pendingText;
        private static string nextControlName;
        private static string focused;

        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// What the last pass drew, in order: labels as they are, "[Label]" for buttons, "[Label] (on)" or "(off)" for
        /// toggles, "[Name: text]" for text fields; a control drawn in another colour than white (highlighted) is marked with a '*'.
        /// </summary>
        public static IReadOnlyList<string> Controls => drawn;

        public static void Box(Rect position, string text) => Label(text);

        public static void SetNextControlName(string name) => nextControlName = name;

        public static string GetNameOfFocusedControl() => focused ?? string.Empty;

        public static void FocusControl(string name) => focused = name;

        /// <summary>Clicks the control of that label (or a text field's name) in the next pass; false when the last pass drew none.</summary>
        public static bool Click(string name)
        {
            if (!clickableDrawn.Contains(Key(name)))
                return false;
            pendingClick = Key(name);
            return true;
        }

        /// <summary>Types the text into the focused text field in the next pass; false when the last pass drew no such field.</summary>
        public static bool Type(string text)
        {
            if (focused == null || !fieldsDrawn.Contains(focused))
                return false;
            pendingText = pendingText == null ? text : pendingText + "\n" + text;
            return true;
        }

        internal static void RunPass(Action onGUI)
        {
            drawing = new List<string>();
            clickable = new HashSet<string>();
            fieldsDrawn.Clear();
            Event.current = new Event { type = EventType.Repaint };
            try
            {
                onGUI();
            }
            finally
            {
                Event.current = null;
                drawn = drawing;
                clickableDrawn = clickable;
                pendingClick = null;
            }
        }

        internal static void Label(string text)
        {
            nextControlName = null;
            if (!string.IsNullOrEmpty(text))
                drawing.Add(text);
        }

        internal static bool Button(string label)
        {
            nextControlName = null;
            drawing.Add((color == Color.white ? "[" : "*[") + label + "]");
            clickable.Add(Key(label));
            if (pendingClick == null || pendingClick != Key(label))
                return false;
            pendingClick = null;
            return true;
        }

        internal static bool Toggle(bool value, string label)
        {
            value = Button(label) ? !value : value;
            drawing[drawing.Count - 1] += value ? " (on)" : " (off)";
            return value;
        }

        internal static string TextField(string text, bool multiline)
        {
            string name = nextControlName ?? string.Empty;
            nextControlName = null;
            fieldsDrawn.Add(name);
            clickable.Add(Key(name));
            if (pendingClick != null && pendingClick == Key(name))
            {
                focused = name;
                pendingClick = null;
            }
            if (pendingText != null && focused == name)
            {
                text = string.IsNullOrEmpty(text) ? pendingText : text + (multiline ? "\n" : "") + pendingText;
                pendingText = null;
            }
            drawing.Add("[" + name + ": " + text + "]");
            return text;
        }

        private static string Key(string label) => Regex.Replace(label ?? string.Empty, @"\s+", " ").Trim().ToLowerInvariant();
    }
}
