/*
 * Checks each mission the infiltration brief of a New Jericho haven offers: stealing resources,
 * research or the aircraft, and assassinating the leader. A further test covers the outcome of a
 * raid in which a soldier died. OpenHavenDetails is shared with InfiltrationObjectivesTests and
 * leaves the haven's details open, so each test starts with an infiltrate or steal-aircraft click.
 * Battles end with the win command. The geoscape is then fetched again, and its wallet, diplomacy,
 * research, vehicles or leader are compared with values read before the battle.
 */
using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Mission
{
    /// <summary>
    /// Shares the EngineLoop collection, so these tests run one after another with the other
    /// game-driving tests.
    /// </summary>
    [Collection("EngineLoop")]
    public class InfiltrationTests
    {
        /// <summary>
        /// A new game without the tutorial, its aircraft at the New Jericho haven (the stranger's event answered),
        /// and the haven's details open.
        /// </summary>
        internal static void OpenHavenDetails(PlayerSession session)
        {
            // Start must run before NewGame; the option toggle click is passed on to the new-game
            // screen.
            session.Start();
            session.NewGame("click GameOptionToggle");
            // The first half flies the aircraft to the haven and answers its event. The second
            // half reopens the site once the aircraft is there, and MenuItem0 now opens the
            // haven's details.
            session.Run("point Site_HavenNewJericho", "click Site_HavenNewJericho", "wait 3", "click MenuItem0", "wait 300",
                "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 3", "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 3",
                "point Site_HavenNewJericho", "click Site_HavenNewJericho", "wait 3", "click MenuItem0", "wait 3");
        }

        [Fact]
        public void TheFarmsInfiltrationStealsTheResourcesOfItsCrateAndCostsTheRelationWithTheFaction()
        {
            using var session = new PlayerSession();
            OpenHavenDetails(session);
            // The second zone button opens the brief whose first mission steals resources.
            string brief = session.Run("click InfiltrateButton#2", "wait 5", "screen");
            Assert.Contains("Geoscape UI State: UIStateGeoModal HavenInfiltrateBrief", brief);
            Assert.Contains("MissionButton0 \"Steal resources\"", brief);

            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            float materials = level.PhoenixFaction.Wallet[ResourceType.Materials].Value;
            int relation = level.NewJerichoFaction.Diplomacy.GetDiplomacy(level.PhoenixFaction);

            // The haven's guards, New Jericho's soldiers, stand in the battle against the squad.
            string battle = session.RunUntil("Entering UI state UIStateCharacterSelected", "click ConfirmButton", "wait 10", "click DeployButton");
            Assert.Contains("Deployment at turn 0 for Faction: NewJericho_TacticalFactionDef", battle);
            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal HavenInfiltrateOutcome", "win", "wait 30", "click ContinueButton") + session.Run("screen");
            Assert.Contains("\"Resources stolen\"", outcome);

            level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // Exact equality: the crate gives exactly 60 materials, and the relation falls by
            // exactly 10.
            Assert.Equal(materials + 60f, level.PhoenixFaction.Wallet[ResourceType.Materials].Value);
            Assert.Equal(relation - 10, level.NewJerichoFaction.Diplomacy.GetDiplomacy(level.PhoenixFaction));
        }

        [Fact]
        public void AWonRaidInWhichASoldierDiedListsHisRecoveredItemsInItsOutcome()
        {
            using var session = new PlayerSession();
            OpenHavenDetails(session);
            // A single RunUntil goes from the brief to the deployed battle.
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click InfiltrateButton#2", "wait 5", "click ConfirmButton", "wait 10", "click DeployButton");
            session.RunUntilTheCameraStands();
            // Soldier_1 is killed before the win, so his items reach the outcome as recovered.
            // Hovering the fifth slot (#4) puts that item's name on the screen.
            string outcome = session.Run("point Soldier_1", "damage 1000", "wait 30")
                + session.RunUntil("Geoscape UI State: UIStateGeoModal HavenInfiltrateOutcome", "win", "wait 30", "click ContinueButton")
                + session.Run("wait 5", "point TacUI_UIInventoryList_ItemSlotPrefab(Clone)#4", "wait 10", "screen");
            // No exception may appear anywhere in the log on the way to the outcome.
            Assert.DoesNotContain("Exception", outcome);
            // The dead soldier's armour, rifle and magazines, one entry each; hovering one names it.
            Assert.Equal(5, outcome.Split("UIInventorySlot TacUI_UIInventoryList_ItemSlotPrefab(Clone)").Length - 1);
            Assert.Contains("\"Resources stolen\"", outcome);
            Assert.Contains("\"Assault rifle magazine\"", outcome);
        }

        [Fact]
        public void TheLivingQuartersInfiltrationStealsTheResearchThatOnlyTheFactionHas()
        {
            using var session = new PlayerSession();
            OpenHavenDetails(session);
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // Preconditions: only New Jericho has the research, so it can reach Phoenix only by
            // being stolen.
            Assert.Contains(level.NewJerichoFaction.Research.Completed, r => r.ResearchID == "NJ_Barricades");
            Assert.DoesNotContain(level.PhoenixFaction.Research.Unlocked, r => r.ResearchID == "NJ_Barricades");

            string brief = session.Run("click InfiltrateButton", "wait 5", "screen");
            Assert.Contains("MissionButton0 \"Steal research\"", brief);
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click ConfirmButton", "wait 10", "click DeployButton");
            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal HavenInfiltrateOutcome", "win", "wait 30", "click ContinueButton")
                + session.Run("point InfiltrationRewardIcon(Clone)", "wait 30", "screen");
            Assert.Contains("\"Research stolen\"", outcome);
            Assert.Contains("\"Barricades\"", outcome);
            level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // The stolen research reaches Phoenix's research unlocked, with its whole cost done.
            Assert.Contains(level.PhoenixFaction.Research.Unlocked, r => r.ResearchID == "NJ_Barricades" && r.Progress01 == 1f);
        }

        [Fact]
        public void TheFactionsAircraftParkedAtItsHavenIsStolenAndFliesForPhoenix()
        {
            using var session = new PlayerSession();
            OpenHavenDetails(session);
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // New Jericho starts with exactly one aircraft, the one to be stolen.
            Assert.Single(level.NewJerichoFaction.Vehicles);

            string brief = session.Run("click StealAircraftButton", "wait 5", "screen");
            Assert.Contains("MissionButton0 \"Steal aircraft\"", brief);
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click ConfirmButton", "wait 10", "click DeployButton");
            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal HavenInfiltrateOutcome", "win", "wait 30", "click ContinueButton") + session.Run("screen");
            Assert.Contains("\"Aircraft stolen\"", outcome);
            level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            Assert.Empty(level.NewJerichoFaction.Vehicles);
            // The stolen aircraft is now counted among Phoenix's two vehicles.
            Assert.Equal(2, level.PhoenixFaction.Vehicles.Count());
        }

        [Fact]
        public void TheLeaderAmongTheGuardsIsTheAssassinationsTargetAndTheHavenLosesHim()
        {
            using var session = new PlayerSession();
            OpenHavenDetails(session);
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            GeoHaven haven = level.NewJerichoFaction.Havens.First();
            // The leader's Id is kept so the haven's leader after the battle can be compared with
            // it.
            var leader = haven.Leader.Id;

            string brief = session.Run("click InfiltrateButton#2", "wait 5", "screen");
            Assert.Contains("MissionButton1 \"Assassinate the leader\"", brief);
            // MissionButton1 selects the assassination, the second mission on the brief.
            string battle = session.RunUntil("Entering UI state UIStateCharacterSelected", "click MissionButton1", "wait 3", "click ConfirmButton", "wait 10", "click DeployButton");
            // The log must show the kill objective added and the leader tag found on an actor,
            // with no missing-actor warning.
            Assert.Contains("Adding objective of type KillActorFactionObjective", battle);
            Assert.DoesNotContain("Missing actor with tag", battle);
            Assert.Contains("HavenLeader_GameTagDef", battle);
            session.RunUntil("Geoscape UI State: UIStateGeoModal HavenInfiltrateOutcome", "win", "wait 30", "click ContinueButton");
            level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // The haven has a different leader after the battle.
            Assert.NotEqual(leader, level.NewJerichoFaction.Havens.First().Leader.Id);
        }
    }
}
