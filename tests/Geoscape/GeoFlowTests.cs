/*
 * Plays geoscape flows through PlayerSession. It covers events that are shown one after another,
 * with their trade paid only once, and a visited haven revealing sites that are then flown to and
 * explored. It also covers pause, diplomacy and scrap screens, reading wallet and site state from
 * the current level. A new game holds 300 materials: the 50-material trade leaves 250.
 */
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
    public class GeoFlowTests
    {
        private static GeoLevelController Level => GameUtl.CurrentLevel().GetComponent<GeoLevelController>();

        [Fact]
        public void EachTriggeredEventShowsInTurnAndItsTradeCostsItsMaterialsOnce()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");

            string first = session.Run("geo_event_trigger PX_STRANGER", "wait 30", "screen");
            Assert.Contains("Trade with the stranger (Materials: 50)", first);
            // The first choice makes the trade, and the second click closes its outcome.
            session.Run("click GeoSiteEncountersChoiceButtonPrefab(Clone)#1", "wait 10", "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 10");
            Assert.Equal(250f, Level.PhoenixFaction.Wallet[ResourceType.Materials].Value);

            // The second event is answered with its other choice, so it goes on to its next page
            // and no materials are taken.
            string second = session.Run("geo_event_trigger PX_STRANGER", "wait 30", "screen",
                "click GeoSiteEncountersChoiceButtonPrefab(Clone)#2", "wait 10", "screen");
            Assert.Contains("Geoscape UI State: UIStateGeoscapeEvent", second);
            Assert.Contains("New Jericho welcomes the stranger", second);
            Assert.Equal(250f, Level.PhoenixFaction.Wallet[ResourceType.Materials].Value);
        }

        [Fact]
        public void AVisitedHavenRevealsTheSitesAroundItWhichAreThenFlownToAndExplored()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            GeoSite exploration = Level.Map.AllSites.Single(s => s.name == "Site_Exploration");
            Assert.False(exploration.GetVisible(Level.PhoenixFaction));

            // Clicking the haven and its first menu item sends the aircraft there.
            session.Run("click Site_HavenSynedrion", "wait 5", "click MenuItem0", "wait 2");
            // The chosen item hides the menu with its items.
            Assert.DoesNotContain("MenuItem0", session.Run("screen"));
            // After 600 frames the aircraft has arrived. Its event is answered with the second
            // choice and closed, which reveals the sites around the haven.
            session.Run("wait 600", "click GeoSiteEncountersChoiceButtonPrefab(Clone)#2", "wait 10",
                "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 10");
            Assert.True(exploration.GetVisible(Level.PhoenixFaction));
            // A revealed site is visible but not yet inspected.
            Assert.False(exploration.GetInspected(Level.PhoenixFaction));

            // The aircraft flies to the revealed site, and after arrival its menu's first item is
            // Explore.
            string menu = session.Run("click Site_Exploration", "wait 5",
                "click MenuItem0", "wait 600", "screen");
            Assert.Contains("MenuItem0 \"Explore\"", menu);
            session.Run("click MenuItem0", "wait 5");
            Assert.True(Level.PhoenixFaction.Vehicles.First().IsExploringSite);
        }

        [Fact]
        public void PauseDiplomacyAndScrapShowOnTheirScreens()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");

            // A new game starts paused; the pause button lets time run.
            Assert.Contains("\"GAME PAUSED\"", session.Run("screen"));
            Assert.DoesNotContain("\"GAME PAUSED\"", session.Run("click PauseTimeButton", "wait 3", "screen"));

            // diplomacy_set gives the first named faction a relation of 30 toward the second,
            // which the screen shows as Neutral.
            string diplomacy = session.Run("diplomacy_set nj px 30", "click DiplomacyButton", "wait 5", "screen");
            Assert.Contains("\"Neutral 30%\"", diplomacy);

            // An item is given and then scrapped from the manufacturing screen's scrap mode, with
            // the confirmation answered Yes.
            string scrap = session.Run("click GeoscapeButton", "wait 5", "give_item PX_MedKit", "click ManufacturingButton", "wait 5",
                "click ScrapModeButton", "wait 5", "click AddToQueueButton", "wait 10", "click ScrapAllButton", "wait 5",
                "click Yes", "wait 10");
            Assert.Contains("Created item 'PX_MedKit_ItemDef'", scrap);
            Assert.DoesNotContain("Exception", scrap);
            // 300 + 5 = 305, so scrapping the medkit returned 5 materials.
            Assert.Equal(305f, Level.PhoenixFaction.Wallet[ResourceType.Materials].Value);
        }
    }
}
