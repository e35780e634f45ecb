using System;

namespace Base.Utils.GameConsole
{
    /// <summary>
    /// Exception thrown by a command when it cannot continue execution
    /// </summary>
    class ConsoleCommandException : Exception
    {
        /// <summary>
        /// The message is the only detail this exception carries.
        /// </summary>
        public ConsoleCommandException(string message)
            : base(message)
        {
        }
    }
}
