/*
 * Plays whole games through a scripted PlayerSession to check haven defence missions from start to
 * finish. A new game is started and the aircraft is flown to the New Jericho haven. An alien
 * attack is then created there with the create_mission command, and the brief, deployment and
 * outcome are checked in the text the session returns. Values read from the geoscape before the
 * battle are compared with the level, site and haven fetched again after the return, not with the
 * objects read earlier. Both tests call FlyToTheHaven before they create the mission at that site.
 */
using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Mission
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, so these never overlap with other
    /// EngineLoop tests that drive the same game.
    /// </summary>
    [Collection("EngineLoop")]
    public class HavenDefenseTests
    {
        [Fact]
        public void AnAlienAttackOnAHavensLivingQuartersIsBriefedFoughtBesideItsCiviliansAndWonForItsRewards()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            FlyToTheHaven(session);
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            GeoSite site = level.Map.AllSites.Single(s => s.name == "Site_HavenNewJericho");
            GeoHaven haven = site.GetComponent<GeoHaven>();
            // Baselines for the end checks, which are lower bounds: any threat-level increase on
            // top of the rewards still passes.
            float materials = level.PhoenixFaction.Wallet[ResourceType.Materials].Value;
            float supplies = level.PhoenixFaction.Wallet[ResourceType.Supplies].Value;
            int leader = haven.Leader.Diplomacy.GetDiplomacy(level.PhoenixFaction);

            // The site is clicked a second time after the flight, and MenuItem1 opens the attack
            // brief; its screen text must pair the attackers with the haven's leader name.
            string brief = session.Run("point Site_HavenNewJericho", "create_mission haven al living", "click Site_HavenNewJericho", "wait 3",
                "click MenuItem1", "wait 5", "screen");
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoHavenAttackBrief", brief);
            Assert.Contains("\"Pandorans\" \"" + haven.LeaderName + "\"", brief);

            // RunUntil takes the log text to wait for, then the commands; it stops once a soldier
            // is selected in the battle, and the appended screen dump adds the objective texts.
            string battle = session.RunUntil("Entering UI state UIStateCharacterSelected", "click ConfirmButton", "wait 5", "click DeployButton")
                + session.Run("screen");
            Assert.Contains("Deployment at turn 0 for Faction: NewJericho_TacticalFactionDef", battle);
            Assert.Contains("\"Eliminate all enemy units.\" \"Keep the civilians alive (2/2).\"", battle);
            TacticalLevelController tactical = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
            // Exactly two actors on the Residents side, which is the 2/2 the civilian objective
            // reports.
            Assert.Equal(2, tactical.Factions.Single(f => f.ParticipantKind == TacMissionParticipant.Residents).Actors.OfType<TacticalActor>().Count());

            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal GeoHavenAttackOutcome", "win", "wait 30", "click ContinueButton");
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoHavenAttackOutcome", outcome);
            level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            haven = level.Map.AllSites.Single(s => s.name == "Site_HavenNewJericho").GetComponent<GeoHaven>();
            // Winning must clear the site's mission, or the haven would keep offering the same
            // attack.
            Assert.Null(haven.Site.ActiveMission);
            // The owner's won reward (50 materials) and the two zones' (20 and 30 food), raised by the threat level.
            Assert.True(level.PhoenixFaction.Wallet[ResourceType.Materials].Value >= materials + 50);
            // Supplies must rise by at least 20 + 30 = 50, the food of the two zones named above.
            Assert.True(level.PhoenixFaction.Wallet[ResourceType.Supplies].Value >= supplies + 50);
            // The leader's diplomacy with Phoenix must rise by at least 10.
            Assert.True(haven.Leader.Diplomacy.GetDiplomacy(level.PhoenixFaction) >= leader + 10);
        }

        /// <summary>The aircraft flies to the haven; the stranger's event at its first stop is answered and closed.</summary>
        private static void FlyToTheHaven(PlayerSession session)
        {
            // MenuItem0 sends the aircraft, and the long wait covers the flight; the same choice
            // button is clicked twice, so the arrival event must offer it at both of its steps.
            session.Run("point Site_HavenNewJericho", "click Site_HavenNewJericho", "wait 3", "click MenuItem0", "wait 300",
                "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 3", "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 3");
        }

        [Fact]
        public void AWonFarmDefenceLeavesTheFarmTheShareOfItsStructuresLeftStanding()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            FlyToTheHaven(session);
            // The site is reopened after the flight, as in the first test; here the attack targets
            // the farm, with 500 as a further argument to the command.
            string battle = session.Run("point Site_HavenNewJericho", "create_mission haven al farm 500", "click Site_HavenNewJericho", "wait 3", "click MenuItem1", "wait 5")
                + session.RunUntil("Entering UI state UIStateCharacterSelected", "click ConfirmButton", "wait 5", "click DeployButton") + session.Run("screen");
            // The structure objective starts at 100%, so every farm structure stands when the
            // battle begins.
            Assert.Contains("\"Keep the haven's key structures intact (100%).\"", battle);

            // One of the farm's two structures falls; the battle is won.
            StructuralTarget structure = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>().Map.GetActors<StructuralTarget>(null).First();
            // Console commands act on what was last pointed at, so the structure is named by its
            // object name first.
            session.Run($"point {structure.name}", "damage 100", "wait 5");
            session.RunUntil("Geoscape UI State: UIStateGeoModal GeoHavenAttackOutcome", "win", "wait 30", "click ContinueButton");
            GeoHavenZone farm = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().Map.AllSites.Single(s => s.name == "Site_HavenNewJericho")
                .GetComponent<GeoHaven>().Zones.Single(z => z.Def.name == "Farm_GeoHavenZoneDef");
            // With one of two structures left standing, the farm ends on half its maximum health;
            // a maximum of 200, for example, must leave exactly 100.
            Assert.Equal(farm.Health.Max / 2, farm.Health.Value);
        }
    }
}
