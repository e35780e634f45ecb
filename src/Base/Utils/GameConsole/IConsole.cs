namespace Base.Utils.GameConsole
{
    /// <summary>
    /// Interface representing a console class. Allws to write output information and read data from the console.
    /// </summary>
    public interface IConsole
    {
        /// <summary>
        /// Context for the console, as given by creator.
        /// </summary>
        object Context { get; }

        /// <summary>
        /// Write to the console's output.
        /// </summary>
        /// <param name="format">Format of the data given with optional formatting parametres.</param>
        /// <param name="args">Arguments for the format.</param>
        void Write(string format, params object[] args);
        /// <summary>
        /// Write to the console's output with a new line appended.
        /// </summary>
        /// <param name="format">Format of the data given with optional formatting parametres.</param>
        /// <param name="args">Arguments for the format.</param>
        void WriteLine(string format, params object[] args);

        /// <summary>
        /// Executes the given command.
        /// </summary>
        /// <param name="line">Line representing the entire command.</param>
        /// <returns>True if command exists.</returns>
        bool ExecuteCommandLine(string line);
    }
}
