using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.View.ViewControllers;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Tools
{
    /// <summary>
    /// The game started from the Boot scene as the player starts it, in a fresh root that links the
    /// repository's Data/, through a first run's licence and usage-data screens to the main menu. It
    /// keeps the log and what the console writes; disposing it removes every object and the root.
    /// </summary>
    internal sealed class BootedGame : IDisposable
    {
        public readonly List<string> Log = new List<string>();
        public readonly List<string> Console = new List<string>();
        private readonly string _root;
        private readonly string _previousRoot = Application.rootPath;
        private readonly ILogHandler _previousLog = Debug.unityLogger.logHandler;

        private sealed class KeptLog : ILogHandler
        {
            private readonly List<string> _log;

            public KeptLog(List<string> log) => _log = log;

            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                lock (_log)
                    _log.Add(args == null || args.Length == 0 ? format : string.Format(format, args));
            }

            public void LogException(Exception exception, Object context)
            {
                lock (_log)
                    _log.Add(exception.ToString());
            }
        }

        public BootedGame(bool shareUsageData = true)
        {
            _root = Directory.CreateTempSubdirectory("tools").FullName;
            Directory.CreateSymbolicLink(Path.Combine(_root, "Data"), RepositoryData());
            EngineLoop.NewLaunch();
            Application.rootPath = _root;
            Debug.unityLogger.logHandler = new KeptLog(Log);
            GameConsoleWindow.WriteLineCallback += Console.Add;
            SceneManager.LoadScene("Boot");
            RunUntilActive("CutscenesPlayer");
            Key("escape");
            RunUntilActive("AcceptButton").GetComponent<Button>().onClick.Invoke();
            RunUntilActive("SettingButton").GetComponent<Toggle>().isOn = shareUsageData;
            RunUntilActive("OKButton").GetComponent<PhoenixGeneralButton>().PointerClicked();
            RunUntilActive("ExitButton");
        }

        /// <summary>A line typed into the game's console, as the player types it.</summary>
        public void Type(string line)
        {
            GameConsoleWindow console = Object.FindObjectOfType<GameConsoleWindow>();
            console.InputText = line;
            console.OnSubmit();
            Run(2);
        }

        /// <summary>A key pressed for a frame, as the player presses it.</summary>
        public void Key(string name)
        {
            Input.PressKey(name);
            Run(2);
        }

        public void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
                EngineLoop.RunFrame(PlayerHost.FrameTime);
        }

        /// <summary>Runs frames until the condition holds, for at most 30 s of real time (a server's answer takes that).</summary>
        public void RunUntil(Func<bool> condition, string what)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, $"{what} never happened. Log:\n{string.Join("\n", Log)}");
                Run(1);
                Thread.Sleep(5);
            }
        }

        public GameObject RunUntilActive(string name)
        {
            GameObject found = null;
            RunUntil(() => (found = Object.FindObjectsOfType<GameObject>().FirstOrDefault(go => go.name == name && go.activeInHierarchy)) != null, name + " showing");
            return found;
        }

        /// <summary>
        /// Starts the receivers (stubs/Receivers) on a free port of this machine, as the player starts them;
        /// what they print is kept.
        /// </summary>
        public static int StartReceivers(StringBuilder printed)
        {
            System.Console.SetOut(TextWriter.Synchronized(new StringWriter(printed)));
            return Tests.Common.PlayerSession.StartReceivers();
        }

        public void Dispose()
        {
            EngineLoop.NewLaunch();
            GameConsoleWindow.WriteLineCallback -= Console.Add;
            Debug.unityLogger.logHandler = _previousLog;
            Application.rootPath = _previousRoot;
            System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
            Directory.Delete(_root, true);
        }

        private static string RepositoryData()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "Data", "README.md")))
                    return Path.Combine(dir.FullName, "Data");
            }
            throw new DirectoryNotFoundException("Data/ of the repository");
        }
    }
}
