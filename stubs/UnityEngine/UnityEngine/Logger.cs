// Stand-in of the Unity engine's Logger: hands Debug's messages to its replaceable logHandler.
using System;

namespace UnityEngine
{
    public class Logger
    {
        public Logger(ILogHandler logHandler)
        {
            this.logHandler = logHandler;
        }

        public ILogHandler logHandler { get; set; }

        public void Log(LogType logType, object message, Object context = null) =>
            logHandler.LogFormat(logType, context, "{0}", message?.ToString() ?? "Null");

        public void LogException(Exception exception, Object context = null) => logHandler.LogException(exception, context);
    }
}
