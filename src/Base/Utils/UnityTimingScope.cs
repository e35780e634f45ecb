/*
 * A disposable timing scope that starts a stopwatch when constructed. Disposing it stops the
 * stopwatch and logs the message with the elapsed milliseconds, so a using block logs how long its
 * body took.
 */
using System;
using System.Diagnostics;
using static Base.Utils.Dbg.Diag;

namespace Base.Utils
{
    public struct UnityTimingScope : IDisposable
    {
        /// <summary>
        /// Stopwatch is a class, so copies of this struct share and time the same watch.
        /// </summary>
        public Stopwatch Watch;
        public string    Message;
        
        public UnityTimingScope(string msg)
        {
            Message = msg;
            Watch   = new Stopwatch();
            Start();
        }

        public void Dispose()
        {
            Stop();
            LogMessage($"{Message}: {Watch.ElapsedMilliseconds}ms elapsed");
        }

        public void Stop()
        {
            Watch.Stop();
        }

        public void Start()
        {
            Watch.Start();
        }
    }
}
