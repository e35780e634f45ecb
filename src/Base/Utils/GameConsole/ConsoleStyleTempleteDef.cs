/*
 * Holds the visual settings for the game console as a data asset created from the editor's Defs/UI
 * menu. These cover the window background and scrollbar sizes, the input field and its placeholder
 * text, and the colour, font, size and optional shadow of output lines. It only stores values, and
 * nothing in this class reads them.
 */
using System;
using UnityEngine;

namespace Base.Utils.GameConsole {
    
    [CreateAssetMenu(fileName = "ConsoleStyleTemplete", menuName = "Defs/UI/ConsoleStyleTempleteDef")]
    public class ConsoleStyleTempleteDef : Defs.BaseDef {
        [Header("Console theme")]
        public string Name;
        
        [Header("Console window related")]
        public Color WindowBackgroundColor;

        public int VerticalScrollerSize;

        public int HorizontalScrollerSize;

        
        [Header("Console input field related")]
        public Color InputFieldBackgroundColor;

        public Color InputFieldTextColor;

        public Font InputFieldFont;

        public int InputFieldTextSize;
        public Color InputPlaceholderTextColor;

        public Font InputPlaceholderTextFont;

        public int InputPlaceholderTextSize;

        
        [Header("Console line related")]
        public Color ConsoleLineColor;

        public Font ConsoleLineFont;

        public int ConsoleLineFontSize;

        public bool ConsoleLineShadowEnabled;

        public Color ConsoleLineShadowColor;
    }
}
