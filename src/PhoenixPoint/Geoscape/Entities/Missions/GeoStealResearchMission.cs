/*
 * Models a mission to take research from a haven owned by another faction. On a win,
 * GenerateTacticalReward grants the highest-priority research the owner has completed that the
 * viewer faction lacks. When there is no such research it gives the mission type's fixed research
 * points instead. The common haven attack rewards apply whether the battle was won or lost.
 * PrepareTacticalGame builds the battle from the squad, the owner's defenders and a plot matched
 * to the attacked zone's tags and the haven environment.
 */
using System.Linq;
using Base.Serialization;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.DifficultySystem;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Levels;
using System.Collections.Generic;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base.Utils;


namespace PhoenixPoint.Geoscape.Entities.Missions
{
    [SerializeType]
    public class GeoStealResearchMission : GeoMission
    {
        /// <summary>
        /// Zone kept by def; AttackedZone looks up the live zone on each read, and First throws if
        /// the haven has no zone with this def.
        /// </summary>
        [SerializeMember]
        private GeoHavenZoneDef _attackedZoneDef;

        public StealResearchMissionTypeDef MissionTypeDef => (StealResearchMissionTypeDef) MissionDef;
        public GeoHaven Haven => Site.GetComponent<GeoHaven>();

        public GeoHavenZone AttackedZone
        {
            get
            {
                return Haven.Zones.First(z => z.Def == _attackedZoneDef);
            }
            set
            {
                _attackedZoneDef = value.Def;
            }
        }

        public GeoStealResearchMission(StealResearchMissionTypeDef missionType, GeoSite site,
            GeoHavenZone attackZone) :
            base(missionType, site, null)
        {
            // The setter stores only the given zone's def.
            AttackedZone = attackZone;
        }

        public override GeoFaction GetEnemyFaction()
        {
            return Site.Owner;
        }

        public override MissionRewardDescription GetPotentialReward()
        {
            return HavenMissionUtil.GetInfiltrationMissionReward(this, true);
        }

        public override void Cancel()
        {
            if (Haven.Site.ActiveMission == this)
            {
                Haven.Site.ActiveMission = null;
            }
        }

        protected override void GenerateTacticalReward(TacMissionResult result, GeoFactionReward reward)
        {
            var viewerFactionResult = result.GetResultByFacionDef(Site.GeoLevel.ViewerFaction.Def.PPFactionDef);
            var siteFaction = Site.Owner;
            var viewerFaction = Site.GeoLevel.ViewerFaction;
            if (viewerFactionResult.State == TacFactionState.Won)
            {
                // Sorts the owner's completed research by descending priority and takes the first
                // entry whose def the viewer has not completed; OrderByDescending is stable, so
                // equal priorities keep the order of Completed.
                var stolenTech = (from tech in siteFaction.Research.Completed.OrderByDescending(tech => tech.ResearchDef.Priority)
                                 where !viewerFaction.Research.Completed.Any(r => r.ResearchDef == tech.ResearchDef)
                                 select tech).FirstOrDefault();
                if(stolenTech != null)
                {
                    // Grants the full research cost as progress for the chosen research.
                    reward.Research.Add(new RewardResearchElement() { ReserachDef = stolenTech.ResearchDef, Progress = stolenTech.ResearchDef.ResearchCost });
                    Site.GeoLevel.AchievmentTracker.StealReseachProgress();
                    // Sends the research-obtained telemetry event with "Steal" as its source.
                    Research.Research.SendOnResearchObtainedTelemetricsEvent(stolenTech.ResearchDef, viewerFaction, "Steal");
                }
                else
                {
                    // Fallback for when the owner has completed nothing the viewer lacks,
                    // including when the owner has completed nothing at all.
                    reward.Resources.AddUnique(new ResourceUnit(ResourceType.Research, MissionTypeDef.DefaultResearchPointsReward));
                }
            }
            // Runs on a win or a loss, with the attacked zone and true as the last flag.
            HavenMissionUtil.ProcessHavenAttackCommonRewards(this, AttackedZone, result, reward, true); 
        }

        public override DifficultyThreatLevel GetMissionThreatLevel(TacMissionTypeDef missionTypeDef)
        {
            // The haven's alert level raises the mission type's base threat level.
            return DynamicDifficultySystem.GetNextThreatLevel(missionTypeDef.DifficultyThreatLevel, (int)Haven.AlertLevel);
        }

        protected override PlayTacticalGameLevelResult PrepareTacticalGame(GeoSite site, GeoSquad squad)
        {
            GeoLevelController geoLevel = site.GeoLevel;
            TacMissionData mission = new TacMissionData
            {
                MissionType = MissionDef,
                MissionParticipants = new List<TacMissionFactionData>()
            };
            mission.AddPlayer(geoLevel.ViewerFactionDef.PPFactionDef,
                                            from p in squad.Units select p.CreateDeployData());


            int deployment = CalculateDeployment();
            var residentDeployData = from e in Site.Owner.GetDeploymentForMission(this, deployment)
                              select e.CreateDeployData();
            // The same deployment value sizes the defender list and is passed to AddResidents.
            mission.AddResidents(Site.Owner.Def.PPFactionDef, residentDeployData.ToArray(), deployment);

            var plotTags = AttackedZone.Def.PlotZoneTags.ToList();
            plotTags.Add(Haven.HavenEnvironmentTag);
            var plot = GetPlotForMission(mission, geoLevel.AvailablePlots, site.RandomSeed, plotTags);
                
            AddCratesToMissionData(mission, MissionTypeDef.CratesData, plot, MissionTypeDef.AllowResourceCrateDeployment);

            var level = PrepareLevel(mission, plot, site.LocalTime.DateTime, site.RandomSeed);
            SetMissionLevelCinematic(level, squad);

            return new PlayTacticalGameLevelResult
            {
                LevelSceneBinding = level
            };
        }

        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        private GeoStealResearchMission() : base(null, null, null)
        {
        }
    }
}
