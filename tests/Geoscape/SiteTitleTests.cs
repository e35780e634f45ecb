/*
 * Checks what the geoscape's selection info box shows when the pointer rests on a haven, on the
 * Phoenix base and on an unexplored scavenging site, and checks that diplomacy names each
 * faction's leader. StartNewGame is the shared setup that both tests need before they touch the
 * map.
 */
using System.Linq;
using Base.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class SiteTitleTests
    {
        /// <summary>
        /// Starts a session, begins a game with GameOptionToggle clicked, and clicks ExitButton to
        /// leave the opening screen for the map.
        /// </summary>
        private static void StartNewGame(PlayerSession session)
        {
            session.Start();
            session.NewGame("click GameOptionToggle");
            session.Run("click ExitButton", "wait 3");
        }

        [Fact]
        public void HoveringAHavenThenTheBaseThenTheScavengingSiteShowsEachOnesOwnTitle()
        {
            using var session = new PlayerSession();
            StartNewGame(session);
            GeoSite site = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().Map.AllSites.Single(s => s.name == "Site_HavenNewJericho");
            GeoHaven haven = site.GetComponent<GeoHaven>();

            // Stripping "\r" lets the expected strings use "\n" line breaks whatever line endings
            // the screen dump uses.
            string havenInfo = session.Run("point Site_HavenNewJericho", "wait 3", "screen").Replace("\r", "");
            // The site name, leader and population come from the haven's own component, so only
            // the box's layout and fixed texts are pinned.
            Assert.Contains($"SelectionInfoBox\n  \"{site.LocalizedSiteName}\" \"NEW JERICHO\" \"Leader: {haven.LeaderName}\" \"\"Humanity stands strong.\"\" \"Population: {haven.Population}\"", havenInfo);

            string baseInfo = session.Run("point Site_PhoenixBase", "wait 3", "screen").Replace("\r", "");
            // The trailing "\n" requires the soldier count to be the last field, so no extra line
            // may follow it in the box.
            Assert.Contains("SelectionInfoBox\n  \"PHOENIX BASE ALPHA\" \"Soldiers: 0\"\n", baseInfo);

            // Not yet explored, the scavenging site hides its name in the title; the site has it (site_stats).
            string scavenging = session.Run("point Site_Scavenging", "wait 3", "screen", "site_stats").Replace("\r", "");
            // The trailing "\n" likewise requires the title to stand alone; site_stats then shows
            // that the site still has its real name.
            Assert.Contains("SelectionInfoBox\n  \"Unexplored Site\"\n", scavenging);
            Assert.Contains("Name: Scavenging site (Site_Scavenging)", scavenging);
        }

        [Fact]
        public void DiplomacyNamesEachFactionsLeader()
        {
            using var session = new PlayerSession();
            StartNewGame(session);
            string diplomacy = session.Run("click DiplomacyButton", "wait 5", "screen");
            Assert.Contains("\"New Jericho\" \"Elias Hartmann\"", diplomacy);
            Assert.Contains("\"Disciples of Anu\" \"Mara Voss\"", diplomacy);
            Assert.Contains("\"Synedrion\" \"Lena Ostrova\"", diplomacy);
        }
    }
}
