/*
 * Sets the objectives for defending a Phoenix base and holds tuning values for reinforcements and
 * breaching points. Each player faction gets a wipe-enemy objective, a protect-key-structures
 * objective and the reward objective, in that order. Each intruder faction gets a plain wipe-enemy
 * objective.
 */
using System;
using System.Collections.Generic;
using Base;
using Base.Defs;
using Base.Serialization.General;
using Base.Utils;
using Newtonsoft.Json;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(fileName = "PhoenixBaseDefenseMissionTypeDef", menuName = "Defs/Levels/Missions/PhoenixBaseDefenseTypeDef")]
	public class PhoenixBaseDefenseMissionTypeDef : TacMissionTypeDef
	{
		public override void SetupFactionObjectives(TacticalLevelController tacticalLevel)
		{
			List<TacticalFaction> playerFactions = TacMissionTypeDef.GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Player);
			List<TacticalFaction> intruderFactions = TacMissionTypeDef.GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Intruder);
			TacticalFaction environmentFaction = TacMissionTypeDef.GetFactionFromParticipants(tacticalLevel, TacMissionParticipant.Environment);
			foreach (TacticalFaction playerFaction in playerFactions)
			{
				playerFaction.Objectives.Add(new WipeEnemyFactionObjective(this.KillAllEnemiesObjective)
				{
					IsVictoryObjective = true,
					IsDefeatObjective = true
				});
				// Here the protect objective is added for every player faction, with the
				// environment faction passed as found and no check for key structures.
				playerFaction.Objectives.Add(new ProtectKeyStructuresFactionObjective(tacticalLevel, this.ProtectStructuresObjective, environmentFaction));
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

		public AlienMutationClassDef[] DebugEnemies;

		[Tooltip("Objectives")]
		public MissionObjectiveData KillAllEnemiesObjective;

		public MissionObjectiveData ProtectStructuresObjective;

		public MissionObjectiveData BaseRewardObjective;

		/// <summary>
		/// Defaults to 0.5 to 0.7.
		/// </summary>
		public RangeData ReinforcementsDeploymentPart = new RangeData(0.5f, 0.7f);

		/// <summary>
		/// Defaults to 5 to 8.
		/// </summary>
		public RangeDataInt ReinforcementsTurns = new RangeDataInt(5, 8);

		[Tooltip("How many breaching points should be used on the map")]
		public RangeDataInt BreachingPoints = new RangeDataInt(2, 4);
	}
}
