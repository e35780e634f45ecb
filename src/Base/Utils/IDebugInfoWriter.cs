using System.IO;

namespace Base.Utils
{
    /// <summary>
    /// Writes debug info to writer.
    /// </summary>
    public interface IDebugInfoWriter
    {
        /// <summary>
        /// Output goes to the caller's TextWriter; the prefix is passed in on each call.
        /// </summary>
        void WriteDebugInfo(TextWriter writer, string prefix);
    }
}
