// Stand-in of the Unity engine's WaitForSeconds: resumes a coroutine once the scaled game time has advanced by the given seconds.
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
