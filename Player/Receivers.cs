using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Player
{
    /// <summary>
    /// Starts the stand-ins of the telemetry collector and the issue tracker (stubs/Receivers) beside the
    /// player, on the port of each start argument that points the game at this machine
    /// (`-telemetryUrl=http://127.0.0.1:5080/httpapi`, `-trackerUrl=http://127.0.0.1:5080`); they stop with it,
    /// however it ends.
    /// </summary>
    public static class Receivers
    {
        public static void Start(string[] args)
        {
            var ports = args.Where(a => a.StartsWith("-telemetryUrl=") || a.StartsWith("-trackerUrl="))
                .Select(a => Uri.TryCreate(a.Substring(a.IndexOf('=') + 1), UriKind.Absolute, out Uri uri) ? uri : null)
                .Where(uri => uri != null && uri.IsLoopback)
                .Select(uri => uri.Port).Distinct();
            foreach (int port in ports)
            {
                string receivers = Path.Combine(AppContext.BaseDirectory, "Receivers.dll");
                Process process = Process.Start(new ProcessStartInfo("dotnet", $"\"{receivers}\" {port} {Environment.ProcessId}") { UseShellExecute = false });
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => { if (!process.HasExited) process.Kill(); };
                // The game sends nothing before the first frames; the receiver is listening by then.
                System.Threading.Thread.Sleep(500);
            }
        }
    }
}
