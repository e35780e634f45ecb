using System.Linq;
using Base.Core;
using Base.Utils;
using PhoenixPoint.Geoscape.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Saves
{
    [Collection("EngineLoop")]
    public class LoadedSiteMenuTests
    {
        [Fact]
        public void ALoadedGameShowsTheRivalAircraftAtTheHavensAndItsBaseWithTheAircraftParkedOpensItsMenuWhenClicked()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            session.Run("click ExitButton", "wait 5");
            session.RunUntil("Accessing first.zsav in mode Write: completed successfully!", "save_game first");
            // The save is read by real time; the map takes clicks once the loaded level plays and its curtain has lifted.
            string loaded = session.RunUntil("Loading scene GeoscapeUI Additive", "load_game first");
            loaded += session.RunUntilTheCurtainLifts();
            Assert.Matches("Loading savegame first[\\s\\S]*Loading scene GeoscapeUI Additive[\\s\\S]*Geoscape UI State: VehicleSelected", loaded);
            Assert.True(GameUtl.GameComponent<LevelSwitchCurtainController>().IsCurtainLifted);

            // The rivals' aircraft stand at the havens that Phoenix has inspected, as in the new game: the sites enter
            // play with their saved state before the aircraft that look at it.
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            Assert.Equal(4, level.Map.Vehicles.Count(vehicle => vehicle.IsVisible));

            // The aircraft parked at the base lies under the pointer with the base, its position read back from the
            // save: the base's site is what the click picks, as in a new game, and its menu opens.
            string clicked = session.Run("click Site_PhoenixBase", "wait 5", "screen");
            Assert.Contains("SiteContextualMenu\n  Button+PhoenixGeneralButton MenuItem0", clicked.Replace("\r", ""));
            Assert.Contains("\"PHOENIX BASE ALPHA\"", clicked);
        }
    }
}
