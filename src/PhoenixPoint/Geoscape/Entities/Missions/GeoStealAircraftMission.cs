/*
 * Models a mission to take an aircraft from a haven owned by another faction. The aircraft's
 * current maintenance sets the starting integrity of its structural target in battle. Afterwards
 * the target's remaining health ratio decides what happens: at zero or below the aircraft is
 * destroyed, otherwise it goes to the viewer on a win and its maintenance is adjusted. Saves older
 * than version 2 get the zone filled in from the haven's first zone after loading.
 */
using System.Linq;
using Base.Serialization;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.DifficultySystem;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Levels;

namespace PhoenixPoint.Geoscape.Entities.Missions
{
    [SerializeType(Version = 2)]
    public class GeoStealAircraftMission : GeoMission
    {
        /// <summary>
        /// Holds the vehicle object itself, so a win hands over this exact aircraft.
        /// </summary>
        [SerializeMember] private GeoVehicle _stealAircraft;
        [SerializeMember] private GeoHavenZone _zone;

        public StealAircraftMissionTypeDef MissionTypeDef => (StealAircraftMissionTypeDef) MissionDef;
        public GeoHaven Haven => Site.GetComponent<GeoHaven>();

        public GeoVehicle StealAircraft => _stealAircraft;
        public GeoHavenZone Zone => _zone;

        public GeoStealAircraftMission(StealAircraftMissionTypeDef missionType, GeoSite site, GeoHavenZone zone,
            GeoVehicle aircraft) :
            base(missionType, site, null)
        {
            _stealAircraft = aircraft;
            _zone = zone;
        }

        public override GeoFaction GetEnemyFaction()
        {
            return Site.Owner;
        }

        public override void Cancel()
        {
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
            var envFactionResult = result.GetResultByFacionDef(Site.GeoLevel.EnvironmentFactionDef.PPFactionDef);
            var siteFaction = Site.Owner;
            StructuralTargetTypeTagDef aircraftTag = MissionTypeDef.ObjectiveData.InteractableTagDef;
            // Reads the health ratio of the environment faction's structural target that carries
            // the mission's interactable tag; if no such target is reported, integrity defaults to
            // 1.
            float integrity = envFactionResult
                                    .GetUnitResultsData<StructuralTargetResult>()
                                    .FirstOrDefault(u => u.GameTags.Contains(aircraftTag))
                                    ?.Health.Ratio ?? 1f;
            
            // A destroyed aircraft gives no vehicle even when the viewer won, though the common
            // haven rewards below still apply.
            if (integrity <= 0)
            {
                StealAircraft.Destroy();
            }
            else
            {
                if (viewerFactionResult.State == TacFactionState.Won)
                {
                    reward.ExistingVehicles.Add(StealAircraft);
                    Site.GeoLevel.AchievmentTracker.StealAircraftProgress();
                }

                // Example: 100 max points, integrity 0.5 and 20 current points give 100 - 50 - 20
                // = 30 points added; a zero or negative result leaves maintenance as it is. This
                // also runs when the viewer lost.
                var maintenanceToRepair = 100f - StealAircraft.Stats.MaxMaintenancePoints * integrity - StealAircraft.Stats.MaintenancePoints;
                if (maintenanceToRepair > 0f)
                {
                    StealAircraft.AddMaintenancePoints(maintenanceToRepair);
                }
            }

            // Passes null as the zone and true as the last flag.
            HavenMissionUtil.ProcessHavenAttackCommonRewards(this, null, result, reward, true);
        }

        public override DifficultyThreatLevel GetMissionThreatLevel(TacMissionTypeDef missionTypeDef)
        {
            return DynamicDifficultySystem.GetNextThreatLevel(missionTypeDef.DifficultyThreatLevel, (int)Haven.AlertLevel);
        }

        protected override PlayTacticalGameLevelResult PrepareTacticalGame(GeoSite site, GeoSquad squad)
        {
            GeoLevelController geoLevel = site.GeoLevel;
            TacMissionData mission = new TacMissionData
            {
                MissionType = MissionDef,
                MissionParticipants = new System.Collections.Generic.List<TacMissionFactionData>(),
                StructuralTargetsIntegrity = 1f - StealAircraft.Stats.MaintenancePoints / StealAircraft.Stats.MaxMaintenancePoints
            };
            mission.AddPlayer(geoLevel.ViewerFactionDef.PPFactionDef,
                                            from p in squad.Units select p.CreateDeployData());
            
            int deployment = CalculateDeployment();
            var residentDeployData = from e in Site.Owner.GetDeploymentForMission(this, deployment)
                              select e.CreateDeployData();
            // Passes an extra 0 after the deployment value, which the other haven missions do not
            // pass.
            mission.AddResidents(Site.Owner.Def.PPFactionDef, residentDeployData.ToArray(), deployment, 0);

            // Plot tags come from the haven environment and the mission type's own zone tag, not
            // from a haven zone def.
            var plotTags = new System.Collections.Generic.List<MissionTagDef>{ Haven.HavenEnvironmentTag, MissionTypeDef.ZoneTagDef };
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
        /// Parameterless constructor for deserialization; the saved members are restored
        /// afterwards.
        /// </summary>
        private GeoStealAircraftMission() : base(null, null, null)
        {
        }
        [SerializeCallback(Kind = SerializationCallback.PostRead)]
        private void AfterDeserialization(SerializedObjectData serObj)
        {
            // Saves below version 2 carry no zone, so the haven's first zone is used, and _zone
            // stays null if the haven has none.
            if(serObj.SerializedVersion < 2)
            {
                _zone = Haven.Zones.FirstOrDefault();
            }
        }
    }
}
