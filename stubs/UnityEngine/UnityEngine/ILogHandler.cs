// Stand-in of the Unity engine's ILogHandler: where Debug's messages are written; replaceable through Debug.unityLogger.logHandler.
using System;

namespace UnityEngine
{
    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);

        void LogException(Exception exception, Object context);
    }
}
