// Stand-in of the Unity engine's StackTraceLogType: how much stack trace a log message of a type carries; kept, not used.
namespace UnityEngine
{
    public enum StackTraceLogType
    {
        None,
        ScriptOnly,
        Full,
    }
}
