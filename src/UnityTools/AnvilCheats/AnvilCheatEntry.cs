/*
 * Serializable form of a cheat entry. It can copy another entry and runs its console command with
 * one optional argument, passed as whitespace-separated tokens.
 */
using System;
using System.Collections.Generic;
using Base.Utils.GameConsole;
using UnityEngine;

namespace UnityTools.AnvilCheats
{
    [Serializable]
    public class AnvilCheatEntry
    {
        public string MenuItem;
        public string ConsoleCommand;
        public bool KeepArgumentsOpen;
        public AnvilArgumentsRequest GetArguments;

        [SerializeField]
        private List<AnvilCheatArgument> Args = new List<AnvilCheatArgument>();

        public AnvilCheatEntry() { }

        public AnvilCheatEntry(AnvilCheatEntry copy, bool useDefinedArguments)
        {
            MenuItem = copy.MenuItem;
            ConsoleCommand = copy.ConsoleCommand;
            KeepArgumentsOpen = copy.KeepArgumentsOpen;
            // With useDefinedArguments, the delegate reads copy's serialized Args each time it is
            // called. Otherwise the copy's delegate is shared. The new entry's own Args list stays
            // empty.
            GetArguments = useDefinedArguments ? new AnvilArgumentsRequest(() => copy.Args) : copy.GetArguments;
        }

        public void InvokeCommand(AnvilCheatArgument arg, IConsole console)
        {
            string[] argsArray = new string[] { };
            if (arg != null)
            {
                // Split() with no separators breaks on whitespace, so "Torso 25" becomes ["Torso",
                // "25"]. A null arg sends no arguments at all.
                argsArray = arg.GetTextValue().Split();
            }

            ConsoleCommandAttribute.Invoke(ConsoleCommand, argsArray, console);
        }
    }
}
