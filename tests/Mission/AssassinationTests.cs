using System.Linq;
using Base.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Mission
{
    [Collection("EngineLoop")]
    public class AssassinationTests
    {
        [Fact]
        public void TheWonAssassinationsOutcomeShowsTheLeaderKilledAndTheSitesInfoBoxNamesTheNewLeader()
        {
            using var session = new PlayerSession();
            InfiltrationTests.OpenHavenDetails(session);
            session.Run("click InfiltrateButton#2", "wait 5", "click MissionButton1", "wait 3");
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click ConfirmButton", "wait 10", "click DeployButton");

            // The outcome names the deed and the relation changes that the raid costs: the faction's and the leader's.
            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal HavenInfiltrateOutcome", "win", "wait 30", "click ContinueButton") + session.Run("wait 3", "screen");
            Assert.DoesNotContain("Haven Missions Outcome type is not found", outcome);
            Assert.Contains("\"Leader assassinated\"", outcome);
            Assert.Contains("\"-10\" \"-5\"", outcome);

            // The new leader who takes the haven over is named in the site's info box.
            GeoHaven haven = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().NewJerichoFaction.Havens.First();
            string infoBox = session.Run("click ContinueButton", "wait 5", "point Site_HavenNewJericho", "wait 5", "screen");
            Assert.DoesNotContain("NullReferenceException", infoBox);
            Assert.Contains("\"Leader: " + haven.LeaderName + "\"", infoBox);
        }
    }
}
