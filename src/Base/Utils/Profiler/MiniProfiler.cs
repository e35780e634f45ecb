/*
 * Times named code scopes by accumulating a call count and elapsed stopwatch ticks per string id,
 * then prints them as an aligned text table. Callers pair BeginScope and EndScope with the same id
 * on the single lazily created Instance. GetStats and DumpStats read the accumulated entries, and
 * Reset drops them. The "prof" console command runs reset and dump at runtime.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Base.Utils.GameConsole;
using JetBrains.Annotations;
using UnityEngine;

namespace Base.Utils.Profiler
{
  public class MiniProfiler
  {
    /// <summary>
    /// Accumulated data for one scope id; its stopwatch is assigned on the first BeginScope and
    /// reused by every later call with that id.
    /// </summary>
    class ScopeEntry
    {
      public int TimesCalled;
      public long TotalTicks;
      public Stopwatch Stopwatch;
    }

    private const string NumbersFormat = "N0";

    private static MiniProfiler _instance;

    private readonly LazyCache<Stopwatch> _stopwatches;
    private readonly LazyCache<string, ScopeEntry> _entries;

    public static MiniProfiler Instance
    {
      get { return _instance ?? (_instance = new MiniProfiler()); }
    }

    private MiniProfiler()
    {
      _stopwatches = new LazyCache<Stopwatch>
      {
        CreateFn = () => new Stopwatch()
      };

      _entries = new LazyCache<string, ScopeEntry>
      {
        CreateFn = key => new ScopeEntry()
      };
    }

    public void BeginScope(string id)
    {
      var entry = _entries.Get(id);

      // Update stats
      entry.TimesCalled++;

      // Mark stopwatch
      if (entry.Stopwatch == null)
        entry.Stopwatch = _stopwatches.New();

      // Restart zeroes the shared watch, so a nested or recursive BeginScope with the same id
      // starts timing again from zero for that id.
      entry.Stopwatch.Restart();
    }

    /// <summary>
    /// Must follow a BeginScope for the same id, since only BeginScope gives an entry its
    /// stopwatch. The watch is read but not stopped; the next BeginScope restarts it.
    /// </summary>
    public void EndScope(string id)
    {
      var entry = _entries.Get(id);

      long elapsed = entry.Stopwatch.ElapsedTicks;

      // Update stats
      entry.TotalTicks += elapsed;
    }

    public void Reset()
    {
      _entries.Clear();
      _stopwatches.Reset();
    }

    [PublicAPI]
    public string GetStats()
    {
      var sw = new StringWriter();
      DumpStats(sw);
      return sw.ToString();
    }
    
    [PublicAPI]
    public string GetStats(int timeDivider)
    {
      var sw = new StringWriter();
      DumpStats(sw, timeDivider);
      return sw.ToString();
    }

    public void DumpStats(TextWriter writer)
    {
      // Ticks per microsecond, so totals and means are shown in microseconds; for example a
      // Frequency of 10,000,000 gives a divider of 10.
      DumpStats(writer, Stopwatch.Frequency/1000/1000);
    }

    public void DumpStats(TextWriter writer, long timeDivider)
    {
      // With no recorded scope the widths fall back to the headers and only the header row is written.
      int maxIdLength  = _entries.Select(kv => kv.Key.Length).DefaultIfEmpty(0).Max();
      int maxCallsSize = GetNumColumnSize(kv => kv.Value.TimesCalled, "Calls");
      int maxTicksSize = GetNumColumnSize(kv => kv.Value.TotalTicks / timeDivider, "Total");
      // Integer division truncates: 12,345 ticks over 4 calls with divider 10 gives 3,086 / 10 =
      // 308.
      int maxMeanSize  = GetNumColumnSize(kv => kv.Value.TotalTicks / kv.Value.TimesCalled / timeDivider, "Mean");

      // Each numeric column is right-aligned to its widest value or header, plus two spaces of
      // separation.
      writer.WriteLine("ID".PadRight(maxIdLength) + "Calls".PadLeft(maxCallsSize + 2) + "Total".PadLeft(maxTicksSize + 2) + "Mean".PadLeft(maxMeanSize + 2));

      // Rows run from the largest total time down.
      foreach (var entry in _entries.OrderByDescending(kv => kv.Value.TotalTicks))
      {
        writer.Write(entry.Key.PadRight(maxIdLength));
        writer.Write(entry.Value.TimesCalled.ToString(NumbersFormat, CultureInfo.InvariantCulture).PadLeft(maxCallsSize + 2));
        writer.Write((entry.Value.TotalTicks / timeDivider).ToString(NumbersFormat, CultureInfo.InvariantCulture).PadLeft(maxTicksSize + 2));
        writer.Write((entry.Value.TotalTicks / entry.Value.TimesCalled / timeDivider).ToString(NumbersFormat, CultureInfo.InvariantCulture).PadLeft(maxMeanSize + 2));
        writer.WriteLine();
      }
    }

    private int GetNumColumnSize(Func<KeyValuePair<string, ScopeEntry>, long> columnFunc, string header)
    {
      // Width is measured on the formatted text, so the thousands separators from "N0" count:
      // 1234567 becomes "1,234,567", nine characters.
      int numbersMaxLength = _entries.Select(columnFunc).Select(n => n.ToString(NumbersFormat, CultureInfo.InvariantCulture).Length).DefaultIfEmpty(0).Max();
      int headerLength     = header.Length;

      return Math.Max(numbersMaxLength, headerLength);
    }

    [ConsoleCommand(Command = "prof", Description = " (command) - Controls the mini profiler. Use 'help' command for list of commands")]
    public static void MiniProfilerCommand(IConsole console, string command)
    {
      switch (command)
      {
        case "help":
        {
          console.WriteLine("reset - clears the accumulated stats");
          console.WriteLine("dump - dumps the current stats in the console");
          break;
        }

        case "reset":
        {
          Instance.Reset();
          break;
        }

        // The table goes to the Unity log rather than to the console that was passed in.
        case "dump":
        {
          UnityEngine.Debug.Log(Instance.GetStats());
          break;
        }

        default:
        {
          console.WriteLine("Invalid command: " + command);
          break;
        }
      }
    }
  }
}
