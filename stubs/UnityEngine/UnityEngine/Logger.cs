// Stand-in of the Unity engine's Logger: filters messages by type and hands them to its logHandler.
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

        public bool logEnabled { get; set; } = true;

        public LogType filterLogType { get; set; } = LogType.Log;

        /// <summary>Error and Exception always pass; Assert, Warning and Log pass up to filterLogType.</summary>
        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled)
            {
                return false;
            }
            if (logType == LogType.Exception || filterLogType == LogType.Exception)
            {
                return true;
            }
            return logType <= filterLogType;
        }

        public void Log(LogType logType, object message, Object context = null)
        {
            if (IsLogTypeAllowed(logType))
            {
                logHandler.LogFormat(logType, context, "{0}", message?.ToString() ?? "Null");
            }
        }

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            if (IsLogTypeAllowed(logType))
            {
                logHandler.LogFormat(logType, context, format, args);
            }
        }

        public void LogException(Exception exception, Object context = null)
        {
            if (logEnabled)
            {
                logHandler.LogException(exception, context);
            }
        }
    }
}
