/*
 * Gives the tactical actor in the current selection int.MaxValue action points through the
 * set_infinite_ap console command. The menu entry offers no arguments.
 */
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.View;
using System.Collections.Generic;
using UnityEngine;

namespace UnityTools.AnvilCheats
{
    public class ACE_InfiniteAP : IAdvancedCheatEntry
    {
        private const int ADD_HEALTH = 2147483647;

        public string MenuItem => "Tactical/Infinite AP";
        public string ConsoleCommand => "set_infinite_ap";

        public bool KeepArgumentsOpen => false;

        public List<AnvilCheatArgument> GetArguments()
        {
            return new List<AnvilCheatArgument>();
        }

        [ConsoleCommand(Command = "set_infinite_ap")]
        public static void RunConsoleCommand(IConsole console)
        {
            TacticalActor actor = TacticalView.TryGetActorInSelection();
            // With nothing selected, the command only reports the failure and leaves every stat
            // unchanged.
            if (actor == null)
            {
                console.WriteLine("Failed to find actor under cursor");
                return;
            }

            CharacterStats stats = actor.CharacterStats;

            // The maximum is set before the current value, and both are given int.MaxValue.
            stats.ActionPoints.SetMax(ADD_HEALTH, true);
            stats.ActionPoints.Set(ADD_HEALTH, true);
        }
    }
}
