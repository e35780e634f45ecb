/*
 * Begins a named scope on the shared MiniProfiler instance when constructed and ends the same id
 * on Dispose, so a using block marks the timed region.
 */
using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;
namespace Base.Utils.Profiler
{
    public struct MiniProfilerScope : IDisposable
    {
        private readonly string _id;
        public MiniProfilerScope(string id)
        {
            _id = id;
            MiniProfiler.Instance.BeginScope(id);
        }
        public void Dispose()
        {
            MiniProfiler.Instance.EndScope(_id);
        }
    }
}
