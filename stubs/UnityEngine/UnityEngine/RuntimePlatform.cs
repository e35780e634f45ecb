// Stand-in of the Unity engine's RuntimePlatform: the platform the player runs on (Application.platform).
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        LinuxPlayer,
    }
}
