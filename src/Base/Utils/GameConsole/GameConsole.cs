/*
 * Loads console variables first, then console commands, into their reflection-built registries.
 */
namespace Base.Utils.GameConsole {
    public static class GameConsole {
        public static void Init() {
            ConsoleVariableAttribute.LoadVariables();
            ConsoleCommandAttribute.LoadCommands();
        }
    }
}
