/*
 * Sets up the objectives for a mission where player factions must kill one tagged actor and
 * resident factions try to wipe them out. SetupFactionObjectives first gives every player faction
 * a kill objective, then gives each of them a minimum-contribution reward objective, and finally
 * gives each resident faction a wipe-enemy objective.
 */
using System.Collections.Generic;
using Base;
using Base.Defs;
using Base.Serialization.General;
using Newtonsoft.Json;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(fileName = "AssassinateLeaderMissionTypeDef", menuName = "Defs/Levels/Missions/AssassinateLeaderMissionTypeDef")]
	public class AssassinateLeaderMissionTypeDef : TacMissionTypeDef
	{
		public override void SetupFactionObjectives(TacticalLevelController tacticalLevel)
		{
			List<TacticalFaction> playerFactions = TacMissionTypeDef.GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Player);
			foreach (TacticalFaction playerFaction in playerFactions)
			{
				// The target is found through KillTargetGameTag, and the objective is flagged as
				// both a victory and a defeat objective for the player faction.
				playerFaction.Objectives.Add(new KillActorFactionObjective(this.KillTargetObjective, this.KillTargetGameTag)
				{
					IsDefeatObjective = true,
					IsVictoryObjective = true
				});
			}
			foreach (TacticalFaction playerFaction in playerFactions)
			{
				TacMissionTypeDef.AddMinContributionObjective(playerFaction, this.BaseRewardObjective, -1);
			}
			foreach (TacticalFaction residentFaction in TacMissionTypeDef.GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Residents))
			{
				// Resident objectives carry no MissionObjectiveData, so they have no authored text
				// or rewards.
				residentFaction.Objectives.Add(new WipeEnemyFactionObjective
				{
					IsVictoryObjective = true,
					IsDefeatObjective = true
				});
			}
		}

		/// <summary>
		/// Passed together with KillTargetObjective into each player faction's
		/// KillActorFactionObjective.
		/// </summary>
		[Tooltip("Tag that is used to find which actor must be killed on the mission")]
		public GameTagDef KillTargetGameTag;

		public MissionObjectiveData KillTargetObjective;

		public MissionObjectiveData BaseRewardObjective;
	}
}
