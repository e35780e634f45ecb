namespace Base.Core
{
    /// <summary>
    /// Values run in order up to Max. A new value added before Max stays inside loops bounded by
    /// Max.
    /// </summary>
    public enum UpdateType
    {
        None, // This is a bug.

        TimeOrNextFrame, // We don't know how we will update next time, check on the next frame if we have reached our target time.
        NextFrame, // We don't know how we will update next time, check on the next frame.
        NextFixed, // We don't know how we will update next time, check on the next fixed update.
        Now, // This updateable wants to be updated again this frame. Possibility of infinite loop.

        Never, // This updateable wants to be sleeping. Will be woken remotely when stuff happens.
        StopScheduler, // Stop running the Scheduler at the end of this frame (use sparingly!)
        ThisFrame, // This synchronously triggered action wants to run this frame (but after the original updateable)
        Continue, // This synchronously triggered action is done, continue processing from here (bypassing update queue)
        Max // Bug indicator. Also used for convenience for iteration.
    }

    public enum UpdateStatus
    {
        /// <summary>
        /// Stages in an updateable's life: added, then updated, then stopped.
        /// </summary>
        Added,
        Updated,
        Stopped
    }

    /// <summary>
    /// The type returned by IUpdateable.CatchException to choose whether an exception is kept or
    /// passed on.
    /// </summary>
    public enum UpdateableExceptionAction
    {
        CatchException,
        PropagateException
    }
}
