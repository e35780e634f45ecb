namespace Base.Utils.GameConsole
{
    /// <summary>
    /// Governs a class which represents a console command.
    /// </summary>
    internal interface ICommand
    {
        /// <summary>
        /// Called when the command is to be executed.
        /// </summary>
        /// <param name="context">Context the command is being executed in.</param>
        void Execute(IConsole context);
    }
}
