// Stand-in of the Unity engine's text layout enums: where text is anchored and how it overflows.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow
    }
}
