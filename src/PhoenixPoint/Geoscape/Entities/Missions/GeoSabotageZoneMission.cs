/*
 * Models a tactical mission against one zone of a haven owned by another faction, and links it to
 * aggression requests that other factions have accepted against that owner. The constructor
 * records the zone's def and then collects the matching requests, so their resources and diplomacy
 * bonuses appear in GetPotentialReward and are paid through GenerateTacticalReward.
 * PrepareTacticalGame builds the tactical mission from the player's squad, the owner's defenders
 * and a plot chosen by the zone's tags plus the haven environment tag. A win completes and clears
 * the requests, while Cancel clears them without completing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.DifficultySystem;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;

namespace PhoenixPoint.Geoscape.Entities.Missions
{
    [SerializeType]
    public class GeoSabotageZoneMission : GeoMission
    {
        /// <summary>
        /// Only the zone's def is saved, and AttackedZone maps it back to the live zone object on
        /// each read.
        /// </summary>
        [SerializeMember]
        private GeoHavenZoneDef _attackedZoneDef;

        public GeoHaven Haven => Site.GetComponent<GeoHaven>();
        public GeoHavenZone AttackedZone
        {
            get
            {
                // First throws if no zone of the haven has this def, so the haven must still hold
                // a zone of the attacked type.
                return Haven.Zones.First(z => z.Def == _attackedZoneDef);
            }
            set
            {
                _attackedZoneDef = value.Def;
            }
        }
        public SabotageZoneMissionTypeDef MissionTypeDef => (SabotageZoneMissionTypeDef) MissionDef;

        [SerializeMember]
        public List<FactionAggressionRequest> FactionRequests = new List<FactionAggressionRequest>();

        public GeoSabotageZoneMission(SabotageZoneMissionTypeDef missionType, GeoSite site, GeoHavenZone attackZone) :
            base(missionType, site, null)
        {
            // Must run before FillFactionRequests, which filters requests by _attackedZoneDef.
            AttackedZone = attackZone;
            FillFactionRequests();
        }

        public override GeoFaction GetEnemyFaction()
        {
            return Site.Owner;
        }

        public override MissionRewardDescription GetPotentialReward()
        {
            // Starts from the shared infiltration reward and then adds what each collected faction
            // request promises.
            var desc = HavenMissionUtil.GetInfiltrationMissionReward(this, true);

            // Creates a pack when none exists, so the loop below can merge request resources into
            // it.
            if (desc.Resources == null)
            {
                desc.Resources = new ResourcePack();
            }

            foreach (var request in FactionRequests)
            {
                desc.Resources.AddUniqueRange(request.ResourcesReward);
                // Each request also records a diplomacy change from the requesting faction toward
                // the viewer faction, so two requests give two diplomacy entries.
                desc.SetDiplomacyChange(Site.GeoLevel.GetFaction(request.FromFaction), Site.GeoLevel.ViewerFaction, request.FactionDiplomacyReward);
            }

            return desc;
        }
        protected override void GenerateTacticalReward(TacMissionResult result, GeoFactionReward reward)
        {
            var viewerFactionResult = result.GetResultByFacionDef(Site.GeoLevel.ViewerFaction.Def.PPFactionDef);
            if (viewerFactionResult.State == TacFactionState.Won)
            {
                // The reward is rebuilt at resolution time, so requests already cleared by Cancel
                // add nothing.
                var missionReward = GetPotentialReward();
                reward.AddRewardDescription(missionReward);
                Site.GeoLevel.AchievmentTracker.SabotageHavenZoneProgress();
            }

            // Runs on a win or a loss, passing the attacked zone and false as the last flag, where
            // the other haven raid missions pass true.
            HavenMissionUtil.ProcessHavenAttackCommonRewards(this, AttackedZone, result, reward, false);

            if (viewerFactionResult.State == TacFactionState.Won)
            {
                foreach (var request in FactionRequests)
                {
                    // Tells each requesting faction's diplomacy that the viewer fulfilled its
                    // request; the Clear below keeps a later call from completing them again.
                    Site.GeoLevel.GetFaction(request.FromFaction).Diplomacy.CompleteAggressionRequest(Site.GeoLevel.ViewerFaction);
                }

                FactionRequests.Clear();
            }


        }

        public override DifficultyThreatLevel GetMissionThreatLevel(TacMissionTypeDef missionTypeDef)
        {
            // The haven's alert level, as an int, raises the mission type's base threat level
            // through the dynamic difficulty system.
            return DynamicDifficultySystem.GetNextThreatLevel(missionTypeDef.DifficultyThreatLevel, (int)Haven.AlertLevel);
        }

        public override void Cancel()
        {
            // Frees the site only if this mission still occupies it, so a different active mission
            // is left in place.
            if (Haven.Site.ActiveMission == this)
            {
                Haven.Site.ActiveMission = null;
            }

            // With the requests gone, a cancelled mission fulfils none of them.
            FactionRequests.Clear();
        }

        private void FillFactionRequests()
        {
            // Keeps the pending aggression mission of each faction with diplomacy, other than the
            // viewer, only if it is accepted, targets the site owner's faction def and names this
            // zone def; a request against the same owner but another zone type is skipped.
            var requests = from f in Site.GeoLevel.FactionsWithDiplomacy
                where f != Site.GeoLevel.ViewerFaction
                select f.Diplomacy.GetFactionDiplomacyState(Site.GeoLevel.ViewerFaction).AggresionMission
                into m
                where m != null && m.Accepted && m.AgainstFaction == Site.Owner.Def &&
                      m.AgainstZoneType == _attackedZoneDef
                select m;

            FactionRequests.AddRange(requests);
        }

        protected override PlayTacticalGameLevelResult PrepareTacticalGame(GeoSite site, GeoSquad squad)
        {
            var geoscapeLevel = site.GeoLevel;
            TacMissionData mission = new TacMissionData
            {
                MissionType = MissionTypeDef,
                MissionParticipants = new List<TacMissionFactionData>()
            };

            mission.AddPlayer(geoscapeLevel.ViewerFactionDef.PPFactionDef,
                (from p in squad.Units select p.CreateDeployData()));


            var deployment = CalculateDeployment();
            var residentDeployData = (from e in Site.Owner.GetDeploymentForMission(this, deployment)
                select e.CreateDeployData()).ToArray();

            var siteFaction = Site.Owner;
            mission.AddResidents(siteFaction.Def.PPFactionDef, residentDeployData, deployment);

            // ToList copies the zone's tags, so adding the environment tag leaves the def's own
            // collection unchanged.
            var plotTags = AttackedZone.Def.PlotZoneTags.ToList();
            plotTags.Add(Haven.HavenEnvironmentTag);
            var plot = GetPlotForMission(mission, geoscapeLevel.AvailablePlots, site.RandomSeed, plotTags);

            AddCratesToMissionData(mission, MissionTypeDef.CratesData, plot,
                MissionTypeDef.AllowResourceCrateDeployment);

            var level =
                PrepareLevel(mission, plot, site.LocalTime.DateTime, site.RandomSeed);
            SetMissionLevelCinematic(level, squad);

            return new PlayTacticalGameLevelResult
            {
                LevelSceneBinding = level
            };
        }


        // Used by serialization
        private GeoSabotageZoneMission(SabotageZoneMissionTypeDef typeDef, GeoSite site) :
            base(typeDef, site, null)
        {
        }

        [SerializeCustomCreate]
        public static GeoSabotageZoneMission DeserializeCustomCreate(SerializedObjectData serObj)
        {
            // Builds an empty instance with no type or site; the serializer then restores the
            // saved members.
            return new GeoSabotageZoneMission(null, null);
        }
    
}
}
