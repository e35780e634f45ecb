using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class EventMissionTests
    {
        [Fact]
        public void TheAnuHavensEventStartsItsMissionAndTheLostBattleFiresItsLostEvent()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // The aircraft's first stop at an Anu haven places the priority event there (not the stranger's), and the arrival raises it.
            string met = session.RunUntil("Geoscape Event 'PX_ANU_PATROL' triggered!",
                "click ExitButton", "wait 3", "point Site_HavenAnu", "click Site_HavenAnu", "wait 3", "click MenuItem0") + session.Run("wait 5", "screen");
            Assert.Contains("\"A patrol in trouble\"", met);
            Assert.Contains("GeoSiteEncountersChoiceButtonPrefab(Clone) \"Send the squad in\"", met);

            // The choice's StartMission makes the haven's custom mission and opens its deployment.
            string deployment = session.Run("click GeoSiteEncountersChoiceButtonPrefab(Clone)#1", "wait 10", "screen");
            Assert.Contains("Geoscape UI State: GeoRosterDeployment", deployment);

            string battle = session.RunUntil("Entering UI state UIStateCharacterSelected", "click DeployButton") + session.Run("screen");
            Assert.Contains("Using plot TacticalFlat_AnuPatrol_MapPlotDef for mission GeoCustomMission", battle);
            Assert.Contains("Ability Idle_AbilityDef of type IdleAbility activated by Crabman_", battle);
            Assert.Contains("\"Eliminate all enemy units.\"", battle);

            // After the lost battle the geoscape, loaded back, fires the mission's lost event.
            string outcome = session.RunUntil("Entering UI state UIStateBattleSummary", "lose")
                + session.RunUntil("Geoscape Event 'PX_ANU_PATROL_LOST' triggered!", "click ContinueButton") + session.Run("wait 5", "screen");
            Assert.Contains("\"The patrol is lost\"", outcome);
            Assert.DoesNotContain("PX_ANU_PATROL_WON", outcome);
            Assert.DoesNotContain("Exception", outcome);
        }
    }
}
