/*
 * Plays faction conflicts through PlayerSession. One test accepts the first faction's sabotage
 * request on the diplomacy screen, infiltrates the named zone of the target's haven and wins the
 * battle. It then checks the materials and relation paid as reward and that the request is
 * cleared. The other sets two factions to war by console command, then runs time and answers any
 * pauses until each faction is attacking the other's haven.
 */
using System;
using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class FactionWarTests
    {
        [Fact]
        public void AFactionsRequestIsAcceptedOnTheDiplomacyScreenAndTheSabotageItNamesPaysItsReward()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            GeoFaction newJericho = level.NewJerichoFaction;
            // The request read here is the one the diplomacy screen offers and the test accepts.
            FactionAggressionRequest request = newJericho.Diplomacy.GetFactionDiplomacyState(level.PhoenixFaction).AggresionMission;
            // New Jericho asks for the sabotage of a zone of Anu or Synedrion, drawn by their hostility.
            GeoFaction target = level.GetFaction(request.AgainstFaction);
            GeoHaven haven = target.Havens.First();
            // FindIndex is zero-based, while the infiltrate buttons are numbered from 1, so one is
            // added.
            int zone = haven.Zones.ToList().FindIndex(z => z.Def == request.AgainstZoneType) + 1;
            // The target is Anu or Synedrion, so every case other than Anu uses the Synedrion
            // haven's site.
            string site = target == level.AnuFaction ? "Site_HavenAnu" : "Site_HavenSynedrion";

            // The diplomacy screen's text names the target zone and the faction, both localized
            // the way the screen shows them.
            string diplomacy = session.Run("click ExitButton", "click DiplomacyButton", "wait 5", "screen", "click AcceptMissionButton", "wait 3", "key escape", "wait 3");
            Assert.Contains("\"Sabotage the " + request.AgainstZoneType.ViewElementDef.DisplayName1.Localize() + " of a " + target.Def.Name.Localize() + " haven.\"", diplomacy);
            Assert.True(request.Accepted);

            // At the target's haven the zone's infiltration now offers the sabotage, after its own mission.
            // The first stop raises the stranger's event, or at an Anu haven its patrol's: its second choice sends no squad.
            session.Run("point " + site, "click " + site, "wait 3", "click MenuItem0", "wait 600",
                "click GeoSiteEncountersChoiceButtonPrefab(Clone)#2", "wait 3", "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 3");
            // The second visit opens the haven's menu and the named zone's infiltration, where the
            // sabotage is the second mission button.
            string brief = session.Run("point " + site, "click " + site, "wait 3", "click MenuItem0", "wait 3", "click InfiltrateButton#" + zone, "wait 5", "screen");
            Assert.Contains("MissionButton1 \"Sabotage\"", brief);
            // The materials and relation are recorded before the battle so the reward can be
            // checked as a difference.
            float materials = level.PhoenixFaction.Wallet[ResourceType.Materials].Value;
            int relation = newJericho.Diplomacy.GetDiplomacy(level.PhoenixFaction);

            // The mission is started, confirmed and deployed, then run until a soldier is selected
            // in the battle.
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click MissionButton1", "wait 3", "click ConfirmButton", "wait 10", "click DeployButton");
            // The win command ends the battle. The session then runs until the infiltration's
            // outcome is shown back on the geoscape, and the screen is added to the output.
            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal HavenInfiltrateOutcome", "win", "wait 30", "click ContinueButton") + session.Run("screen");
            Assert.Contains("\"Zone sabotaged\"", outcome);

            // The level and the faction are fetched again after the battle, so the checks read the
            // objects of the level now loaded.
            level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            newJericho = level.NewJerichoFaction;
            // The sabotage paid 100 materials and raised the relation by 10.
            Assert.Equal(materials + 100f, level.PhoenixFaction.Wallet[ResourceType.Materials].Value);
            Assert.Equal(relation + 10, newJericho.Diplomacy.GetDiplomacy(level.PhoenixFaction));
            // The fulfilled request is cleared from the faction's diplomacy state.
            Assert.Null(newJericho.Diplomacy.GetFactionDiplomacyState(level.PhoenixFaction).AggresionMission);
        }

        [Fact]
        public void TwoFactionsAtWarSendTheirAircraftToAttackEachOthersHavens()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // The start time is kept to check that a week of game time passed.
            DateTime start = level.Timing.Now.DateTime;
            // A week of peace: the factions' aircraft fly off and back to their havens, their stops raise no event and time runs on.
            string peace = session.Run("click ExitButton", "geo_speed 1000", "key space", "wait 60", "screen", "key space", "geo_speed 100");
            Assert.DoesNotContain("GAME PAUSED", peace);
            Assert.True(level.Timing.Now.DateTime >= start.AddDays(7));
            // Both directions are set, so each faction is at war with the other and the screen
            // shows -90 as War.
            string diplomacy = session.Run("diplomacy_set nj anu -90", "diplomacy_set anu nj -90", "click DiplomacyButton", "wait 5", "screen", "key escape", "wait 3");
            Assert.Contains("\"War -90%\"", diplomacy);

            GeoSite newJericho = level.NewJerichoFaction.Havens.First().Site;
            GeoSite anu = level.AnuFaction.Havens.First().Site;
            // Time runs; an event or an attack's message pauses it, and the user answers and runs it again.
            for (int frames = 0; frames < 3000 && !(newJericho.ActiveMission is GeoHavenDefenseMission && anu.ActiveMission is GeoHavenDefenseMission); frames += 30)
            {
                if (level.Timing.Paused)
                {
                    // A pause comes from an event or a message, so both choice screens are
                    // answered and time is started again.
                    session.Run("click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 3", "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 3", "click PauseTimeButton");
                }
                session.Run("wait 30");
            }
            // Each haven's defense mission names the other faction as its attacker.
            Assert.Equal(level.AnuFaction.Def.PPFactionDef, ((GeoHavenDefenseMission)newJericho.ActiveMission).AttackerFaction);
            Assert.Equal(level.NewJerichoFaction.Def.PPFactionDef, ((GeoHavenDefenseMission)anu.ActiveMission).AttackerFaction);
            // The attackers' aircraft are at the havens they attack.
            Assert.Contains(level.AnuFaction.Vehicles, v => v.CurrentSite == newJericho);
            Assert.Contains(level.NewJerichoFaction.Vehicles, v => v.CurrentSite == anu);
        }
    }
}
