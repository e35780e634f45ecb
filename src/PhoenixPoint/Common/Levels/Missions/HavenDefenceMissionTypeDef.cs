/*
 * Builds the objectives for defending a haven and holds tuning values for civilians, geoscape
 * damage and objective weights. SetupFactionObjectives gives each player faction objectives in
 * this order: wipe-enemy; protect-civilians, only if a resident faction exists and civilian-tagged
 * actors are present; protect-structures, only if an environment faction has key structures; and
 * the reward objective. Each intruder faction gets a plain wipe-enemy objective. The remaining
 * fields are not read in this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Defs;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using Newtonsoft.Json;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(fileName = "HavenDefenceMissionTypeDef", menuName = "Defs/Levels/Missions/HavenDefenceMissionTypeDef")]
	public class HavenDefenceMissionTypeDef : TacMissionTypeDef
	{
		public override void SetupFactionObjectives(TacticalLevelController tacticalLevel)
		{
			List<TacticalFaction> playerFactions = TacMissionTypeDef.GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Player);
			List<TacticalFaction> intruderFactions = TacMissionTypeDef.GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Intruder);
			// Residents and environment are looked up as single factions. Either may be null, and
			// both are checked before use.
			TacticalFaction residentFaction = TacMissionTypeDef.GetFactionFromParticipants(tacticalLevel, TacMissionParticipant.Residents);
			TacticalFaction environmentFaction = TacMissionTypeDef.GetFactionFromParticipants(tacticalLevel, TacMissionParticipant.Environment);
			foreach (TacticalFaction playerFaction in playerFactions)
			{
				playerFaction.Objectives.Add(new WipeEnemyFactionObjective(this.DefeatEnemiesObjective)
				{
					IsVictoryObjective = true,
					IsDefeatObjective = true
				});
				// The same shared civilian tag drives both the presence check and the protect
				// objective.
				ClassTagDef civilianTag = CommonHelpers.GetSharedGameTags().CivilianTag;
				// A map without civilian-tagged actors gets no protect-civilians objective, even
				// when a resident faction exists.
				if (residentFaction != null && ProtectActorFactionObjective.GetObjectiveActors(tacticalLevel, civilianTag).Any<TacticalActorBase>())
				{
					playerFaction.Objectives.Add(new ProtectActorFactionObjective(tacticalLevel, this.SaveCiviliansObjective, residentFaction, civilianTag));
				}
				// Likewise, protect-structures is added only when the environment faction has at
				// least one key structure.
				if (environmentFaction != null && ProtectKeyStructuresFactionObjective.GetKeyStructures(environmentFaction).Any<StructuralTarget>())
				{
					playerFaction.Objectives.Add(new ProtectKeyStructuresFactionObjective(tacticalLevel, this.SaveStructuresObjective, environmentFaction));
				}
				// The reward objective is added last, after the optional objectives.
				TacMissionTypeDef.AddMinContributionObjective(playerFaction, this.BaseRewardObjective, -1);
			}
			foreach (TacticalFaction intruderFaction in intruderFactions)
			{
				// Intruder objectives carry no MissionObjectiveData.
				intruderFaction.Objectives.Add(new WipeEnemyFactionObjective
				{
					IsVictoryObjective = true,
					IsDefeatObjective = true
				});
			}
		}

		public TacCharacterDef CivilianCharacterDef;

		public ActorDeploymentTagDef CivilainDeploymentTagDef;

		public MissionTagDef CilivianMissionTag;

		[Header("Civilians")]
		public RangeDataInt CiviliansToDeplopy = new RangeDataInt(8, 12);

		[Header("Geoscape")]
		public float DeploymentDamageScale = 0.1f;

		[Tooltip("How much of the deployment damage is applied to haven's civilians")]
		public float CiviliansCasualtiesScale = 0.25f;

		[Tooltip("Base for amount of damage zone will take each hour")]
		public int BattleZoneDamageRage = 200;

		[Tooltip("Minimal amount of deployment to be used as initial deployment. If total deployment is below this value, all deployment will be used on the first turn.")]
		public int MinimalEnemyDeployment = 300;

		[Tooltip("Minimal amount of deployment that enemy attacker must have for tactical mission be available.")]
		public int MinimalMissionDeployment = 100;

		[Header("Objectives")]
		public MissionObjectiveData DefeatEnemiesObjective;

		public MissionObjectiveData SaveStructuresObjective;

		public MissionObjectiveData SaveCiviliansObjective;

		public MissionObjectiveData BaseRewardObjective;

		/// <summary>
		/// Both weights default to 1, which gives the two objectives equal weight.
		/// </summary>
		[Tooltip("Weight for when picking of what haven defense's main objective should be. This will affect selected plot.")]
		public float SaveStructuresObjectiveWeight = 1f;

		[Tooltip("Weight for when picking of what haven defense's main objective should be. This will affect selected plot.")]
		public float SaveCiviliansObjectiveWeight = 1f;
	}
}
