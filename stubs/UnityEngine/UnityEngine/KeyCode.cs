// Stand-in of the Unity engine's KeyCode: the keys the scripts ask Input about.
namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Tab,
        Return,
        Escape,
        Slash,
        BackQuote,
        A,
        C,
        D,
        E,
        G,
        Q,
        S,
        W,
        KeypadEnter,
        UpArrow,
        DownArrow,
        F12,
        RightShift,
        LeftShift,
        RightControl,
        LeftControl,
        RightAlt,
        LeftAlt,
        JoystickButton0,
        JoystickButton1,
        JoystickButton9,
    }
}
