/*
 * Checks the mission flow in two ways. The first test plays the scavenging site through a
 * PlayerSession: the aircraft's trip, the brief, the stranger's queued event, the roster
 * deployment, a battle won with two bursts, and the outcome whose crate reward lands in the
 * Phoenix wallet. The second builds a crate def, a plot and a faction in memory with
 * ScriptableObject.CreateInstance, without the engine loop, and calls
 * TacMissionData.AddResourceCrates directly. It then checks that the crates become one environment
 * participant's deploy entries.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using UnityEngine;
using PhoenixPoint.Geoscape.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Mission
{
    [Collection("EngineLoop")]
    public class MissionFlowTests
    {
        [Fact]
        public void TheScavengingSiteIsPlayedFromTheSiteMenuThroughItsBriefDeploymentAndBattleToTheCratesResources()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // The 300 frames let the aircraft fly to the site and arrive.
            session.Run("click Site_Scavenging", "wait 1", "click Site_Scavenging", "wait 1", "click MenuItem0", "wait 300");
            string brief = session.Run("click MenuItem0", "wait 300", "screen");
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoScavengeBrief", brief);
            Assert.Contains("\"Pandorans\"", brief);
            Assert.Contains("Button CancelButton", brief);

            // The aircraft's first stop at a site also raised the stranger's event, queued behind the brief: it is answered and closed.
            string deployment = session.Run("click ConfirmButton", "wait 10", "screen",
                "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 5", "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 5", "screen");
            Assert.Contains("\"Trade with the stranger (Materials: 50)\"", deployment);
            Assert.Contains("Geoscape UI State: GeoRosterDeployment", deployment);
            // The squad line shows the soldiers chosen against the squad's limit.
            Assert.Contains("\"Squad: 2/8\"", deployment);

            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // Materials are read before the battle, so that the reward can be checked as a
            // difference.
            float materials = level.PhoenixFaction.Wallet[ResourceType.Materials].Value;

            // Once the battle has started (its restart save written), two bursts of the rifle kill the crabman; the materials crate stands untouched.
            string battle = session.RunUntil("Entering UI state UIStateCharacterSelected", "click DeployButton") + session.Run("key f", "wait 10",
                "click ConfirmationAbilityButton", "wait 200", "key f", "wait 10", "click ConfirmationAbilityButton", "wait 300");
            Assert.Contains("====== Run Tactical Game ======", battle);
            Assert.Contains("Entering UI state UIStateBattleSummary", battle);

            // The geoscape is loaded back from its save before it shows the outcome.
            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", "click ContinueButton") + session.Run("screen");
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", outcome);
            Assert.DoesNotContain("does not have valid ResourceCratesDeployInfos", outcome);
            Assert.Contains("\"60\"", outcome);
            // The level is fetched again because the geoscape was loaded back from its save, and
            // the old controller reference belonged to the level that was replaced.
            level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // For example, 100 materials before the battle must become 160 after it.
            Assert.Equal(materials + 60f, level.PhoenixFaction.Wallet[ResourceType.Materials].Value);
        }

        [Fact]
        public void APlotsResourceCratesAreDeployedByTheEnvironment()
        {
            ResourceCrateDef crate = ScriptableObject.CreateInstance<ResourceCrateDef>();
            crate.CrateActorDef = ScriptableObject.CreateInstance<TacGenericActorDef>();
            MapPlotDef plot = ScriptableObject.CreateInstance<MapPlotDef>();
            // The count range is fixed at 2 to 2, so the expected list has exactly two entries,
            // and a single deploy info means that every pick is this crate.
            plot.ResourceCratesCount = new RangeDataInt(2, 2);
            plot.ResourceCratesDeployInfos = new[] { new MapPlotDef.ResourceCrateDeployInfo { CrateDef = crate, SpawnWeight = 1 } };
            PPFactionDef environment = ScriptableObject.CreateInstance<PPFactionDef>();
            // The participants list starts empty, so the environment participant checked below
            // must be one that AddResourceCrates added.
            TacMissionData mission = new TacMissionData { MissionParticipants = new List<TacMissionFactionData>() };

            mission.AddResourceCrates(environment, plot);

            TacMissionFactionData participant = Assert.Single(mission.MissionParticipants);
            Assert.Equal(TacMissionParticipant.Environment, participant.ParticipantKind);
            // There is one deploy entry per crate, and each entry's InstanceDef is the crate def's
            // actor def.
            Assert.Equal(new[] { crate.CrateActorDef, crate.CrateActorDef }, participant.ActorDeployData.Select(d => d.InstanceDef));
        }
    }
}
