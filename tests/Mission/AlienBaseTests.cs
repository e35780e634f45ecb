using System.Linq;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using Tests.Common;
using UnityEngine;
using Xunit;

namespace Tests.Mission
{
    [Collection("EngineLoop")]
    public class AlienBaseTests
    {
        /// <summary>
        /// No site is in the mist here, so the palace promoted by the console is the nest: the
        /// aircraft explores it, the brief leads to the deployment, the battle holds the guardian
        /// and the nest's crabmen, the aliens' turn brings one more (a new game's Veteran deployment
        /// of 900, a quarter to 30% of it each turn, 200 a crabman), and the nest's guardian killed
        /// wins the battle, whose outcome destroys the nest.
        /// </summary>
        [Fact]
        public void ANestAssaultWonByKillingItsGuardianDestroysTheNest()
        {
            using var session = new PlayerSession();
            Assert.DoesNotContain("NestMission.json", session.Start());
            session.NewGame("click GameOptionToggle");
            session.Run("click ExitButton", "find_tagged_sites AlienPalace", "wait 30", "point Site_AlienBase", "alien_promote_base nest",
                "tpv", "wait 10", "click Site_AlienBase", "wait 5", "click MenuItem0", "geo_speed 100");
            string brief = session.RunUntil("Geoscape UI State: UIStateGeoModal GeoAlienBaseBrief") + session.Run("screen");
            Assert.Contains("\"Alien Nest\" \"Threat: high\" \"Pandorans\" \"Kill the nest guardian among its crabmen. The nest keeps sending more until it falls.\"", brief);

            session.Run("click ConfirmButton", "wait 10", "click GeoSiteEncountersChoiceButtonPrefab(Clone)#2", "wait 5",
                "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 5");
            string battle = session.RunUntil("Entering UI state UIStateCharacterSelected", "click DeployButton") + session.Run("screen");
            Assert.Contains("Plot: TacticalFlat_AlienBase_MapPlotDef", battle);
            Assert.Contains("\"Kill the nest guardian. The nest dies with it.\"", battle);

            Assert.Contains("Crabman_3,Crabman_4,Crabman_5\n", session.Run("list_actors false al"));
            session.RunUntil("Deployment at turn 1 for Faction: Alien_TacticalFactionDef", "key backspace");
            Assert.Contains("Crabman_3,Crabman_4,Crabman_5,Crabman_6\n", session.Run("list_actors false al"));

            session.RunUntil("Changing turn to \"Phoenix\" | Turn 2");
            session.RunUntilTheCameraStands();
            // A crabman standing in front of the guardian, as the camera sees it, takes the pointed damage:
            // the camera turns, and the guardian is pointed at again.
            string won = session.Run("point Crabman_3", "damage 1000", "wait 60", "screen");
            for (int i = 0; i < 3 && !won.Contains("to actor \"Crabman_3\""); i++)
            {
                session.Run("click NavRotateCameraClockwise");
                session.RunUntilTheCameraStands();
                won = session.Run("point Crabman_3", "damage 1000", "wait 60", "screen");
            }
            Assert.Contains("\"Mission Completed\"", won);
            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal GeoAlienBaseOutcome", "click ContinueButton") + session.Run("screen");
            Assert.Contains("\"Nest destroyed\"", outcome);

            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            Assert.Equal(GeoSiteState.Destroyed, level.Map.AllSites.Single(s => s.name == "Site_AlienBase").State);
            Assert.Empty(level.AlienFaction.Bases);
        }

        /// <summary>
        /// With the aliens capped at three at once, the nest's three crabmen fill the cap; one killed,
        /// the nest's turn brings one more, since the dead crabman no longer counts toward the cap.
        /// </summary>
        [Fact]
        public void ADeadCrabmanLeavesRoomUnderTheAliensActiveActorsCap()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            session.Run("click ExitButton", "find_tagged_sites AlienPalace", "wait 30", "point Site_AlienBase", "alien_promote_base nest",
                "tpv", "wait 10", "click Site_AlienBase", "wait 5", "click MenuItem0", "geo_speed 100");
            session.RunUntil("Geoscape UI State: UIStateGeoModal GeoAlienBaseBrief");
            session.Run("click ConfirmButton", "wait 10", "click GeoSiteEncountersChoiceButtonPrefab(Clone)#2", "wait 5",
                "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 5");
            DefRepository defs = GameUtl.GameComponent<DefRepository>();
            defs.GetAllDefs<TacticalFactionDef>().Single(d => d.name == "Alien_TacticalFactionDef").ActorsCap = new[]
            {
                new TacticalFactionDef.ActiveActorsCap { ActorTags = defs.GetAllDefs<ActorDeploymentTagDef>().Where(d => d.name == "Alien_ActorDeploymentTagDef").ToArray(), Cap = 3 }
            };
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click DeployButton");
            Assert.Contains("Crabman_3,Crabman_4,Crabman_5\n", session.Run("list_actors false al"));

            TacticalActorBase crabman = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>().Map.GetActors<TacticalActorBase>(null).Single(a => a.name == "Crabman_4");
            crabman.ApplyDamage(new DamageResult { HealthDamage = 99999f, ImpactForce = Vector3.up, DamageOrigin = crabman.Pos });
            session.RunUntil("Deployment at turn 1 for Faction: Alien_TacticalFactionDef", "key backspace");
            Assert.Contains("Crabman_6", session.Run("list_actors false al"));
        }

        /// <summary>
        /// Equal forces lose alike each hour, down to the last unit on both sides, and the nest falls.
        /// </summary>
        [Fact]
        public void AFactionAttackingANestWithForcesEqualToItsDefendersWearsBothDownAndDestroysIt()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            session.Run("click ExitButton", "find_tagged_sites AlienPalace", "wait 30", "point Site_AlienBase", "alien_promote_base nest");
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            GeoSite site = level.Map.AllSites.Single(s => s.name == "Site_AlienBase");
            var missionType = site.GetComponent<GeoAlienBase>().AlienBaseTypeDef.AlienBaseMissionType;
            int defenders = new GeoAlienBaseAssaultMission(missionType, site, level.NewJerichoFaction, 0).DefenderDeployment;

            site.CreateFactionAttackAlienBaseMission(level.NewJerichoFaction, defenders);
            session.Run("geo_speed 100", "click PauseTimeButton", "wait 600");
            Assert.Equal(GeoSiteState.Destroyed, site.State);
        }
    }
}
