using System;

namespace Base.Core
{
    /// <summary>
    /// A unit of scheduled work. NextUpdate says when it runs again, and Stopped marks completion.
    /// </summary>
    public interface IUpdateable
    {
        // Advanced use cases may register callbacks for when an Updateable completes
        event Action<IUpdateable> OnStop;

        /// <summary>
        /// Given the failing updateable and its exception, this returns whether to keep or pass on
        /// the error. The setter lets callers replace the handler.
        /// </summary>
        Func<IUpdateable, Exception, UpdateableExceptionAction> CatchException { get; set; }

        // Monitor for this updateable, if any
        IUpdateableMonitor Monitor { get; }

        // Timing information for this updateable
        Timing Timing { get; }

        // True if this IUpdateable has been 'completed'
        bool Stopped { get; }

        // Where should this updateable be updated next?
        NextUpdate NextUpdate { get; }

        // The result of this IUpdateable, if Stopped is true.
        object Result { get; }

        // The Exception that occurred while running this IUpdateable, if any.
        System.Exception Exception { get; }

        // Stop executing this IUpdateable
        void Stop(object result = null);

        // Restart updating this updateable
        void Restart(NextUpdate nextUpdate);

        // Create a NextUpdate object from this IUpdateable object.
        NextUpdate WaitFor();
    }
}
