/*
 * Checks that a battle can be entered and left more than once in one session. The first test wins
 * a scavenging mission and launches a second one from the geoscape. It checks that the second
 * battle loaded and its soldiers took turns, then wins again and confirms that the current level
 * is a geoscape. The second test fights a battle at the scavenging site first. It then forces the
 * exploration ambush chance to 100 so the draw is certain, and checks the briefing, the ambush
 * plot and the return.
 */
using Base.Core;
using PhoenixPoint.Geoscape.Events;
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
            // This battle is only setup and its output is discarded; the win command ends it so
            // that the outcome modal is reached.
            session.RunUntil("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", "win", "wait 30", "click ContinueButton");

            string second = session.RunUntil("Entering UI state UIStateCharacterSelected", "click ContinueButton", "wait 10",
                "click Site_Exploration", "create_mission scavenging", "launch_mission");
            Assert.Contains("====== Run Tactical Game ======", second);
            Assert.Contains("Soldier_2: StartTurn()", second);
            // This text is the message a LINQ Single or First throws when nothing matches, so its
            // absence shows that no lookup in starting the second battle came up empty.
            Assert.DoesNotContain("Sequence contains no matching element", second);

            string back = session.RunUntil("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", "win", "wait 30", "click ContinueButton");
            Assert.Contains("====== Run Geoscape ======", back);
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", back);
            // Read from the live level and not the log, so a geoscape banner printed while the
            // current level has no GeoLevelController still fails.
            Assert.NotNull(GameUtl.CurrentLevel().GetComponent<GeoLevelController>());
        }

        [Fact]
        public void AnAmbushDrawnOnExploringTheExplorationSiteAfterABattleIsFoughtAndWonBackToTheGeoscape()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // The scavenging site is played through its menu and encounter choice buttons rather
            // than create_mission, so the first battle comes from the site itself.
            session.Run("click Site_Scavenging", "click MenuItem0", "wait 300", "click MenuItem0", "wait 300", "click ConfirmButton", "wait 10",
                "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 5", "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 5");
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click DeployButton");
            session.RunUntil("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", "win", "wait 30", "click ContinueButton");

            // The draw is made certain here; the stranger's event, the one event a site may be given, was met at the first stop.
            GameUtl.CurrentLevel().GetComponent<GeoscapeEventSystem>().ExplorationAmbushChance = 100;
            string brief = session.Run("click ContinueButton", "wait 10",
                "click Site_Exploration", "click MenuItem0", "wait 300", "click MenuItem0", "wait 400", "click ConfirmButton", "wait 30", "screen");
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoAmbushBrief", brief);
            // The briefing must show two soldiers out of eight squad places.
            Assert.Contains("\"Squad: 2/8\"", brief);

            string battle = session.RunUntil("Entering UI state UIStateCharacterSelected", "click DeployButton");
            Assert.Contains("Using plot TacticalFlat_Ambush_MapPlotDef for mission GeoAmbushMission", battle);
            Assert.Contains("Soldier_2: StartTurn()", battle);
            string back = session.RunUntil("Geoscape UI State: UIStateGeoModal GeoAmbushOutcome", "win", "wait 30", "click ContinueButton");
            Assert.Contains("====== Run Geoscape ======", back);
        }
    }
}
