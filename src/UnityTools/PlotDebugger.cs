/*
 * Console command plt_dbg pushes every MapPlotDef from the game's def repository onto a static
 * stack. It then starts a coroutine on the PlotDebugger component attached to the game object,
 * which pops and prints one plot name per frame. ConsoleCall and the coroutine communicate only
 * through static fields, so _console must be assigned before the coroutine starts.
 */
using Base.Core;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Levels.MapGeneration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityTools
{
    public class PlotDebugger : MonoBehaviour
    {
        private const string SOURCE_DIR = "DebugTools";
        private const string OUTPUT_FILE = SOURCE_DIR + @"/PlotDebugLog.txt";

        /// <summary>
        /// Kept so the coroutine, which runs after ConsoleCall has returned, can still write
        /// output.
        /// </summary>
        private static IConsole _console;
        /// <summary>
        /// Popped in reverse push order and never cleared by ConsoleCall, so a second call made
        /// before the coroutine drains it adds to the plots still waiting.
        /// </summary>
        private static Stack<MapPlotDef> _plots = new Stack<MapPlotDef>();
        private static string _log = string.Empty;

        [ConsoleCommand(Command = "plt_dbg", Description = "Test if plots load and unload properly during runtime. Takes target file name in Streaming Assets as argument.")]
        public static void ConsoleCall(IConsole console, string args = "DebugPlots.txt")
        {
            try
            {
                console.WriteLine("Plot Debug:");
                // The ?. guards only Game(); if Game() returns null, plotDefs is null and Count()
                // throws ArgumentNullException, which the catch below prints.
                var plotDefs = GameUtl.Game()?.GetComponent<Base.Defs.DefRepository>().GetAllDefs<MapPlotDef>();
                console.WriteLine($"Found: {plotDefs.Count()} plots...");

                foreach (var plotDef in plotDefs)
                {
                    _plots.Push(plotDef);
                }

                _log = string.Empty;
                _console = console;

                console.WriteLine($"Starting: {_plots.Count()} plots...");

                // StartCoroutine by name looks up StartDebug on that component instance; if
                // FindInstance returns null this throws, and the exception lands in the catch.
                FindInstance().StartCoroutine(nameof(StartDebug));
            }
            catch (Exception e)
            {
                console.Write(e.ToString());
            }
        }

        private static PlotDebugger FindInstance()
        {
            return GameUtl.Game().GetComponent<PlotDebugger>();
        }

        public IEnumerator StartDebug()
        {
            while (_plots.Count != 0)
            {
                var plotDef = _plots.Pop();
                _console.WriteLine("Plot: " + plotDef.name);

                // Waits one frame per plot so the log is spread over frames.
                yield return null;
            }
            yield return null;
        }
    }
}
