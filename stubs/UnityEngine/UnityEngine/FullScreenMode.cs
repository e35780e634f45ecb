// Stand-in of the Unity engine's FullScreenMode: how the player's window fills the screen.
namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed,
    }
}
