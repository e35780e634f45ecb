// Stand-in of the Unity engine's Debug: log messages go through unityLogger to its replaceable
// logHandler, which by default writes them to the console (errors to standard error). Drawing does nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private sealed class ConsoleLogHandler : ILogHandler
        {
            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                string message = args == null || args.Length == 0 ? format : string.Format(format, args);
                if (logType == LogType.Log)
                {
                    Console.Out.WriteLine(message);
                }
                else
                {
                    Console.Error.WriteLine(message);
                }
            }

            public void LogException(Exception exception, Object context)
            {
                Console.Error.WriteLine(exception);
            }
        }

        public static Logger unityLogger { get; } = new Logger(new ConsoleLogHandler());

        /// <summary>
        /// This is always false, so branches guarded by it never run. Unity gives true in the
        /// Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;

        public static void Log(object message) => unityLogger.Log(LogType.Log, message);

        public static void Log(object message, Object context) => unityLogger.Log(LogType.Log, message, context);


        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);

        public static void LogWarning(object message, Object context) => unityLogger.Log(LogType.Warning, message, context);


        public static void LogError(object message) => unityLogger.Log(LogType.Error, message);

        public static void LogError(object message, Object context) => unityLogger.Log(LogType.Error, message, context);


        public static void LogException(Exception exception) => unityLogger.LogException(exception);

        public static void LogException(Exception exception, Object context) => unityLogger.LogException(exception, context);

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
        {
        }
    }
}
