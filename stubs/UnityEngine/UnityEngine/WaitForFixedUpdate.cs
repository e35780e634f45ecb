// Stand-in of the Unity engine's WaitForFixedUpdate: resumes a coroutine after the next FixedUpdate.
namespace UnityEngine
{
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
