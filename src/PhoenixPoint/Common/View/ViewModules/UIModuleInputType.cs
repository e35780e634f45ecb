/*
 * Switches the view's input-type UI layer to the state that matches the given input type. The
 * states are named "Joystick" and "KeyboardMouse".
 */
using Base;
using Base.UI;
using Base.View;
using UnityEngine;

namespace PhoenixPoint.Common.View.ViewModules
{
    public class UIModuleInputType : UIModuleBehavior
    {
        public void SetInputType(GameView view, Base.Input.InputType inputType)
        {
            switch (inputType)
            {
                case Base.Input.InputType.Joystick:
                    view.InputTypeUILayer.SetActiveState("Joystick");
                    break;
                case Base.Input.InputType.KeyboardMouse:
                    view.InputTypeUILayer.SetActiveState("KeyboardMouse");
                    break;
                // Any other input type leaves the layer's current state unchanged.
                default:
                    break;
            }
        }
    }
}
