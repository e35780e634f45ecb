/*
 * Models a raid on a haven zone to carry off resource crates. The mission stores the attacked zone
 * by its def. It places crates from the mission type's crate data on a plot matched to that zone's
 * tags and the haven environment. On a win it passes the tactical result to the inherited resource
 * reward before the common haven attack rewards apply.
 */
using System;
using System.Linq;
using Base.Core;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.DifficultySystem;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;

namespace PhoenixPoint.Geoscape.Entities.Missions
{
    [SerializeType]
    public class GeoStealResourcesFromHavenMission : GeoMission
    {
        /// <summary>
        /// Saved by def; AttackedZone resolves it against the haven's current zones.
        /// </summary>
        [SerializeMember]
        private GeoHavenZoneDef _attackedZoneDef;

        public StealCratesMissionTypeDef MissionTypeDef => (StealCratesMissionTypeDef) MissionDef;
        public GeoHaven Haven => Site.GetComponent<GeoHaven>();
        public GeoHavenZone AttackedZone
        {
            get
            {
                // First throws when the haven holds no zone with the saved def.
                return Haven.Zones.First(z => z.Def == _attackedZoneDef);
            }
            set
            {
                _attackedZoneDef = value.Def;
            }
        }

        public GeoStealResourcesFromHavenMission(StealCratesMissionTypeDef missionType, GeoSite site, GeoHavenZone attackZone) :
            base(missionType, site, null)
        {
            AttackedZone = attackZone;
        }

        public override GeoFaction GetEnemyFaction()
        {
            return Site.Owner;
        }

        public override void Cancel()
        {
            // Frees the site only while this mission is the active one there.
            if (Haven.Site.ActiveMission == this)
            {
                Haven.Site.ActiveMission = null;
            }
        }

        public override MissionRewardDescription GetPotentialReward()
        {
            return HavenMissionUtil.GetInfiltrationMissionReward(this, true);
        }

        protected override void GenerateTacticalReward(TacMissionResult result, GeoFactionReward reward)
        {
            var viewerFactionResult = result.GetResultByFacionDef(Site.GeoLevel.ViewerFaction.Def.PPFactionDef);
            var siteFaction = Site.Owner;

            if (viewerFactionResult.State == TacFactionState.Won)
            {
                // The resources come from the inherited AddTacticalResourcesReward working on the
                // tactical result, not from GetPotentialReward.
                AddTacticalResourcesReward(result, reward);
                Site.GeoLevel.AchievmentTracker.RaidHavenResourcesProgress();
            }

            // Runs on a win or a loss, with the attacked zone and true as the last flag.
            HavenMissionUtil.ProcessHavenAttackCommonRewards(this, AttackedZone, result, reward, true);
        }

        public override DifficultyThreatLevel GetMissionThreatLevel(TacMissionTypeDef missionTypeDef)
        {
            // The haven's alert level, as an int, raises the mission type's base threat level.
            return DynamicDifficultySystem.GetNextThreatLevel(missionTypeDef.DifficultyThreatLevel, (int)Haven.AlertLevel);
        }

        protected override PlayTacticalGameLevelResult PrepareTacticalGame(GeoSite site, GeoSquad squad)
        {
            GeoLevelController geoLevel = site.GeoLevel;
            TacMissionData mission = new TacMissionData
            {
                MissionType = MissionDef,
                MissionParticipants = new System.Collections.Generic.List<TacMissionFactionData>()
            };
            mission.AddPlayer(geoLevel.ViewerFactionDef.PPFactionDef,
                                            from p in squad.Units select p.CreateDeployData());


            int deployment = CalculateDeployment();
            var residentDeployData = from e in Site.Owner.GetDeploymentForMission(this, deployment)
                              select e.CreateDeployData();
            // The deployment value that sized the defender list is passed on to AddResidents.
            mission.AddResidents(Site.Owner.Def.PPFactionDef, residentDeployData.ToArray(), deployment); 
            
            var plotTags = AttackedZone.Def.PlotZoneTags.ToList();
            plotTags.Add(Haven.HavenEnvironmentTag);
            var plot = GetPlotForMission(mission, geoLevel.AvailablePlots, site.RandomSeed, plotTags);
                
            // Passes the crate data together with the mission type's AllowResourceCrateDeployment
            // flag.
            AddCratesToMissionData(mission, MissionTypeDef.CratesData, plot, MissionTypeDef.AllowResourceCrateDeployment);

            var level = PrepareLevel(mission, plot, site.LocalTime.DateTime, site.RandomSeed);
            SetMissionLevelCinematic(level, squad);

            return new PlayTacticalGameLevelResult
            {
                LevelSceneBinding = level
            };
        }

        /// <summary>
        /// Parameterless constructor for deserialization; the serializer restores the saved zone
        /// def.
        /// </summary>
        private GeoStealResourcesFromHavenMission() : base(null, null, null)
        {
        }
    }
}  
