using System.Collections.Generic;
using System.Linq;

namespace Base.Utils.GameConsole
{
    /// <summary>
    /// Assign value to the virable
    /// </summary>
    class AssignVariableCommand : ICommand
    {
        public string VariableName;
        public string Value;

        #region ICommand Members

        public void Execute(IConsole context)
        {
            // Value is passed on as the raw parsed text.
            ConsoleVariableAttribute.SetValue(VariableName, Value);
        }

        #endregion
    }

    /// <summary>
    /// Get the value of variable
    /// </summary>
    class QueryVariableCommand : ICommand
    {
        public string VariableName;
        #region ICommand Members

        public void Execute(IConsole context)
        {
            // false is passed as the last argument of DumpVariableInfo.
            Helper.DumpVariableInfo(VariableName, context, false);
        }

        #endregion
    }

    /// <summary>
    /// Call command.
    /// </summary>
    class CommandCallCommand : ICommand
    {
        public string Command;

        public IEnumerable<string> Arguments;

        #region ICommand Members

        public void Execute(IConsole context)
        {
            // Arguments is copied to an array at execution, so the parsed list is read afresh on
            // each run.
            ConsoleCommandAttribute.Invoke(Command, Arguments.ToArray(), context);
        }

        #endregion
    }

    /// <summary>
    /// Empty commands are used so that we can end command lines with ';'.
    /// </summary>
    class EmptyCommand : ICommand
    {

        #region ICommand Members

        /// <summary>
        /// Does nothing on purpose; it stands for a blank entry, a trailing ';' or a comment.
        /// </summary>
        public void Execute(IConsole context)
        {
        }

        #endregion
    }
}
