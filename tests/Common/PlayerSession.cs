using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Base.Core;
using Base.Utils;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Tactical.Levels;
using Player;
using UnityEngine;

namespace Tests.Common
{
    /// <summary>
    /// The player run on a fresh persistent data folder that links the repository's Data/. Start
    /// again is the game's next launch: what the last one saved is there.
    /// </summary>
    public sealed class PlayerSession : IDisposable
    {
        private readonly string _root = Directory.CreateTempSubdirectory("player").FullName;
        private readonly string _previousRoot = Application.rootPath;
        private readonly ILogHandler _previousLog = Debug.unityLogger.logHandler;
        private StringWriter _output;
        private PlayerHost _host;

        public PlayerSession()
        {
            PointAtTheReceivers();
            Directory.CreateSymbolicLink(Path.Combine(_root, "Data"), Path.Combine(PlayerHost.FindRootPath(), "Data"));
        }

        /// <summary>
        /// Launches the game at the scene, after the last launch is gone (PlayerHost.Start empties the
        /// engine first), and at Boot skips the intro that every launch plays, with Escape as the user
        /// does; returns what it printed.
        /// </summary>
        public string Start(string scene = "Boot", bool skipIntro = true)
        {
            _output = new StringWriter();
            _host = new PlayerHost(_output);
            _host.Start(_root, scene);
            if (scene == "Boot" && skipIntro)
            {
                _host.HandleLine("key escape");
            }
            return _output.ToString();
        }

        /// <summary>
        /// Launches the battle's scene and runs 60 frames, and more until its first soldier is selected:
        /// the battle first writes its restart save, whose work is spread over frames by real time.
        /// Returns what it printed.
        /// </summary>
        public string StartBattle(string scene = "TacticalFlat")
        {
            const string ready = "Entering UI state UIStateCharacterSelected";
            string printed = Start(scene) + Run("wait 60");
            return (printed.Contains(ready) ? printed : printed + RunUntil(ready)) + RunUntilTheCameraStands();
        }

        /// <summary>
        /// Runs frames five at a time, at most 600, until the main camera stands still: it glides to the soldier
        /// selected when a battle or its turn starts, which the battle's own work delays by real time, and a user
        /// points at the map once it stands. Returns what they printed.
        /// </summary>
        public string RunUntilTheCameraStands()
        {
            string printed = "";
            for (int frame = 0; frame < 600 && Camera.main != null; frame += 5)
            {
                Vector3 position = Camera.main.transform.position;
                Quaternion rotation = Camera.main.transform.rotation;
                printed += Run("wait 5");
                if (Vector3.Distance(position, Camera.main.transform.position) < 0.01f && Quaternion.Angle(rotation, Camera.main.transform.rotation) < 0.1f)
                {
                    break;
                }
            }
            return printed;
        }

        /// <summary>
        /// Runs frames five at a time, at most 600, until the loading curtain has lifted: a loaded level takes
        /// the user's clicks once it is seen. Returns what they printed.
        /// </summary>
        public string RunUntilTheCurtainLifts()
        {
            var curtain = GameUtl.GameComponent<LevelSwitchCurtainController>();
            string printed = "";
            for (int frame = 0; frame < 600 && !curtain.IsCurtainLifted; frame += 5)
            {
                printed += Run("wait 5");
            }
            return printed;
        }

        /// <summary>
        /// Runs frames, at least one and at most 3000, while a save is under way (the platform's critical operation):
        /// the options' save is spread over frames by real time, and a launch that cuts it short leaves the next
        /// launch without what it wrote; a user does not quit within its frames.
        /// </summary>
        public void RunWhileSaving()
        {
            int frame = 0;
            do
            {
                Run("wait 1");
            }
            while (++frame < 3000 && GameUtl.GameComponent<PhoenixGame>().Platform.InCriticalOperation);
        }

        /// <summary>
        /// Spawns the actor (`spawn` with its id and faction) where the pointer is, and runs frames five at a time,
        /// at most 500, while the battle's map rebuilds its navigation, which it does over frames by real time: a user
        /// waits for it. Returns what they printed.
        /// </summary>
        public string Spawn(string actor)
        {
            string printed = Run($"spawn {actor}", "wait 10");
            TacticalMap map = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>().Map;
            for (int i = 0; i < 100 && map.IsMapUpdateInProgress; i++)
            {
                printed += Run("wait 5");
            }
            return printed;
        }

        /// <summary>
        /// A first launch's new game as a user starts it: the licence and the usage-data choice
        /// accepted, the game mode picked, the settings' lines (a difficulty, the tutorial's toggle),
        /// START, the tutorial's battles ended, and 90 frames for the geoscape to open. Returns what it printed.
        /// </summary>
        public string NewGame(params string[] settings)
        {
            string printed = Run("click AcceptButton", "wait 10", "click OKButton", "wait 10", "click GameModeButton(Clone)", "wait 5")
                + Run(settings) + Run("click StartButton", "wait 90");
            // With the tutorial on, its two battles come first (GeoscapeGameModeDef.TutorialLevels): each is ended as a
            // user may end it, `win`, then the summary's Continue, and the geoscape follows.
            for (int battle = 0; battle < 2 && printed.Contains("====== Run Tactical Game ======") && !printed.Contains("====== Run Geoscape ======"); battle++)
            {
                // The battle takes `win` once it has written its restart save, which with its map's navigation is done over frames by real time.
                const string ready = "SAVE OPERATION:CorrespondingRestartSave is now";
                if (!printed.Substring(printed.LastIndexOf("====== Run Tactical Game ======")).Contains(ready))
                {
                    printed += RunUntil(ready);
                }
                printed += RunUntil("Entering UI state UIStateBattleSummary", "win") + Run("click ContinueButton", "wait 90");
            }
            return printed;
        }

        /// <summary>Gives the lines to the player as its stdin; returns what they printed.</summary>
        public string Run(params string[] lines)
        {
            int from = _output.GetStringBuilder().Length;
            foreach (string line in lines)
            {
                _host.HandleLine(line);
            }
            return _output.ToString().Substring(from);
        }

        /// <summary>
        /// Gives the lines, then runs frames ten at a time, at most 3000, until what they printed shows the
        /// text: a save, a load and the AI's turn spread their work over frames by real time, so a user
        /// waits for them to finish. Returns what they printed.
        /// </summary>
        public string RunUntil(string text, params string[] lines) => RunUntil(3000, text, lines);

        /// <summary>RunUntil with at most the given number of frames.</summary>
        public string RunUntil(int frames, string text, params string[] lines)
        {
            string printed = Run(lines);
            for (int frame = 0; frame < frames && !printed.Contains(text); frame += 10)
            {
                printed += Run("wait 10");
            }
            return printed;
        }

        private static readonly Lazy<int> ReceiversPort = new Lazy<int>(StartReceivers);

        /// <summary>Starts the receivers (stubs/Receivers) on a free port of this machine; returns the port.</summary>
        internal static int StartReceivers()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            new Thread(() => Receivers.Program.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
            Thread.Sleep(200);
            return port;
        }

        /// <summary>
        /// Points the game's telemetry and issue tracker at the receivers on this machine, as the player's
        /// start arguments do, so no test sends to the built-in addresses.
        /// </summary>
        internal static void PointAtTheReceivers()
        {
            string receivers = $"http://127.0.0.1:{ReceiversPort.Value}";
            typeof(PhoenixPoint.Common.Game.PhoenixGame).Assembly.GetType("AmplitudeWebClient")
                .GetField("AmplitudeApiUri", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, receivers + "/httpapi");
            global::Base.Utils.Web.JiraWebApi.TrackerUri = receivers;
        }

        // The launch's objects are destroyed and what the engine kept of it is forgotten, as when its process ends.
        private static void Stop() => EngineLoop.NewLaunch();

        public void Dispose()
        {
            Stop();
            Debug.unityLogger.logHandler = _previousLog;
            Application.rootPath = _previousRoot;
            Directory.Delete(_root, true);
        }
    }
}
