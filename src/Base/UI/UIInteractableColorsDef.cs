/*
 * Six colors for an interactable UI element: idle, hover and pressed, each in an enabled and a
 * disabled form, chosen by UIInteractableColorController.
 */
using Base.Defs;
using UnityEngine;

namespace Base.UI
{
    [CreateAssetMenu(fileName = "UIInteractableColorsDef", menuName = "Defs/UI/UIInteractableColorsDef")]
    [DontCreateDefaultDefInstance]
    public class UIInteractableColorsDef : BaseDef
    {
        public Color IdleColor;
        public Color HoverColor;
        public Color PressedColor;
        public Color DisabledIdleColor;
        public Color DisabledHoverColor;
        public Color DisabledPressedColor;
    }
}
