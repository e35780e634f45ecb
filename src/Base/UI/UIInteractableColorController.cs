/*
 * Recolors the Text and Image on its own object to match a controlling button's state, using six
 * colors from a UIInteractableColorsDef, and also runs in edit mode. Callers pass the button to
 * UpdateColor, which resolves a color and skips the work if it equals the last one applied.
 * Otherwise it writes the color to whichever of the two components are present.
 */
using System;
using Base.Defs;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    [ExecuteAlways]
    public class UIInteractableColorController : MonoBehaviour
    {
        public UIInteractableColorsDef ColorSetupDef;

        [NonSerialized]
        private Color _lastColor;
        [NonSerialized]
        private PhoenixGeneralButton _controllingButton = null;
        [NonSerialized]
        private ToggleButton _toggleButton = null;

        [NonSerialized] private Text _usableText;
        [NonSerialized] private Image _usableImage;

        public void UpdateColor(PhoenixGeneralButton controllingButton)
        {
            if(ColorSetupDef == null) return;

            // The first button passed is kept, so later calls with a different button still take
            // their color from the first.
            if (_controllingButton == null) _controllingButton = controllingButton;
            // The ToggleButton lookup repeats on each call until one is found on the passed
            // button.
            if (_toggleButton == null) _toggleButton = controllingButton.GetComponent<ToggleButton>();
        
            Color color = GetColor(_controllingButton);
            // Caching the last color avoids touching the components when the button state has not
            // changed.
            if(color == _lastColor) return;

            _lastColor = color;

            if (_usableText == null) _usableText = gameObject.GetComponent<Text>();
            if (_usableText != null)
            {
                if((_usableText).color != _lastColor)
                {
                    _usableText.color = _lastColor;
                }
            }

            if (_usableImage == null) _usableImage = gameObject.GetComponent<Image>();
            if (_usableImage != null)
            {
                if(_usableImage.color != _lastColor)
                {
                    _usableImage.color = _lastColor;
                }
            }
        }

        private Color GetColor(PhoenixGeneralButton controllingButton)
        {
            // A selected tab or a toggle that is on shows the pressed color, whatever its enabled
            // state.
            if(IsSelectedTab(controllingButton))
            {
                return ColorSetupDef.PressedColor;
            }
            // Within each group, pressed outranks hover, which outranks idle.
            if(controllingButton.IsEnabled && controllingButton.BaseButton.interactable)
            {
                if(controllingButton.VisualPressed) return ColorSetupDef.PressedColor;
                if(controllingButton.VisualHovered) return ColorSetupDef.HoverColor;
                
                return ColorSetupDef.IdleColor;
            }
            if(controllingButton.VisualPressed) return ColorSetupDef.DisabledPressedColor;
            if(controllingButton.VisualHovered) return ColorSetupDef.DisabledHoverColor;
            return ColorSetupDef.DisabledIdleColor;
        }

        private bool IsSelectedTab(PhoenixGeneralButton controllingButton)
        {
            // Unity's null check also catches a destroyed button.
            if(!controllingButton) return false;
            if(_toggleButton != null && _toggleButton.IsOn) return true;
            if(!controllingButton.TabbingControl) return false;
            if(controllingButton.IsSelected) return true;
            if(controllingButton.TabbingControl.SelectedButton == controllingButton) return true;
            return false;
        }
    }
}
