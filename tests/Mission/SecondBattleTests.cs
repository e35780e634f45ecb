using Base.Core;
using PhoenixPoint.Geoscape.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Mission
{
    [Collection("EngineLoop")]
    public class SecondBattleTests
    {
        [Fact]
        public void ASecondBattleInTheSameLaunchStartsAndIsWonBackToTheGeoscape()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame();
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click Site_Exploration", "create_mission scavenging", "launch_mission");
            session.RunUntil("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", "win", "wait 30", "click ContinueButton");

            string second = session.RunUntil("Entering UI state UIStateCharacterSelected", "click ContinueButton", "wait 10",
                "click Site_Exploration", "create_mission scavenging", "launch_mission");
            Assert.Contains("====== Run Tactical Game ======", second);
            Assert.Contains("Soldier_2: StartTurn()", second);
            Assert.DoesNotContain("Sequence contains no matching element", second);

            string back = session.RunUntil("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", "win", "wait 30", "click ContinueButton");
            Assert.Contains("====== Run Geoscape ======", back);
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", back);
            Assert.NotNull(GameUtl.CurrentLevel().GetComponent<GeoLevelController>());
        }
    }
}
