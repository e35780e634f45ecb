// Stand-in of the Unity engine's LogType: the severity of a log message.
namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception,
    }
}
