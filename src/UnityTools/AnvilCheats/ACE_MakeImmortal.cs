/*
 * Flips the tactical god-mode console variable and then prints the flag as read after the change.
 * The menu entry takes no arguments.
 */
using Base.Utils.GameConsole;
using PhoenixPoint.Tactical.Entities;
using System.Collections.Generic;

namespace UnityTools.AnvilCheats
{
    public class ACE_MakeImmortal : IAdvancedCheatEntry
    {
        private const int ADD_HEALTH = 2147483647;

        public string MenuItem => "Tactical/Toggle God Mode";
        public string ConsoleCommand => "make_immortal";

        public bool KeepArgumentsOpen => false;

        public List<AnvilCheatArgument> GetArguments()
        {
            return new List<AnvilCheatArgument>();
        }

        [ConsoleCommand(Command = "toggle_god_mode")]
        public static void RunConsoleCommand(IConsole console)
        {
            // The new value is the string form of the inverse of the current flag, so each call
            // toggles it: false becomes "true" and true becomes "false".
            ConsoleVariableAttribute.SetValue(
                "god_mode",
                TacticalActor.ConsoleVar_GodMode ? "false" : "true"
            );

            console.WriteLine("God Mode set to " + (TacticalActor.ConsoleVar_GodMode ? "true" : "false"));
        }
    }
}
