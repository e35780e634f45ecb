// Stand-in of the Unity engine's OperatingSystemFamily: the operating system family the player runs on.
namespace UnityEngine
{
    public enum OperatingSystemFamily
    {
        Other,
        MacOSX,
        Windows,
        Linux,
    }
}
