/*
 * Checks that buttons, list rows and a tooltip show their texts. Three places are read from the
 * geoscape after an event and opening the research and manufacturing screens, and one from a
 * battle's squad list.
 */
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class BlankTextsTests
    {
        [Fact]
        public void TheEventsCloseButtonAndTheResearchAndManufacturingRowsTimesShowTheirTexts()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            session.Run("click ExitButton", "wait 3");

            // The second choice of the triggered event leads to its outcome, whose close button
            // must read OK.
            string outcome = session.Run("geo_event_trigger PX_STRANGER", "wait 30",
                "click GeoSiteEncountersChoiceButtonPrefab(Clone)#2", "wait 10", "screen");
            Assert.Contains("Button GeoSiteEncountersChoiceButtonPrefab(Clone) \"OK\"", outcome);

            // Clicking that button closes the outcome, and the research list's row must show its
            // time.
            string research = session.Run("click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 10",
                "click ResearchButton", "wait 5", "screen");
            Assert.Contains("ResearchListItem GeoResearchResearchListPrefab \"Alien Biology\" \"3h\"", research);

            string manufacturing = session.Run("click ManufacturingButton", "wait 5", "click EquipmentFilterButton", "wait 5", "screen");
            Assert.Contains("GeoManufactureItem GeoManufacturingItemListPrefab(Clone) \"Medkit\" \"5\" \"10\" \"2h\" \"0\"", manufacturing);
        }

        [Fact]
        public void HoveringASoldierInTheBattlesSquadListShowsHisNameAndClass()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // StartBattle opens a battle instead of the geoscape. Carriage returns are removed so
            // the regex's newline matches on any platform: an upper-case name line, then the
            // class.
            string tooltip = session.Run("point MemberTooltip", "wait 3", "screen").Replace("\r", "");
            Assert.Matches("\"[A-Z ]+\nAssault\"", tooltip);
        }
    }
}
