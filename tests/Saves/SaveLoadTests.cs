using System.Linq;
using Base.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Saves
{
    [Collection("EngineLoop")]
    public class SaveLoadTests
    {
        [Fact]
        public void AGeoscapeGameSavedFromTheConsoleAndLoadedBackHasTheResearchItWasSavedWith()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame();
            session.Run("research complete px AlienBiology");
            // A save and a load spread their work over frames by real time: the user waits for them to end.
            session.RunUntil("Accessing first.zsav in mode Write: completed successfully!", "save_game first");

            // The list reads each save's header by real time too: the user waits for the listed save.
            string changed = session.Run("research complete px AlienWeapons", "wait 3") + session.RunUntil(" first v.1", "list_games")
                + session.Run("research_stats");
            Assert.Contains(" first v.1", changed);
            Assert.Contains("PX_AlienWeapons_ResearchDef - State: Completed", changed);

            string loaded = session.Run("load_game first") + session.RunUntil("Geoscape UI State: VehicleSelected") + session.Run("research_stats");
            Assert.Contains("Loading savegame first...", loaded);
            Assert.Contains("PX_AlienBiology_ResearchDef - State: Completed", loaded);
            Assert.Contains("PX_AlienWeapons_ResearchDef - State: Unlocked", loaded);

            string missing = session.RunUntil("Could not find savegame nothere", "load_game nothere") + session.Run("research_stats");
            Assert.Contains("Could not find savegame nothere", missing);
            Assert.Contains("PX_AlienWeapons_ResearchDef - State: Unlocked", missing);
        }

        [Fact]
        public void AnExplorationSavedMidwayEndsAfterTheLoadAtItsSavedEndTime()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            session.Run("click ExitButton", "wait 5", "click Site_Scavenging", "wait 5", "click MenuItem0", "wait 300");
            GeoVehicle vehicle = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().PhoenixFaction.Vehicles.First();
            // The aircraft has arrived and time stands paused, so the exploration starts at this time.
            TimeUnit started = vehicle.Timing.Now;
            session.Run("click MenuItem0", "wait 100", "key space", "wait 2");
            Assert.True(vehicle.IsExploringSite);
            TimeUnit saved = vehicle.Timing.Now;
            session.RunUntil("Accessing midway.zsav in mode Write: completed successfully!", "save_game midway");

            session.RunUntil("Geoscape UI State: VehicleSelected", "load_game midway");
            // Time is resumed once the loading curtain has lifted, as a user sees the map.
            session.RunUntilTheCurtainLifts();
            GeoVehicle loaded = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().PhoenixFaction.Vehicles.First();
            Assert.True(loaded.IsExploringSite);
            TimeUnit explored = TimeUnit.Invalid;
            loaded.SiteExplored += explorer => explored = explorer.Timing.Now;
            // The lift frees the map's keys at the end of a later frame's input update (InputController), so a key in
            // the frame after the lift is lost: the user presses it a moment later.
            session.Run("wait 5", "key space");
            for (int frame = 0; frame < 600 && !explored.IsValid; frame += 5)
            {
                session.Run("wait 5");
            }

            // The saved end stands: the loaded timer does not run the site's full exploration time again.
            TimeUnit explorationTime = loaded.CurrentSite.ExplorationTime;
            Assert.True(explored >= started + explorationTime && explored < saved + explorationTime, $"{started} {saved} {explored}");
        }
    }
}
