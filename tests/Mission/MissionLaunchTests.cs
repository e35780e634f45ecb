/*
 * Launches a scavenging mission from a new game with console commands and checks both endings. A
 * win must return to the geoscape with the site cleared and both soldiers alive, and a loss must
 * report no resources and no items. NewGame is called here without the option toggle click.
 */
using System.Linq;
using Base.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Mission
{
    [Collection("EngineLoop")]
    public class MissionLaunchTests
    {
        [Fact]
        public void ANewGamesMissionLaunchedFromTheGeoscapeAndWonComesBackCompletedWithTheSquad()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame();
            // create_mission and launch_mission start the battle without going through a brief;
            // Soldier_2's turn start proves the squad was deployed.
            string launched = session.RunUntil("Entering UI state UIStateCharacterSelected",
                "click Site_Exploration", "create_mission scavenging", "launch_mission") + session.Run("win", "wait 30");
            Assert.Contains("====== Run Tactical Game ======", launched);
            Assert.Contains("Soldier_2: StartTurn()", launched);

            string back = session.RunUntil("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", "click ContinueButton");
            Assert.Contains("====== Run Geoscape ======", back);
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", back);
            // No kill may be logged on the way back.
            Assert.DoesNotContain("killed", back);

            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            GeoSite site = level.Map.AllSites.Single(s => s.name == "Site_Exploration");
            Assert.Null(site.ActiveMission);
            // Both soldiers are still alive aboard the first aircraft.
            Assert.Equal(2, level.PhoenixFaction.Vehicles.First().Characters.Count(c => c.IsAlive));
        }

        [Fact]
        public void ALostMissionsOutcomeSaysItBroughtNoResourcesAndNoItems()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame();
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click Site_Exploration", "create_mission scavenging", "launch_mission");
            // The lose command ends the battle in defeat before the outcome modal is awaited.
            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", "lose", "wait 30", "click ContinueButton") + session.Run("screen");
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", outcome);
            Assert.Contains("\"No resources\" \"No items\"", outcome);
        }
    }
}
