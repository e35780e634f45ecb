// Stand-in of the Unity engine's UnityEngine.Animations AnimatorControllerPlayable: the playable of an animator controller, handed to state machine messages.
namespace UnityEngine.Animations
{
    public struct AnimatorControllerPlayable
    {
    }
}
