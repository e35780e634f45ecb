// Stand-in of the Unity engine's WaitForEndOfFrame: resumes a coroutine at the end of the frame, after LateUpdate.
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
