// Stand-in of the Unity engine's Coroutine: a running IEnumerator of a MonoBehaviour, stepped by EngineLoop.
using System.Collections;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool finished;
        internal object waitingFor;
        internal int yieldFrame;
        internal float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }
}
