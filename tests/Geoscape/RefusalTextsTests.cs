/*
 * Checks that greyed actions explain why they are refused: a second refuel station at the base, a
 * radar at a scavenging site, and Quick Move while action points are full, in English and German.
 * Fuel is made finite by a console variable for the geoscape part and set back in finally,
 * whatever the asserts do.
 */
using PhoenixPoint.Geoscape.Entities;
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class RefusalTextsTests
    {
        [Fact]
        public void ARefusedSiteAddOnAndAQuickMoveAtFullActionPointsShowTheirSentencesInEnglishAndGerman()
        {
            using var session = new PlayerSession();
            try
            {
                session.Start();
                session.NewGame("click GameOptionToggle");
                // The first MenuItem2 click at the base is what the later refusal on MenuItem5
                // depends on; 30 waits while pointing raise its tooltip.
                string built = session.Run("click ExitButton", "wait 3", "inf_fuel=false", "rangev 100", "click Site_PhoenixBase", "wait 2",
                    "click MenuItem2", "wait 3", "click Site_PhoenixBase", "wait 2", "point MenuItem5", "wait 30", "screen");
                Assert.Contains("MenuItem5 \"Build refuel station\" (greyed)", built);
                Assert.Contains("\"A refuel station is already built here.\"", built);

                // Fuel is made infinite again before the trip to the scavenging site, and 300
                // waits let the MenuItem0 order play out.
                string scavenging = session.Run("key escape", "wait 2", "inf_fuel=true", "click Site_Scavenging", "wait 2", "click MenuItem0", "wait 300",
                    "click Site_Scavenging", "wait 2", "point MenuItem4", "wait 30", "screen");
                Assert.Contains("MenuItem4 \"Build radar\" (greyed)", scavenging);
                Assert.Contains("\"A radar cannot be built here.\"", scavenging);
            }
            finally
            {
                // The console variable is static: the next launch in this process starts with infinite fuel again.
                GeoNavComponent.InfFuel = true;
            }

            session.StartBattle();
            // The soldier is taught Quick Move by command, and pointing at the ability after the
            // Tab presses shows its refusal text.
            string english = session.Run("point Soldier_1", "teach QuickMove_AbilityDef", "key tab", "wait 30", "key tab", "wait 30",
                "point QuickMove_AbilityDef", "wait 60", "screen");
            Assert.Contains("\"You already have maximum action points.\" \"Quick Move\"", english);
            // Setting the language back to English after the dump keeps the rest of the session's
            // output in English.
            string german = session.Run("set_language German", "point Soldier_1", "wait 5", "point QuickMove_AbilityDef", "wait 60", "screen",
                "set_language English");
            Assert.Contains("\"Du hast bereits die maximalen Aktionspunkte.\"", german);
        }
    }
}
