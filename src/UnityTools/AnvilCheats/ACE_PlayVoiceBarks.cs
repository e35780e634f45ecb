/*
 * Lets a tester raise a voice bark event on the selected tactical actor. GetArguments scans the
 * def repository for tactical event defs whose name contains "voice_eventdef", ignoring case, and
 * offers each name as an argument. The console command then looks the name up again and raises the
 * matching def through the actor's eventus component. KeepArgumentsOpen is true for this entry.
 */
using Base.Core;
using Base.Defs;
using Base.Utils.GameConsole;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.View;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace UnityTools.AnvilCheats
{
    public class ACE_PlayVoiceBarks : IAdvancedCheatEntry
    {
        public string MenuItem => "Tactical/Play Voice Bark";
        public string ConsoleCommand => "play_voice_bark";

        public bool KeepArgumentsOpen => true;

        public List<AnvilCheatArgument> GetArguments()
        {
            IEnumerable<TacticalEventDef> defCollection =
	            GameUtl.Game()?.GetComponent<DefRepository>()?.GetAllDefs<TacticalEventDef>();
            
            List<TacticalEventDef> foundVoiceDefs = new List<TacticalEventDef>();
            // With no running game or repository, the list stays empty and no arguments are
            // offered.
            if (defCollection != null)
            {
                foreach (TacticalEventDef def in defCollection.ToArray())
                {
                    if (def.name.IndexOf("voice_eventdef", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        foundVoiceDefs.Add(def);
                    }
                }
            }

            List<AnvilCheatArgument> cheatArguments = new List<AnvilCheatArgument>();
            foreach (TacticalEventDef def in foundVoiceDefs)
            {
                cheatArguments.Add(new AnvilCheatArgument()
                {
                    ArgType = AnvilArgumentType.GenericValue,
                    Value = def.name
                });
            }

            return cheatArguments;
        }

        [ConsoleCommand(Command = "play_voice_bark", Description = "[Def Name] Plays the voice bark")]
        public static void PlayVoiceBark(IConsole console, string eventDefName)
        {
            IEnumerable<TacticalEventDef> defCollection =
	            GameUtl.Game()?.GetComponent<DefRepository>()?.GetAllDefs<TacticalEventDef>();

            if (defCollection == null)
            {
                console.WriteLine("Failed to find Def Repo");
                return;
            }

            // The match is exact and case-sensitive, unlike the listing filter. Names offered by
            // GetArguments still match because they are the def names themselves. If several defs
            // share a name, the first one wins.
            TacticalEventDef eventDef = defCollection.FirstOrDefault(a => a.name == eventDefName);

            if (eventDef == null)
            {
                console.WriteLine("Failed to find matching Def");
                return;
            }

            // The def is resolved before the actor, so a bad name is reported even when nothing is
            // selected.
            TacticalActor actor = TacticalView.TryGetActorInSelection();
            if (actor == null)
            {
                console.WriteLine("Failed to find actor under cursor");
                return;
            }

            actor.TacActorEventusComponent.RaiseEvent(eventDef, false);
        }
    }
}
