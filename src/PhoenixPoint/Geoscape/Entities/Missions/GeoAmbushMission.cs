/*
 * Runs an ambush at a geoscape site. The mission keeps the enemy faction's def and builds a
 * tactical battle where the player's squad faces that faction as intruders. Once results are
 * applied, the site is removed. PrepareTacticalGame sets things up in a fixed order: the player
 * squad, then the enemy list from GetEnemies, then a plot chosen from the filled mission data,
 * then crates for that plot, and finally the level. GetEnemies takes runtime-generated units from
 * GetRuntimeGeneratedEnemies, falls back to the def's default enemies when none come back, and
 * always appends the fixed enemies, whose weights rise in the Mist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Serialization.General;
using Base.Utils;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Missions
{
    [SerializeType]
    public class GeoAmbushMission : GeoMission
	{
		/// <summary>
		/// Written in WriteOnly mode; on load the stored def arrives through the matching parameter
		/// of DeserializeCustomCreate, which hands it to Init.
		/// </summary>
		[SerializeMember(SerializeMode = SerializeMode.WriteOnly)]
		private PPFactionDef _enemyFaction;
		public AmbushMissionTypeDef MissionTypeDef => (AmbushMissionTypeDef)MissionDef;

		public GeoAmbushMission(GeoSite site, AmbushMissionTypeDef missionType, GeoFaction enemyFaction)
			: base(missionType, site)
		{
			Init(enemyFaction.Def.PPFactionDef);
		}

		private GeoAmbushMission(ScavengingMissionTypeDef missionType, GeoSite site)
			: base(missionType, site)
		{
		}

		private void Init(PPFactionDef enemyFaction)
		{
			_enemyFaction = enemyFaction;
		}

		[SerializeCustomCreate]
		public static GeoAmbushMission DeserializeCustomCreate(SerializedObjectData serObj, PPFactionDef _enemyFaction)
		{
			// Builds a bare mission with no def or site and then sets only the enemy faction from
			// the saved data.
			GeoAmbushMission geoAmbushMission = new GeoAmbushMission(null, null);
			geoAmbushMission.Init(_enemyFaction);
			return geoAmbushMission;
		}

		private IEnumerable<GeoTacUnit> GetRuntimeGeneratedEnemies(int deployment)
		{
			// Asks the enemy faction for units sized to the deployment budget and passes the list
			// through IgnoreDeployment before returning it.
			List<GeoTacUnit> deploymentForMission = Site.GeoLevel.GetFaction(_enemyFaction).GetDeploymentForMission(this, deployment);
			IgnoreDeployment(deploymentForMission);
			return deploymentForMission;
		}

		/// <summary>
		/// The def argument is not consulted; only whether the site is in the Mist decides between
		/// Extreme and High.
		/// </summary>
		public override DifficultyThreatLevel GetMissionThreatLevel(TacMissionTypeDef missionTypeDef)
		{
			if (Site.IsInMist)
			{
				return DifficultyThreatLevel.Extreme;
			}
			return DifficultyThreatLevel.High;
		}

		public override GeoFaction GetEnemyFaction()
		{
			return Site.GeoLevel.GetFaction(_enemyFaction);
		}

		private IEnumerable<ActorDeployData> GetEnemies(int deployment)
		{
			GeoLevelController geoLevel = Site.GeoLevel;
			GeoFaction enemyFaction = geoLevel.GetFaction(_enemyFaction);
			List<ActorDeployData> enemyDeployData = GeoAlienFaction.DistributeActorDeploymentWeight(GetRuntimeGeneratedEnemies(deployment));
			// When the faction supplies no units, the def's DefaultEnemies take their place.
			if (enemyDeployData.Count == 0)
			{
				enemyDeployData.AddRange(MissionTypeDef.DefaultEnemies.Select((TacMissionUnitData classDef) => classDef.CreateDeployData(enemyFaction, true)).ToArray());
			}
			// FixedEnemies are appended on every call, whether or not default enemies were used;
			// in the Mist each ChanceWeight is multiplied, e.g. weight 4 with scale 1.5 becomes 6.
			ActorDeployData[] fixedEnemies = MissionTypeDef.FixedEnemies.Select((TacMissionUnitData classDef) => classDef.CreateDeployData(enemyFaction, true)).ToArray();
			if (Site.IsInMist)
			{
				foreach (ActorDeployData actorDeployData in fixedEnemies)
				{
					actorDeployData.ChanceWeight *= MissionTypeDef.InMistFixedEnemiesWeightScale;
				}
			}
			enemyDeployData.AddRange(fixedEnemies);
			return enemyDeployData;
		}

		protected override void ApplyMissionResults(TacMissionResult result, GeoSquad squad)
		{
			base.ApplyMissionResults(result, squad);
			// Base results are applied first, then the site is destroyed whatever the outcome.
			Site.DestroySite();
		}

		protected override void GenerateTacticalReward(TacMissionResult result, GeoFactionReward reward)
		{
			// Only a win for the viewer's faction grants resources and advances the ambush
			// achievement; any other state adds nothing here.
			if (result.GetResultByFacionDef(Site.GeoLevel.ViewerFaction.Def.PPFactionDef).State == TacFactionState.Won)
			{
				AddTacticalResourcesReward(result, reward);
				Site.GeoLevel.AchievmentTracker.SurvivedAmbushMissionProgress();
			}
		}

		protected override PlayTacticalGameLevelResult PrepareTacticalGame(GeoSite site, GeoSquad squad)
		{
			GeoLevelController geoLevel = site.GeoLevel;
			TacMissionData tacMissionData = new TacMissionData
			{
				MissionType = MissionTypeDef,
				MissionParticipants = new List<TacMissionFactionData>()
			};
			TacMissionFactionData tacMissionFactionData = tacMissionData.AddPlayer(geoLevel.ViewerFactionDef.PPFactionDef, squad.Units.Select((GeoTacUnit p) => p.CreateDeployData()));
			// When the def has an alerted effect, it goes on the player's participant data as an
			// actor modifier.
			if (MissionTypeDef.EnemyAlertedFactionEffectDef != null)
			{
				tacMissionFactionData.ActorModifierEffects = new List<Base.Entities.Effects.EffectDef>();
				tacMissionFactionData.ActorModifierEffects.Add(MissionTypeDef.EnemyAlertedFactionEffectDef);
			}
			int deployment = CalculateDeployment();
			// Reinforcements take a random share of the deployment budget, rounded to a whole
			// number: a budget of 120 with a share of 0.25 gives 30.
			int reinforcementsDeployment = Mathf.RoundToInt(deployment * MissionTypeDef.ReinforcementsDeploymentPart.RandomValue());
			int reinforcementsTurns = MissionTypeDef.ReinforcementsTurns.RandomValue();
			IEnumerable<ActorDeployData> enemies = GetEnemies(deployment);
			tacMissionData.AddIntruders(_enemyFaction, enemies, deployment, reinforcementsDeployment, reinforcementsTurns);
			// The plot is picked only after all participants are added, because GetPlotForMission
			// reads the filled mission data; crate placement then needs that plot.
			MapPlotDef plotForMission = GetPlotForMission(tacMissionData, geoLevel.AvailablePlots, site.RandomSeed);
			AddCratesToMissionData(tacMissionData, MissionTypeDef.CratesData, plotForMission, MissionTypeDef.AllowResourceCrateDeployment);
			LevelSceneBinding levelSceneBinding = PrepareLevel(tacMissionData, plotForMission, site.LocalTime.DateTime, site.RandomSeed);
			return new PlayTacticalGameLevelResult
			{
				LevelSceneBinding = levelSceneBinding
			};
		}

		public override void PrintStats(IConsole console)
		{
			console.WriteLine("Type: Scavenging Site ");
			console.WriteLine("Enemy types:");
		}
	}
}
