// Stand-in of the Unity engine's DeviceType: the kind of device the player runs on.
namespace UnityEngine
{
    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop,
    }
}
