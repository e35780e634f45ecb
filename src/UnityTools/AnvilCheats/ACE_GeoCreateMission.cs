/*
 * Supplies the argument list for the geoscape mission-creation cheat: three fixed mission types,
 * then one "haven <faction short name> <zone def name>" entry for every pairing of a level faction
 * with a haven zone def from the def repository. The faction loop runs only inside a geoscape
 * level. Elsewhere, just the three fixed entries come back.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Utils.GameConsole;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace UnityTools.AnvilCheats
{
    public class ACE_GeoCreateMission : IAdvancedCheatEntry
    {
        public string MenuItem => "Geoscape/Create Mission";

        public string ConsoleCommand => "create_mission";

        public bool KeepArgumentsOpen => false;

        public List<AnvilCheatArgument> GetArguments()
        {
            List<AnvilCheatArgument> cheatArguments = new List<AnvilCheatArgument>();

            //Predetermined mission types
            cheatArguments.Add(new AnvilCheatArgument()
            {
                ArgType = AnvilArgumentType.GenericValue,
                Value = "base"
            });

            cheatArguments.Add(new AnvilCheatArgument()
            {
                ArgType = AnvilArgumentType.GenericValue,
                Value = "scavenging"
            });
            
            cheatArguments.Add(new AnvilCheatArgument()
            {
                ArgType = AnvilArgumentType.GenericValue,
                Value = "alien"
            });

            //Extract the possible zone types and throw it into mission spawning
            const string HAVEN_MISSION_BEGINNING = "haven";

            GeoLevelController levelController =
                GameUtl.CurrentLevel()?.GetComponent<GeoLevelController>();

            IEnumerable<GeoHavenZoneDef> repository = 
                GameUtl.Game()?.GetComponent<Base.Defs.DefRepository>()?.GetAllDefs<GeoHavenZoneDef>();

            // Without a GeoLevelController the repository is not walked. Worked count: 3 factions
            // and 4 zone defs add 12 haven entries, for 15 arguments in all.
            if (levelController != null)
            {
                //Go through each faction and go through each zone
                foreach (GeoFaction geoFaction in levelController.Factions)
                {
                    foreach (GeoHavenZoneDef havenZoneDef in repository)
                    {
                        cheatArguments.Add(new AnvilCheatArgument()
                        {
                            ArgType = AnvilArgumentType.GenericValue,
                            Value = HAVEN_MISSION_BEGINNING + " " + 
                                    geoFaction.Def.PPFactionDef.ShortName + " " + havenZoneDef.name,
                        });
                    }
                }
            }

            return cheatArguments;
        }
    }
}
