/*
 * Lists the geoscape events that the event system reports as valid at the site under the cursor
 * for the viewer faction. Each event def's EventID becomes one selectable argument for the
 * event-set cheat.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Utils.GameConsole;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace UnityTools.AnvilCheats
{
    public class ACE_GeoSetEvent : IAdvancedCheatEntry
    {
        public string MenuItem => "Geoscape/Event Set";

        public string ConsoleCommand => "geo_event_set";

        public bool KeepArgumentsOpen => false;

        public List<AnvilCheatArgument> GetArguments()
        {
            GeoLevelController levelController = GameUtl.CurrentLevel()?.GetComponent<GeoLevelController>();

            // Outside a geoscape level there is no event system to ask, so an empty list comes
            // back and no choices are offered.
            if (levelController == null)
                return new List<AnvilCheatArgument>();
            
            List<GeoscapeEventDef> foundEvents = new List<GeoscapeEventDef>();
            GeoSite site = GeoSite.SelectSiteUnderCursor();

            GeoscapeEventSystem eventSystem = 
                levelController.GetComponent<GeoscapeEventSystem>();
            // Fills foundEvents in place rather than returning a new list.
            eventSystem.GetValidEventsForSite(site, 
                levelController.ViewerFaction, 
                foundEvents,
                true);

            List<AnvilCheatArgument> cheatArguments = new List<AnvilCheatArgument>();
            foreach (GeoscapeEventDef eventDef in foundEvents)
            {
                cheatArguments.Add(new AnvilCheatArgument()
                {
                    ArgType = AnvilArgumentType.GenericValue,
                    Value = eventDef.EventID
                });
            }

            return cheatArguments;
        }
    }
}
