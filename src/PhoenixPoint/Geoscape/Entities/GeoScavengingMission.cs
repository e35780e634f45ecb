/*
 * Sets up and resolves a scavenging mission, in which the player's squad fights an enemy faction
 * over resource crates at a geoscape site. PrepareTacticalGame adds the squad, asks GetEnemies for
 * enemy deploy data built from the faction's runtime deployment, default enemies and fixed
 * enemies, then picks a plot, places crates on it and loads the level with a mission cinematic.
 * After the fight, ApplyMissionResults removes the site whatever the outcome.
 * GenerateTacticalReward grants resources and checks the full-scavenging achievement only when the
 * player won. The enemy faction is kept as a PPFactionDef and resolved against the level on each
 * use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Levels;
using Base.Serialization.General;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
	[SerializeType]
	public class GeoScavengingMission : GeoMission
	{
		public ScavengingMissionTypeDef MissionTypeDef
		{
			get
			{
				return (ScavengingMissionTypeDef)this.MissionDef;
			}
		}

		/// <summary>
		/// Stores only the faction's def; GetEnemyFaction and GetEnemies resolve the live
		/// GeoFaction from the site's level each time.
		/// </summary>
		public GeoScavengingMission(GeoSite site, ScavengingMissionTypeDef missionType, GeoFaction enemyFaction) : base(missionType, site, null)
		{
			this.Init(enemyFaction.Def.PPFactionDef);
		}

		private GeoScavengingMission(ScavengingMissionTypeDef missionType, GeoSite site) : base(missionType, site, null)
		{
		}

		private void Init(PPFactionDef enemyFaction)
		{
			this._enemyFaction = enemyFaction;
		}

		/// <summary>
		/// _enemyFaction is WriteOnly, so the serializer passes its saved value in here rather than
		/// setting the field; the mission is created with null def and site.
		/// </summary>
		[SerializeCustomCreate]
		public static GeoScavengingMission DeserializeCustomCreate(SerializedObjectData serObj, PPFactionDef _enemyFaction)
		{
			return new GeoScavengingMission(null, null)
			{
				_enemyFaction = _enemyFaction
			};
		}

		/// <summary>
		/// Units come from the enemy faction's deployment for this mission and budget, and are
		/// passed through IgnoreDeployment before being returned.
		/// </summary>
		private IEnumerable<GeoTacUnit> GetRuntimeGeneratedEnemies(int deployment)
		{
			List<GeoTacUnit> deploymentForMission = this.Site.GeoLevel.GetFaction(this._enemyFaction, false).GetDeploymentForMission(this, deployment);
			this.IgnoreDeployment(deploymentForMission);
			return deploymentForMission;
		}

		/// <summary>
		/// Unlike base defence, scavenging is Low outside the Mist and only Medium inside it.
		/// </summary>
		public override DifficultyThreatLevel GetMissionThreatLevel(TacMissionTypeDef missionTypeDef)
		{
			if (base.Site.IsInMist)
			{
				return DifficultyThreatLevel.Medium;
			}
			return DifficultyThreatLevel.Low;
		}

		public override GeoFaction GetEnemyFaction()
		{
			return this.Site.GeoLevel.GetFaction(this._enemyFaction, false);
		}

		/// <summary>
		/// Builds the enemy list in three steps: runtime units (weighted for aliens, plain deploy
		/// data for others), then the mission's DefaultEnemies only if that list came out empty,
		/// and finally FixedEnemies, which are always appended.
		/// </summary>
		private IEnumerable<ActorDeployData> GetEnemies(int deployment)
		{
			GeoLevelController geoLevel = this.Site.GeoLevel;
			GeoFaction factionByDef = geoLevel.GetFaction(this._enemyFaction, false);
			List<ActorDeployData> enemyDeployData = null;
			IEnumerable<GeoTacUnit> runtimeGeneratedEnemies = this.GetRuntimeGeneratedEnemies(deployment);
			if (factionByDef == this.Site.GeoLevel.AlienFaction)
			{
				enemyDeployData = GeoAlienFaction.DistributeActorDeploymentWeight(runtimeGeneratedEnemies);
			}
			else
			{
				enemyDeployData = (from p in runtimeGeneratedEnemies
				select p.CreateDeployData()).ToList<ActorDeployData>();
			}
			if (enemyDeployData.Count == 0)
			{
				enemyDeployData.AddRange((from classDef in this.MissionTypeDef.DefaultEnemies
				select classDef.CreateDeployData(factionByDef, true)).ToArray<ActorDeployData>());
			}
			ActorDeployData[] fixedEnemies = (from classDef in this.MissionTypeDef.FixedEnemies
			select classDef.CreateDeployData(factionByDef, true)).ToArray<ActorDeployData>();
			// In the Mist each fixed enemy's ChanceWeight is multiplied by
			// InMistFixedEnemiesWeightScale, e.g. weight 2 with scale 0.5 becomes 1; default and
			// runtime enemies keep their weights.
			if (this.Site.IsInMist)
			{
				foreach (ActorDeployData actorDeployData in fixedEnemies)
				{
					actorDeployData.ChanceWeight *= this.MissionTypeDef.InMistFixedEnemiesWeightScale;
				}
			}
			enemyDeployData.AddRange(fixedEnemies);
			return enemyDeployData;
		}

		protected override void ApplyMissionResults(TacMissionResult result, GeoSquad squad)
		{
			base.ApplyMissionResults(result, squad);
			// The site is removed after any result, so a scavenging site can be fought only once.
			this.Site.DestroySite();
		}

		protected override void GenerateTacticalReward(TacMissionResult result, GeoFactionReward reward)
		{
			FactionResult resultByFacionDef = result.GetResultByFacionDef(this.Site.GeoLevel.ViewerFaction.Def.PPFactionDef);
			// Resources and the achievement check apply only on Won; any other state gives no
			// tactical reward.
			if (resultByFacionDef.State == TacFactionState.Won)
			{
				this.AddTacticalResourcesReward(result, reward);
				this.Site.GeoLevel.AchievmentTracker.CheckForFullScavengingReward(resultByFacionDef);
			}
		}

		protected override PlayTacticalGameLevelResult PrepareTacticalGame(GeoSite site, GeoSquad squad)
		{
			GeoLevelController geoLevel = site.GeoLevel;
			TacMissionData tacMissionData = new TacMissionData
			{
				MissionType = this.MissionTypeDef,
				MissionParticipants = new List<TacMissionFactionData>()
			};
			tacMissionData.AddPlayer(geoLevel.ViewerFactionDef.PPFactionDef, from p in squad.Units
			select p.CreateDeployData());
			int deployment = this.CalculateDeployment();
			// The rolled ReinforcementsDeploymentPart value itself is rounded, e.g. 2.6 gives 3,
			// rather than being taken as a share of the deployment.
			int reinforcementsDeployment = Mathf.RoundToInt(this.MissionTypeDef.ReinforcementsDeploymentPart.RandomValue());
			int reinforcementsTurns = this.MissionTypeDef.ReinforcementsTurns.RandomValue();
			IEnumerable<ActorDeployData> enemies = this.GetEnemies(deployment);
			tacMissionData.AddIntruders(this._enemyFaction, enemies, deployment, reinforcementsDeployment, reinforcementsTurns);
			MapPlotDef plotForMission = this.GetPlotForMission(tacMissionData, geoLevel.AvailablePlots, site.RandomSeed, null);
			// Crates are added after the plot is chosen because their placement takes the plot,
			// and before PrepareLevel so they are part of the data the level is built from.
			this.AddCratesToMissionData(tacMissionData, this.MissionTypeDef.CratesData, plotForMission, this.MissionTypeDef.AllowResourceCrateDeployment);
			LevelSceneBinding levelSceneBinding = this.PrepareLevel(tacMissionData, plotForMission, site.LocalTime.DateTime, site.RandomSeed, false);
			// Unlike base defence, the level gets a mission cinematic for the squad.
			base.SetMissionLevelCinematic(levelSceneBinding, squad);
			return new PlayTacticalGameLevelResult
			{
				LevelSceneBinding = levelSceneBinding
			};
		}

		public override void PrintStats(IConsole console)
		{
			console.WriteLine("Type: Scavenging Site ", Array.Empty<object>());
		}

		/// <summary>
		/// Saved but not read back into the field; its value returns through
		/// DeserializeCustomCreate.
		/// </summary>
		[SerializeMember(SerializeMode = SerializeMode.WriteOnly)]
		private PPFactionDef _enemyFaction;
	}
}
