/*
 * Sets up global engine state in its constructor and restores it in Dispose, in the reverse order:
 * launch reset, log handler, root path, then removal of the temporary folder. Tests advance the
 * engine through RunUntil and RunUntilActive, which run frames of PlayerHost.FrameTime until a
 * condition holds. If the condition never holds, they fail and include every error logged so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Common
{
    /// <summary>
    /// The engine pointed at a fresh root that links the repository's Data/, as on a first run, with
    /// the errors that the game logs kept; disposing it removes every object and the root.
    /// </summary>
    internal sealed class DataRoot : IDisposable
    {
        public readonly List<string> Errors = new List<string>();
        /// <summary>
        /// Field initialisers run before the constructor body, so the previous root path and log
        /// handler are captured before the constructor replaces them.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory("data").FullName;
        private readonly string _previousRoot = Application.rootPath;
        private readonly ILogHandler _previousLog = Debug.unityLogger.logHandler;

        private sealed class ErrorLog : ILogHandler
        {
            private readonly List<string> _errors;

            public ErrorLog(List<string> errors) => _errors = errors;

            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                // Error, Exception and Assert entries are kept; with no args the format is stored
                // as it is, so braces in a plain message never reach string.Format.
                if (logType == LogType.Error || logType == LogType.Exception || logType == LogType.Assert)
                    _errors.Add(args == null || args.Length == 0 ? format : string.Format(format, args));
            }

            public void LogException(Exception exception, Object context)
            {
                _errors.Add(exception.ToString());
            }
        }

        public DataRoot()
        {
            // Data/ under the new root is a symbolic link to the repository's Data folder, not a
            // copy.
            Directory.CreateSymbolicLink(Path.Combine(_root, "Data"), Path.Combine(PlayerHost.FindRootPath(), "Data"));
            EngineLoop.NewLaunch();
            Application.rootPath = _root;
            Debug.unityLogger.logHandler = new ErrorLog(Errors);
            PlayerSession.PointAtTheReceivers();
        }

        /// <summary>Skips the intro that the launch plays, with Escape as the user does.</summary>
        public void SkipIntro()
        {
            // Waits up to 300 frames for an active CutscenesPlayer before pressing Escape.
            RunUntilActive("CutscenesPlayer", 300);
            Input.PressKey("escape");
        }

        public GameObject RunUntilActive(string name, int frames = 600)
        {
            GameObject found = null;
            // found is assigned inside the condition, so the object that met it is the one
            // returned; only active-in-hierarchy objects with exactly this name count.
            RunUntil(() => (found = Object.FindObjectsOfType<GameObject>().FirstOrDefault(go => go.name == name && go.activeInHierarchy)) != null, name, frames);
            return found;
        }

        public void RunUntil(Func<bool> condition, string what, int frames = 600)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                EngineLoop.RunFrame(PlayerHost.FrameTime);
                if (condition())
                    return;
            }
            // Reached only when the condition never held within the frame limit.
            Assert.Fail($"{what} never showed. Errors: {string.Join("\n", Errors)}");
        }

        public void Dispose()
        {
            // The engine is reset first, while this root and log handler are still in place, and
            // only then are the previous ones restored.
            EngineLoop.NewLaunch();
            Debug.unityLogger.logHandler = _previousLog;
            Application.rootPath = _previousRoot;
            Directory.Delete(_root, true);
        }
    }
}
