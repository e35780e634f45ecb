/*
 * Saves a geoscape game by console commands, changes research after the save, loads the save back
 * and checks that research is back in its saved state. Loading a save name that does not exist
 * must leave the game as it was. Research states are read from the research_stats output.
 */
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

            // AlienWeapons is completed only after the save, so the load must return it to
            // Unlocked while AlienBiology stays Completed.
            string changed = session.Run("research complete px AlienWeapons", "wait 3", "list_games", "wait 5", "research_stats");
            Assert.Contains(" first v.1", changed);
            Assert.Contains("PX_AlienWeapons_ResearchDef - State: Completed", changed);

            string loaded = session.Run("load_game first") + session.RunUntil("Geoscape UI State: VehicleSelected") + session.Run("research_stats");
            Assert.Contains("Loading savegame first...", loaded);
            Assert.Contains("PX_AlienBiology_ResearchDef - State: Completed", loaded);
            Assert.Contains("PX_AlienWeapons_ResearchDef - State: Unlocked", loaded);

            string missing = session.Run("load_game nothere", "wait 5", "research_stats");
            Assert.Contains("Could not find savegame nothere", missing);
            // After the failed load the research must still match the earlier successful load.
            Assert.Contains("PX_AlienWeapons_ResearchDef - State: Unlocked", missing);
        }
    }
}
