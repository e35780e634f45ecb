/*
 * Runs an infiltration mission against a haven to kill its leader. The site's owning faction
 * defends as residents, joined by a freshly generated version of the haven's leader.
 * PrepareTacticalGame builds that roster and passes the haven's environment tag into plot
 * selection. GenerateTacticalReward replaces the leader on a win and applies the shared
 * haven-attack rewards on any outcome. Cancel releases the site's active mission slot only while
 * that slot still holds this mission.
 */
using PhoenixPoint.Geoscape.Core;
using Base.Serialization.General;
using Base.Utils;
using Base.Levels;
using Base.Core;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View;
using PhoenixPoint.Geoscape.View.ViewModules;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical;
using System;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Common.Levels.Missions;

namespace PhoenixPoint.Geoscape.Entities.Missions
{
	[SerializeType]
	public class GeoAssassinateHavenLeaderMission : GeoMission
	{
		public AssassinateLeaderMissionTypeDef MissionTypeDef => (AssassinateLeaderMissionTypeDef)MissionDef;

		/// <summary>
		/// Looked up from the site's components on each access; it is null if the site has no
		/// GeoHaven.
		/// </summary>
		public GeoHaven Haven => base.Site.GetComponent<GeoHaven>();

		public GeoAssassinateHavenLeaderMission(AssassinateLeaderMissionTypeDef missionType, GeoSite site)
			: base(missionType, site)
		{
		}

		public override GeoFaction GetEnemyFaction()
		{
			return base.Site.Owner;
		}

		public override void Cancel()
		{
			// The check stops a cancel from clearing a different mission that has since taken the
			// site's slot.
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
			if (result.GetResultByFacionDef(base.Site.GeoLevel.ViewerFaction.Def.PPFactionDef).State == TacFactionState.Won)
			{
				// The leader dies only on a win, and a new leader takes the haven over. Common
				// haven-attack rewards are processed on every outcome.
				Haven.SpawnNewLeader();
			}
			HavenMissionUtil.ProcessHavenAttackCommonRewards(this, null, result, reward, true);
		}

		protected override PlayTacticalGameLevelResult PrepareTacticalGame(GeoSite site, GeoSquad squad)
		{
			GeoLevelController geoLevel = site.GeoLevel;
			TacMissionData tacMissionData = new TacMissionData
			{
				MissionType = MissionDef,
				MissionParticipants = new List<TacMissionFactionData>()
			};
			tacMissionData.AddPlayer(geoLevel.ViewerFactionDef.PPFactionDef, squad.Units.Select((GeoTacUnit p) => p.CreateDeployData()));
			int deployment = CalculateDeployment();
			// Resident units come from the owner faction, sized to the deployment budget; the
			// leader is added on top, so the residents have one more unit than the owner supplied.
			List<ActorDeployData> residentDeployData = Site.Owner.GetDeploymentForMission(this, deployment).Select((GeoTacUnit e) => e.CreateDeployData())
				.ToList();
			// The leader is generated from the haven's current Leader and marked TemporaryUnit
			// before its deploy data is taken.
			GeoCharacter leaderCharacter = geoLevel.CharacterGenerator.GenerateHavenLeader(Haven.Leader, Haven.ZonesStats.CanGenerateEliteRecruit, 100);
			leaderCharacter.TemporaryUnit = true;
			residentDeployData.Add(leaderCharacter.CreateDeployData());
			// Residents get no reinforcements, since both reinforcement arguments are zero.
			tacMissionData.AddResidents(base.Site.Owner.Def.PPFactionDef, residentDeployData, deployment, 0, 0);
			List<MissionTagDef> missionTagDefs = new List<MissionTagDef>
			{
				Haven.HavenEnvironmentTag
			};
			// The haven's environment tag is passed as an extra mission tag for plot selection.
			MapPlotDef plotForMission = GetPlotForMission(tacMissionData, geoLevel.AvailablePlots, site.RandomSeed, missionTagDefs);
			AddCratesToMissionData(tacMissionData, MissionTypeDef.CratesData, plotForMission, MissionTypeDef.AllowResourceCrateDeployment);
			LevelSceneBinding levelSceneBinding = PrepareLevel(tacMissionData, plotForMission, site.LocalTime.DateTime, site.RandomSeed);
			SetMissionLevelCinematic(levelSceneBinding, squad);
			return new PlayTacticalGameLevelResult
			{
				LevelSceneBinding = levelSceneBinding
			};
		}

		private GeoAssassinateHavenLeaderMission()
			: base(null, null)
		{
		}
	}
}
