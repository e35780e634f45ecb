using Tests.Common;
using Xunit;

namespace Tests.Saves
{
    [Collection("EngineLoop")]
    public class LoadedSiteMenuTests
    {
        [Fact]
        public void ALoadedGamesBaseSiteWithItsAircraftParkedOpensItsMenuWhenClicked()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            session.Run("click ExitButton", "wait 5");
            session.RunUntil("Accessing first.zsav in mode Write: completed successfully!", "save_game first");
            // The save is read by real time; the loaded level then opens its UI scene and selects the aircraft in frames.
            string loaded = session.RunUntil("Loading scene GeoscapeUI Additive", "load_game first") + session.Run("wait 10");
            Assert.Matches("Loading savegame first[\\s\\S]*Loading scene GeoscapeUI Additive[\\s\\S]*Geoscape UI State: VehicleSelected", loaded);

            // The aircraft parked at the base lies under the pointer with the base, its position read back from the
            // save: the base's site is what the click picks, as in a new game, and its menu opens.
            string clicked = session.Run("click Site_PhoenixBase", "wait 5", "screen");
            Assert.Contains("SiteContextualMenu\n  Button+PhoenixGeneralButton MenuItem0", clicked.Replace("\r", ""));
            Assert.Contains("\"PHOENIX BASE ALPHA\"", clicked);
        }
    }
}
