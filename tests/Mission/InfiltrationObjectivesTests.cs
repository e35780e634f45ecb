/*
 * Plays each infiltration to its own objective rather than ending it with the win command. The
 * soldier walks to a fixed tile, uses the console or shoots the key structure, and the battle
 * summary, outcome modal and geoscape result are then checked. Steal research and steal aircraft
 * reach the haven through InfiltrationTests.OpenHavenDetails. Sabotage instead accepts New
 * Jericho's aggression request and flies to a rival haven, reading the zone and site from that
 * request. Every test waits with RunUntilTheCameraStands before WalkToTheObjective, which moves
 * Soldier_1 to a tile near the objective.
 */
using System.Linq;
using Base.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Mission
{
    /// <summary>The infiltration battles ended by their objectives, as a user plays them: the console used, the
    /// aircraft boarded, the key structure destroyed.</summary>
    [Collection("EngineLoop")]
    public class InfiltrationObjectivesTests
    {
        /// <summary>The first soldier walks to the tile beside the objective's deploy zone.</summary>
        private static void WalkToTheObjective(PlayerSession session)
        {
            // The tile is given in world coordinates and clicked twice; all three tests rely on it
            // being within reach of the console and the key structure.
            session.Run("click Soldier_1", "wait 10", "click -3.5 0 2.5", "wait 5", "click -3.5 0 2.5", "wait 150");
        }

        [Fact]
        public void TheStealResearchBattleIsWonByUsingTheArchiveConsole()
        {
            using var session = new PlayerSession();
            // OpenHavenDetails starts the session and the new game itself, so these tests never
            // call Start.
            InfiltrationTests.OpenHavenDetails(session);
            session.Run("click InfiltrateButton", "wait 5");
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click ConfirmButton", "wait 10", "click DeployButton");
            session.RunUntilTheCameraStands();
            WalkToTheObjective(session);
            // The battle summary is reached from the console ability alone, with no win command,
            // so the objective itself must end the battle.
            string battle = session.RunUntil("Entering UI state UIStateBattleSummary", "click InteractWithConsole_AbilityDef", "wait 10", "click ConfirmationAbilityButton")
                + session.Run("wait 5", "screen");
            Assert.Contains("\"Mission Completed\"", battle);
            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal HavenInfiltrateOutcome", "click ContinueButton") + session.Run("screen");
            Assert.Contains("\"Research stolen\"", outcome);
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // The research taken from New Jericho must now be among Phoenix's unlocked research.
            Assert.Contains(level.PhoenixFaction.Research.Unlocked, r => r.ResearchID == "NJ_Barricades");
        }

        [Fact]
        public void TheStolenAircraftIsBoardedAndHeldForThreeTurns()
        {
            using var session = new PlayerSession();
            InfiltrationTests.OpenHavenDetails(session);
            session.Run("click StealAircraftButton", "wait 5");
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click ConfirmButton", "wait 10", "click DeployButton");
            session.RunUntilTheCameraStands();
            WalkToTheObjective(session);
            // Using the console here does not end the battle; it adds a three-turn survival
            // objective instead.
            string boarded = session.Run("click InteractWithConsole_AbilityDef", "wait 10", "click ConfirmationAbilityButton", "wait 30", "screen");
            Assert.Contains("\"Survive 3 more turns.\"", boarded);
            // The guards are put down with the developer console, so that the three turns held are certain.
            TacticalLevelController battle = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
            // The guards are copied to a list before any is damaged, so the loop does not
            // enumerate the map's actors while the commands change them.
            foreach (TacticalActor guard in battle.Map.GetActors<TacticalActor>(null).Where(a => a.TacticalFaction.TacticalFactionDef.name == "NewJericho_TacticalFactionDef").ToList())
            {
                session.Run($"point {guard.name}", "damage 500");
            }
            // Turns 2 and 3 wait for Phoenix's turn to start; at turn 4 the wait is for the battle
            // summary, so three presses of backspace must carry the battle to its end.
            for (int turn = 2; turn <= 4; turn++)
            {
                session.RunUntil(turn < 4 ? $"Changing turn to \"Phoenix\" | Turn {turn}" : "Entering UI state UIStateBattleSummary", "key backspace");
            }
            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal HavenInfiltrateOutcome", "wait 5", "click ContinueButton") + session.Run("screen");
            Assert.Contains("\"Aircraft stolen\"", outcome);
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // The aircraft has left New Jericho, which is left with no vehicles at all.
            Assert.Empty(level.NewJerichoFaction.Vehicles);
        }

        [Fact]
        public void TheSabotageIsWonByShootingTheZonesKeyStructure()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // New Jericho's request, accepted on the diplomacy screen, names the zone to sabotage at an Anu or Synedrion haven.
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // The request decides the target faction and zone type, so the test adapts to
            // whichever one the new game offers.
            FactionAggressionRequest request = level.NewJerichoFaction.Diplomacy.GetFactionDiplomacyState(level.PhoenixFaction).AggresionMission;
            GeoFaction target = level.GetFaction(request.AgainstFaction);
            GeoHavenZone zone = target.Havens.First().Zones.First(z => z.Def == request.AgainstZoneType);
            // Zone buttons are named with a one-based suffix, so the zone at index 1 is clicked as
            // InfiltrateButton#2.
            int zoneButton = target.Havens.First().Zones.ToList().IndexOf(zone) + 1;
            // Any target other than Anu is taken to be Synedrion's haven.
            string site = target == level.AnuFaction ? "Site_HavenAnu" : "Site_HavenSynedrion";
            // The sequence accepts the mission, flies to the haven and picks the second choice
            // button at the event there. It then reopens the site and starts infiltrating the
            // requested zone.
            session.Run("click ExitButton", "click DiplomacyButton", "wait 5", "click AcceptMissionButton", "wait 3", "key escape", "wait 3",
                "point " + site, "click " + site, "wait 3", "click MenuItem0", "wait 600",
                "click GeoSiteEncountersChoiceButtonPrefab(Clone)#2", "wait 3", "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 3",
                "point " + site, "click " + site, "wait 3", "click MenuItem0", "wait 3", "click InfiltrateButton#" + zoneButton, "wait 5");
            // MissionButton1 picks the second mission on the brief, not the default first one.
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click MissionButton1", "wait 3", "click ConfirmButton", "wait 10", "click DeployButton");
            session.RunUntilTheCameraStands();

            // The first soldier walks beside the 30 HP generator and fires a burst (3 x 30) at it.
            StructuralTarget generator = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>().Map.GetActors<StructuralTarget>(null)
                .Single(s => s.name.StartsWith("InfiltrationKeyStructure"));
            WalkToTheObjective(session);
            // The battle summary must follow the shot alone, so destroying the generator ends the
            // battle.
            string battle = session.RunUntil("Entering UI state UIStateBattleSummary", "key f", "wait 10", $"click {generator.name}", "wait 10", "click ConfirmationAbilityButton")
                + session.Run("wait 5", "screen");
            Assert.Contains("\"Mission Completed\"", battle);
            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal HavenInfiltrateOutcome", "click ContinueButton") + session.Run("screen");
            Assert.Contains("\"Zone sabotaged\"", outcome);
            // With its key structure destroyed, the zone is left with no health.
            level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // The zone is found again by its definition in the reloaded level, because the zone
            // object read before the battle belongs to the old one.
            Assert.Equal(0f, level.GetFaction(request.AgainstFaction).Havens.First().Zones.First(z => z.Def == zone.Def).Health.Value);
        }
    }
}
