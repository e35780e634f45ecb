/*
 * Device flags that can be combined: Joystick | KeyboardMouse gives 3, meaning both.
 */
using System;

namespace Base.Input
{
    [Flags]
    public enum InputType
    {
        None = 0,
        Joystick = 0x01,
        KeyboardMouse = 0x02
    }
}
