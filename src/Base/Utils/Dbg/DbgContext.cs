using System;

namespace Base.Utils.Dbg
{
    /// <summary>
    /// Delegate to execute when debug context is run.
    /// </summary>
    /// <param name="ctx">Context that is running.</param>
    public delegate void DbgContextDelegate(DbgContext ctx);

    /// <summary>
    /// Options regarding the debug context.
    /// </summary>
    public enum DbgContextOption
    {
        /// <summary>
        /// Zero, meaning no options are set.
        /// </summary>
        Basic = 0,
        /// <summary>
        /// Enable debug drawig of this context.
        /// </summary>
        EnableDraw = 1,
        /// <summary>
        /// When true, debug context will automatically be destroyed when the C# garbage collector destroys it.
        /// </summary>
        AutoRelease = 4,
        /// <summary>
        /// Same value as AutoRelease, so the default turns on auto-release but not drawing.
        /// </summary>
        Default = 4
    };
}
