/*
 * Sets the objectives for a mission where player factions destroy the environment faction's key
 * structures while resident factions fight them. Each player faction gets a destroy-structures
 * objective, then the reward objective. Each resident faction gets a wipe-enemy objective.
 */
using System;
using System.Collections.Generic;
using Base;
using Base.Defs;
using Base.Serialization.General;
using Newtonsoft.Json;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(fileName = "SabotageZoneMissionTypeDef", menuName = "Defs/Levels/Missions/SabotageZoneMissionTypeDef")]
	public class SabotageZoneMissionTypeDef : TacMissionTypeDef
	{
		public override void SetupFactionObjectives(TacticalLevelController tacticalLevel)
		{
			List<TacticalFaction> playerFactions = TacMissionTypeDef.GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Player);
			List<TacticalFaction> residentFactions = TacMissionTypeDef.GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Residents);
			TacticalFaction environmentFaction = TacMissionTypeDef.GetFactionFromParticipants(tacticalLevel, TacMissionParticipant.Environment);
			foreach (TacticalFaction playerFaction in playerFactions)
			{
				// The destroy objective is flagged as both victory and defeat for the player
				// faction, and it is given the environment faction to find its targets.
				playerFaction.Objectives.Add(new DestroyKeyStructuresObjective(tacticalLevel, this.DestroyKeyStructuresObjective, environmentFaction)
				{
					IsVictoryObjective = true,
					IsDefeatObjective = true
				});
				TacMissionTypeDef.AddMinContributionObjective(playerFaction, this.BaseRewardObjective, -1);
			}
			foreach (TacticalFaction residentFaction in residentFactions)
			{
				// Unlike the other mission types here, the resident objective is flagged only as a
				// victory objective, not as a defeat objective.
				residentFaction.Objectives.Add(new WipeEnemyFactionObjective
				{
					IsVictoryObjective = true
				});
			}
		}

		[Header("Objectives")]
		public MissionObjectiveData DestroyKeyStructuresObjective;

		public MissionObjectiveData BaseRewardObjective;
	}
}
