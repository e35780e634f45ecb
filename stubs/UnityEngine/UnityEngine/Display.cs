// Stand-in of the Unity engine's Display: the player has the one display of its Screen.
namespace UnityEngine
{
    public class Display
    {
        public static Display[] displays { get; } = { new Display() };
    }
}
