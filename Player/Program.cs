using System;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Starts the game as the engine's player does: `dotnet run --project Player [SceneName] [-setting ...]`.
    /// Each line of stdin is the user's input (see PlayerHost.HandleLine); at the end of stdin the player quits.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The telemetry and issue-tracker stand-ins start here, before the game, where a command-line
            // setting points the game at them.
            Receivers.Start(args);
            var host = new PlayerHost(Console.Out);
            host.Start(PlayerHost.FindRootPath(), PlayerHost.SceneFromArgs(args));
            string line;
            while (!Application.isQuitRequested && (line = Console.ReadLine()) != null)
            {
                host.HandleLine(line);
            }
            host.Quit();
            return 0;
        }
    }
}
