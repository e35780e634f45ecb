using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class TutorialTests
    {
        [Fact]
        public void ANewGameWithTheTutorialShowsEachStepsPopUpAndGoesThroughItsObjectives()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame();
            string start = session.Run("click ExitButton", "wait 3", "screen");
            Assert.Contains("\"THE GEOSCAPE\" \"This is the Geoscape", start);

            string geoscape = session.Run("click ConfirmButton", "wait 3", "screen");
            Assert.Contains("PrimaryObjectivesElementPrefab \"Open the Phoenix base\"", geoscape);

            // The base's pop-up shows over its layout; the damaged vehicle bay is repaired there.
            string phoenixBase = session.Run("click PhoenixBasesButton", "wait 5", "screen", "click ConfirmButton", "wait 3",
                "click RepairButton", "wait 3", "click OkButton", "wait 3", "click GeoscapeButton", "wait 3", "screen");
            Assert.Contains("\"PHOENIX BASE\" \"This is the layout of your base", phoenixBase);
            Assert.Contains("PrimaryObjectivesElementPrefab \"Repair the vehicle bay\"", phoenixBase);

            // The repair was sped up to its last tenth: a few hours of game time finish it.
            string aircraft = session.Run("click PauseTimeButton", "wait 450", "screen", "click ConfirmButton", "wait 3", "screen");
            Assert.Contains("\"AIRCRAFT\" \"The vehicle bay works again", aircraft);
            Assert.Contains("PrimaryObjectivesElementPrefab \"Fly the Manticore to the scavenging site\"", aircraft);

            // Flown to the site, the aircraft's arrival shows the exploration step; exploring it, the
            // brief's confirm starts the battle (the tutorial skips the deployment screen).
            string site = session.Run("click Site_Scavenging", "wait 1", "click Site_Scavenging", "wait 1", "click MenuItem0", "wait 300",
                "screen", "click ConfirmButton", "wait 3", "screen");
            Assert.Contains("\"SCAVENGING SITE\" \"Your aircraft has reached the site", site);
            Assert.Contains("PrimaryObjectivesElementPrefab \"Complete the scavenging mission\"", site);
            // The geoscape's save before the battle is spread over frames by real time.
            string mission = session.RunUntil("====== Run Tactical Game ======", "click Site_Scavenging", "wait 1", "click Site_Scavenging", "wait 1",
                "click MenuItem0", "wait 300", "click ConfirmButton");
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoScavengeBrief", mission);
            Assert.Contains("====== Run Tactical Game ======", mission);
            Assert.DoesNotContain("at PhoenixPoint.", start + geoscape + phoenixBase + aircraft + site + mission);
        }
    }
}
