// Stand-in of the Unity engine's YieldInstruction: what a coroutine may yield to wait; EngineLoop decides when it resumes.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
