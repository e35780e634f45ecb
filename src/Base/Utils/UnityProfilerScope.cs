/*
 * A disposable named scope for using blocks, in which the constructor calls Start and Dispose
 * calls Stop.
 */
using System;
using JetBrains.Annotations;

namespace Base.Utils
{
    public struct UnityProfilerScope : IDisposable
    {
        public UnityProfilerScope([NotNull] string scope)
        {
            ScopeName = scope;
            Start();
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public string ScopeName { get; private set; }
        
        public void Dispose() 
            => Stop();
    }
}
