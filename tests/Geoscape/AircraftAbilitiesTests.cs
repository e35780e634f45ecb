using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class AircraftAbilitiesTests
    {
        private const string ScanButton = "GeoActionsBarActionButtonPrefab(Clone)#1";
        private const string RepairButton = "GeoActionsBarActionButtonPrefab(Clone)#2";

        private static GeoLevelController Level => GameUtl.CurrentLevel().GetComponent<GeoLevelController>();

        private static bool Visible(string site) => Level.Map.AllSites.Single(s => s.name == site).GetVisible(Level.PhoenixFaction);

        [Fact]
        public void ANewGamesManticoreStartsUnwornAndAWornOneIsRepairedAwayFromTheBaseForItsCostButNotInFlight()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            Assert.Contains("Vehicle Manticore 1 has 0 maintenance points", session.Run("click ExitButton", "get_vmp"));

            string inFlight = session.Run("set_vmp 80", "click Site_Scavenging", "wait 1", "click MenuItem0", "wait 30",
                "click " + RepairButton, "wait 2", "click " + RepairButton, "wait 2", "get_vmp", "screen");
            Assert.Contains("\"Emergency repair\" \"RequirementsNotMet\" \"0\" \"50\" \"10\"", inFlight);
            Assert.Contains("Vehicle Manticore 1 has 80 maintenance points", inFlight);

            string repaired = session.Run("wait 300", "click " + RepairButton, "wait 2", "click " + RepairButton, "wait 2", "get_vmp");
            Assert.Contains("Vehicle Manticore 1 has 30 maintenance points", repaired);
            Assert.Equal(250f, Level.PhoenixFaction.Wallet[ResourceType.Materials].Value);
            Assert.Equal(140f, Level.PhoenixFaction.Wallet[ResourceType.Tech].Value);
        }

        [Fact]
        public void TheManticoresScanRevealsTheExplorationSiteAsItsRangeGrowsAndASecondScanIsRefused()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            session.Run("click ExitButton", "click " + ScanButton, "wait 2", "click " + ScanButton, "wait 2");
            Assert.False(Visible("Site_Exploration"));

            string refused = session.Run("point " + ScanButton, "click " + ScanButton, "wait 2", "screen");
            Assert.Contains("\"Scan\" \"NoScanChargesLeft\"", refused);
            Assert.Single(Level.PhoenixFaction.Scanners);

            string revealed = session.Run("key space", "wait 300", "click Site_Exploration", "wait 2", "screen");
            Assert.True(Visible("Site_Exploration"));
            Assert.Contains("MenuItem0 \"Move here\"", revealed);
            Assert.DoesNotContain("Exception", refused + revealed);
        }

        [Fact]
        public void TheGeoscapeTutorialEndsWhenTheScanOfItsScanningStepRevealsASite()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame();
            session.Run("click ExitButton", "wait 3", "click ConfirmButton", "wait 3", "tutorial_show_step ManticoreNavigation", "wait 3",
                "click ConfirmButton", "wait 3");
            string step = session.Run("tutorial_show_step AreaScan", "wait 3", "screen", "click ConfirmButton", "wait 3");
            Assert.Contains("\"SCANNING\" \"An aircraft can scan the area around it for new sites. Select the Manticore and use its scan.\"", step);

            string completed = session.Run("click " + ScanButton, "wait 2", "click " + ScanButton, "wait 2", "key space", "wait 300", "screen");
            Assert.Contains("Show tutorial step 'H_ScanStarted'", completed);
            Assert.Contains("\"TUTORIAL COMPLETE\"", completed);
            Assert.Contains("Achievement CompleteTutorial progress: 100%", session.Run("click ConfirmButton", "wait 3"));
        }

        [Fact]
        public void ARadarBuiltAtTheBaseFromItsMenuRevealsTheSitesAroundAndARefuelStationRefuelsTheLandedAircraft()
        {
            using var session = new PlayerSession();
            try
            {
                session.Start();
                session.NewGame("click GameOptionToggle");
                string menu = session.Run("click ExitButton", "inf_fuel=false", "rangev 100", "click Site_PhoenixBase", "wait 2", "screen");
                Assert.Contains("MenuItem1 \"Build radar\"", menu);
                Assert.Contains("MenuItem2 \"Build refuel station\"", menu);
                Assert.False(Visible("Site_Exploration"));

                session.Run("click MenuItem1", "wait 3");
                Assert.True(Visible("Site_Exploration"));
                Assert.Equal(225f, Level.PhoenixFaction.Wallet[ResourceType.Materials].Value);
                Assert.Equal(125f, Level.PhoenixFaction.Wallet[ResourceType.Tech].Value);

                GeoVehicle manticore = Level.PhoenixFaction.Vehicles.Single();
                Assert.Equal(100f, manticore.RangeRemaining.Value);
                // The radar's item is greyed now, and greyed items go to the end of the menu.
                Assert.Contains("MenuItem1 \"Build refuel station\"", session.Run("click Site_PhoenixBase", "wait 2", "screen"));
                session.Run("click MenuItem1", "wait 3");
                Assert.Equal(manticore.Stats.MaximumRange, manticore.RangeRemaining);
                Assert.Equal(125f, Level.PhoenixFaction.Wallet[ResourceType.Materials].Value);
            }
            finally
            {
                // The console variable is static: the next launch in this process starts with infinite fuel again.
                GeoNavComponent.InfFuel = true;
            }
        }

        [Fact]
        public void PlusAmmoGivesTheSoldierTheStoredMagazineWithNoExceptionAndTheCountsStayAfterReopening()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            string taken = session.Run("click ExitButton", "click Button", "wait 5", "click SideButton", "wait 5", "screen");
            Assert.Contains("\"Weight 5/12\" \"Weight 5/12\" \"Storage 2/50\"", taken);
            Assert.DoesNotContain("Exception", taken);

            string reopened = session.Run("click CloseButton", "wait 5", "click Button", "wait 5", "screen");
            Assert.Contains("\"Weight 5/12\" \"Weight 5/12\" \"Storage 2/50\"", reopened);
            // Each of the two soldiers set out with one magazine; the first now carries the stored one too.
            Assert.Equal(3, Level.PhoenixFaction.Soldiers.Sum(s => s.InventoryItems.Count(i => i.ItemDef.name == "AssaultRifle_AmmoClip_ItemDef")));
            Assert.DoesNotContain(Level.PhoenixFaction.ItemStorage.Items.Values, i => i.ItemDef.name == "AssaultRifle_AmmoClip_ItemDef");
        }
    }
}
