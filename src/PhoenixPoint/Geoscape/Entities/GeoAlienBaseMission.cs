/*
 * Runs the geoscape side of an attack on an alien base site. It builds tactical mission data from
 * the player's squad and from enemies that mix faction-generated units with the mission def's
 * fixed units, then picks a map plot and prepares the level. After the battle, a player win adds
 * diplomacy changes and marks the site for destruction. Whatever the outcome, the base owner is
 * then shown the nearest working Phoenix base. MissionTypeDef and AlienBase are typed views over
 * the inherited MissionDef and the site's GeoAlienBase component.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Levels;
using Base.Serialization.General;
using Base.Utils;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
    [SerializeType]
    public class GeoAlienBaseMission : GeoMission
    {

        /// <summary>
        /// Gets the alien faction's unit list for this mission and deployment value, passes it to
        /// IgnoreDeployment, then returns that same list.
        /// </summary>
        private IEnumerable<GeoTacUnit> GetRuntimeGeneratedEnemies(int deployment)
        {
            List<GeoTacUnit> factionDeployment = Site.GeoLevel.AlienFaction.GetDeploymentForMission(this, deployment);
            IgnoreDeployment(factionDeployment);
            return factionDeployment;
        }

        /// <summary>
        /// The enemy is whichever faction currently owns the site.
        /// </summary>
        public override GeoFaction GetEnemyFaction()
        {
            return Site.Owner;
        }

        /// <summary>
        /// Adds one diplomacy change per faction with diplomacy, each toward the viewer faction and
        /// all using the base type's AllFactionDiplomacyChange value. With no such factions the
        /// default, empty description is returned.
        /// </summary>
        public override MissionRewardDescription GetPotentialReward()
        {
            MissionRewardDescription result = default(MissionRewardDescription);
            foreach (GeoFaction geoFaction in this.Site.GeoLevel.FactionsWithDiplomacy)
            {
                result.AddDiplomacyChange(geoFaction, this.Site.GeoLevel.ViewerFaction, this.AlienBase.AlienBaseTypeDef.AllFactionDiplomacyChange);
            }
            return result;
        }

        /// <summary>
        /// The argument is ignored; the threat level always comes from this mission's own def.
        /// </summary>
        public override DifficultyThreatLevel GetMissionThreatLevel(TacMissionTypeDef missionTypeDef)
        {
            return MissionTypeDef.DifficultyThreatLevel;
        }

        public GeoAlienBase AlienBase
        {
            get
            {
                return Site.GetComponent<GeoAlienBase>();
            }
        }

        /// <summary>
        /// A non-null MissionDef of another type makes this cast throw InvalidCastException; a null
        /// MissionDef yields null.
        /// </summary>
        public AlienBaseMissionTypeDef MissionTypeDef
        {
            get
            {
                return (AlienBaseMissionTypeDef)this.MissionDef;
            }
        }

        public GeoAlienBaseMission(AlienBaseMissionTypeDef missionTypeDef, GeoSite site) : base(missionTypeDef, site, null)
        {
        }

        /// <summary>
        /// The returned object has a null Site, so AlienBase and any member that reads Site would
        /// throw on it as returned.
        /// </summary>
        [SerializeCustomCreate]
        public static GeoAlienBaseMission DeserializeCustomCreate(SerializedObjectData serObj)
        {
            return new GeoAlienBaseMission(null, null);
        }

        /// <summary>
        /// Runtime-generated units are weighted first, and the def's fixed enemies are appended
        /// after them, created for the site owner. The fixed enemies are skipped when the array is
        /// null or empty.
        /// </summary>
        private IEnumerable<ActorDeployData> GetEnemies(int deployment)
        {
            GeoLevelController geoLevel = this.Site.GeoLevel;
            List<ActorDeployData> deploymentValue = GeoAlienFaction.DistributeActorDeploymentWeight(
                GetRuntimeGeneratedEnemies(deployment));
            TacMissionUnitData[] fixedEnemies = MissionTypeDef.FixedEnemies;
            if (fixedEnemies != null && fixedEnemies.Any())
            {
                deploymentValue.AddRange(MissionTypeDef.FixedEnemies.Select(classDef =>
                    classDef.CreateDeployData(Site.Owner, true)).ToArray());
            }
            return deploymentValue;
        }


        /// <summary>
        /// Only a win for the viewer faction grants the reward, makes this site the sole entry in
        /// DestroySites and reports achievement progress.
        /// </summary>
        protected override void GenerateTacticalReward(TacMissionResult result, GeoFactionReward reward)
        {
            FactionResult resultByFacionDef = result.GetResultByFacionDef(Site.GeoLevel.ViewerFaction.Def.PPFactionDef);
            GeoLevelController geo = Site.GeoLevel;
            if (resultByFacionDef.State == TacFactionState.Won)
            {
                MissionRewardDescription potentialReward = GetPotentialReward();
                reward.AddRewardDescription(potentialReward);
                reward.DestroySites = new List<GeoSite>
                {
                    Site
                };
                geo.AchievmentTracker.AlienBaseDestroyedProgress(Site.GetComponent<GeoAlienBase>());
            }
            // Picks the closest Phoenix base by map distance, considering only bases in the
            // Functioning state; if none exist, nothing is revealed.
            GeoSite geoSite = (from p in Site.GeoLevel.PhoenixFaction.Sites
                               where p.Type == GeoSiteType.PhoenixBase && p.State == GeoSiteState.Functioning
                               orderby GeoMap.Distance(Site, p)
                               select p).FirstOrDefault();
            if (geoSite != null)
            {
                geoSite.SetVisible(Site.Owner, true);
                geoSite.SetInspected(Site.Owner, true);
            }
        }

        protected TacMissionData CreateTacMissionData(GeoSite site, GeoSquad squad)
        {
            GeoLevelController geoLevel = site.GeoLevel;
            var missionData = new TacMissionData()
            {
                MissionType = this.MissionTypeDef,
                MissionParticipants = new List<TacMissionFactionData>()
            };
            // One deployment value sets both the enemy list and the reinforcement budget below.
            int deployment = CalculateDeployment();
            missionData.AddPlayer(geoLevel.ViewerFactionDef.PPFactionDef, from p in squad.Units
                                                                          select p.CreateDeployData());
            // The reinforcement budget is a random fraction of the deployment value. For example,
            // a deployment of 200 and a drawn fraction of 0.25 give 50.
            int reinforcementsDeployment = Mathf.RoundToInt(deployment * this.MissionTypeDef.ReinforcementsDeploymentPart.RandomValue());
            int reinforcementsTurns = this.MissionTypeDef.ReinforcementsTurns.RandomValue();
            IEnumerable<ActorDeployData> enemies = GetEnemies(deployment);
            // The player is added before the residents, so MissionParticipants lists the squad's
            // faction first.
            missionData.AddResidents(site.Owner.Def.PPFactionDef, enemies, deployment, reinforcementsDeployment, reinforcementsTurns, true);
            return missionData;
        }

        protected override PlayTacticalGameLevelResult PrepareTacticalGame(GeoSite site, GeoSquad squad)
        {
            GeoLevelController geoLevel = site.GeoLevel;
            TacMissionData missionData = CreateTacMissionData(site, squad);
            // The site's RandomSeed goes to both plot selection and level preparation, and the
            // level time comes from the site's local time.
            MapPlotDef levelPlotDef = GetPlotForMission(missionData, geoLevel.AvailablePlots, site.RandomSeed, null);
            LevelSceneBinding levelSceneBinding = this.PrepareLevel(missionData, levelPlotDef, 
                (UnityDateTime)site.LocalTime.DateTime, site.RandomSeed, false);
            SetMissionLevelCinematic(levelSceneBinding, squad);
            return new PlayTacticalGameLevelResult
            {
                LevelSceneBinding = levelSceneBinding
            };
        }

        public override void PrintStats(IConsole console)
        {
            console.WriteLine("Type: Alien Base ");
        }
    }
}
