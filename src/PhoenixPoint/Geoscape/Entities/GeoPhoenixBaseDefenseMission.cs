/*
 * Sets up and resolves a tactical fight in which a faction assaults a player-owned Phoenix base on
 * the geoscape. PrepareTacticalGame builds the mission data from the base's own facility layout, a
 * rolled breaching-point budget, the squad and the enemy deployment from GetEnemies, then picks a
 * plot and loads the level. Once the fight ends, ApplyMissionResults applies per-facility
 * structural results back to the base layout. GenerateTacticalReward destroys the site if the
 * player was defeated and then clears the site's active mission. Cancel and a defeat both go
 * through DestroyPhoenixBase, which may also raise the alien faction's SDI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Levels;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
	/// <summary>
	/// A base-defence mission bound to the site holding a GeoPhoenixBase component, so PhoenixBase
	/// and every layout access depend on Site being set.
	/// </summary>
	[SerializeType]
	public class GeoPhoenixBaseDefenseMission : GeoMission
	{
		public PhoenixBaseDefenseMissionTypeDef MissionTypeDef
		{
			get
			{
				return (PhoenixBaseDefenseMissionTypeDef)this.MissionDef;
			}
		}

		public GeoPhoenixBase PhoenixBase
		{
			get
			{
				return this.Site.GetComponent<GeoPhoenixBase>();
			}
		}

		public PPFactionDef AttackerFaction
		{
			get
			{
				return this._enemyFaction;
			}
		}

		/// <summary>
		/// Copies the attacking force's participating sites into a new list and keeps only the
		/// faction's PPFactionDef; the live GeoFaction is looked up again from the level whenever
		/// it is needed.
		/// </summary>
		public GeoPhoenixBaseDefenseMission(GeoSite site, PhoenixBaseDefenseMissionTypeDef missionType, PhoenixBaseAttacker attacker) : base(missionType, site, null)
		{
			this._attackingSites = attacker.ParticipatingSites.ToList<GeoSite>();
			this.Init(attacker.Faction.Def.PPFactionDef);
		}

		private GeoPhoenixBaseDefenseMission(TacMissionTypeDef missionDef, GeoSite site) : base(missionDef, site, null)
		{
		}

		/// <summary>
		/// _enemyFaction is WriteOnly, so the serializer hands it in as a parameter here instead of
		/// assigning the field; the instance is built with null def and site through the private
		/// constructor.
		/// </summary>
		[SerializeCustomCreate]
		public static GeoPhoenixBaseDefenseMission DeserializeCustomCreate(SerializedObjectData serObj, PPFactionDef _enemyFaction)
		{
			return new GeoPhoenixBaseDefenseMission(null, null)
			{
				_enemyFaction = _enemyFaction
			};
		}

		/// <summary>
		/// Cancelling resolves the mission as a lost base: the site is destroyed, with the same SDI
		/// effect as a defeat.
		/// </summary>
		public override void Cancel()
		{
			this.DestroyPhoenixBase();
		}

		public override GeoFaction GetEnemyFaction()
		{
			return this.Site.GeoLevel.GetFaction(this._enemyFaction, false);
		}

		/// <summary>
		/// The base's own site being in the Mist raises the threat from Medium to High.
		/// </summary>
		public override DifficultyThreatLevel GetMissionThreatLevel(TacMissionTypeDef missionTypeDef)
		{
			if (!base.Site.IsInMist)
			{
				return DifficultyThreatLevel.Medium;
			}
			return DifficultyThreatLevel.High;
		}

		protected override void ApplyMissionResults(TacMissionResult result, GeoSquad squad)
		{
			base.ApplyMissionResults(result, squad);
			// Each structural target reported by tactical is matched to a facility by id, with
			// both ids widened to long before comparing; ids with no matching facility are logged
			// and skipped, so one stale id does not stop the rest from being applied.
			using (IEnumerator<StructuralTargetResult> enumerator = result.GetUnitResultsData<StructuralTargetResult>().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					StructuralTargetResult structuralTargetResult = enumerator.Current;
					GeoPhoenixFacility geoPhoenixFacility = this.PhoenixBase.Layout.Facilities.FirstOrDefault((GeoPhoenixFacility f) => (long)f.FacilityId == (long)structuralTargetResult.FacilityID);
					if (geoPhoenixFacility == null)
					{
						Debug.LogError(string.Format("Tactical returned facility found with id {0} which is not found in {1}", structuralTargetResult.FacilityID, this));
					}
					else
					{
						geoPhoenixFacility.ApplyStructuralTargetResult(structuralTargetResult);
					}
				}
			}
		}

		protected override void GenerateTacticalReward(TacMissionResult result, GeoFactionReward reward)
		{
			// Only a Defeated player state destroys the base; a win or any other state leaves it
			// standing, but ActiveMission is cleared in every case.
			if (result.GetResultByFacionDef(this.Site.GeoLevel.ViewerFaction.Def.PPFactionDef).State == TacFactionState.Defeated)
			{
				this.DestroyPhoenixBase();
			}
			this.Site.ActiveMission = null;
		}

		private void DestroyPhoenixBase()
		{
			// Reading GeoLevel from Site after DestroySite relies on the site still holding its
			// level reference once destroyed.
			this.Site.DestroySite();
			GeoLevelController geoLevel = this.Site.GeoLevel;
			// SDI rises only when the stored faction def resolves to the level's alien faction;
			// other factions destroy the base without that effect.
			if (geoLevel.GetFaction(this.AttackerFaction, false) == geoLevel.AlienFaction)
			{
				geoLevel.AlienFaction.SDI += geoLevel.AlienFaction.FactionDef.GetSDIPerDestroyedPhoenixBase_PerDifficulty(geoLevel);
			}
		}

		protected override PlayTacticalGameLevelResult PrepareTacticalGame(GeoSite site, GeoSquad squad)
		{
			GeoLevelController geoLevel = site.GeoLevel;
			TacMissionData tacMissionData = new TacMissionData
			{
				MissionType = this.MissionTypeDef,
				MissionParticipants = new List<TacMissionFactionData>(),
				UsePhoenixBaseLayout = true,
				PhoenixBaseLayout = this.PhoenixBase.Layout.GenerateTacticalLayoutData(true)
			};
			PhoenixBaseLayoutData phoenixBaseLayout = tacMissionData.PhoenixBaseLayout;
			// The rolled breaching points are scaled by the player's BreachPointModifier and
			// rounded, e.g. 3.4 × 1.5 = 5.1 gives 5; when the faction has no stat modifiers the
			// result falls back to 1.
			float rolledPoints = this.MissionTypeDef.BreachingPoints.RandomValue();
			float? breachPointModifier = geoLevel.ViewerFaction.FactionStatModifiers?.BreachPointModifier;
			float? breachingPoints = (breachPointModifier != null) ? new float?(rolledPoints * breachPointModifier.GetValueOrDefault()) : null;
			phoenixBaseLayout.BreachingPoints = Mathf.RoundToInt(breachingPoints ?? 1f);
			List<ActorDeployData> playerDeployData = (from p in squad.Units
			select p.CreateDeployData()).ToList<ActorDeployData>();
			tacMissionData.AddPlayer(geoLevel.ViewerFactionDef.PPFactionDef, playerDeployData);
			int deployment = this.GetDeployment();
			// Reinforcement points are a rolled fraction of the whole deployment, e.g. 100 × 0.3 =
			// 30, while GetEnemies receives the full deployment.
			int deploymentPoints = Mathf.RoundToInt(deployment * this.MissionTypeDef.ReinforcementsDeploymentPart.RandomValue());
			int reinforcementsTurn = this.MissionTypeDef.ReinforcementsTurns.RandomValue();
			IEnumerable<ActorDeployData> enemies = this.GetEnemies(deployment);
			tacMissionData.AddIntruders(this._enemyFaction, enemies, deployment, deploymentPoints, reinforcementsTurn);
			// The plot and the level both use the site's RandomSeed, so a given site yields the
			// same plot choice.
			MapPlotDef plotForMission = this.GetPlotForMission(tacMissionData, geoLevel.AvailablePlots, site.RandomSeed, null);
			LevelSceneBinding levelSceneBinding = this.PrepareLevel(tacMissionData, plotForMission, site.LocalTime.DateTime, site.RandomSeed, true);
			return new PlayTacticalGameLevelResult
			{
				LevelSceneBinding = levelSceneBinding
			};
		}

		private void Init(PPFactionDef enemyFaction)
		{
			this._enemyFaction = enemyFaction;
		}

		/// <summary>
		/// Gets the enemy faction's units for this deployment and passes them to IgnoreDeployment;
		/// alien units get weighted deploy data through DistributeActorDeploymentWeight, other
		/// factions one plain entry per unit.
		/// </summary>
		private IEnumerable<ActorDeployData> GetEnemies(int deployment)
		{
			GeoFaction geoFaction = this.Site.GeoLevel.GetFaction(this.AttackerFaction, false);
			List<GeoTacUnit> deploymentForMission = geoFaction.GetDeploymentForMission(this, deployment);
			this.IgnoreDeployment(deploymentForMission);
			if (geoFaction == this.Site.GeoLevel.AlienFaction)
			{
				return GeoAlienFaction.DistributeActorDeploymentWeight(deploymentForMission);
			}
			return (from p in deploymentForMission
			select p.CreateDeployData()).ToList<ActorDeployData>();
		}

		private int GetDeployment()
		{
			return this.CalculateDeployment();
		}

		/// <summary>
		/// Saved but not loaded back as a field; it returns through DeserializeCustomCreate.
		/// </summary>
		[SerializeMember(SerializeMode = SerializeMode.WriteOnly)]
		private PPFactionDef _enemyFaction;

		[SerializeMember]
		private List<GeoSite> _attackingSites;
	}
}
