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
		/// <summary>
		/// Players win or lose through destroying the key structures. Residents can only win by
		/// wiping out their enemies; they never lose through this objective.
		/// </summary>
		public override void SetupFactionObjectives(TacticalLevelController tacticalLevel)
		{
			List<TacticalFaction> factionsFromParticipants = TacMissionTypeDef.GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Player);
			List<TacticalFaction> factionsFromParticipants2 = TacMissionTypeDef.GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Residents);
			TacticalFaction factionFromParticipants = TacMissionTypeDef.GetFactionFromParticipants(tacticalLevel, TacMissionParticipant.Environment);
			foreach (TacticalFaction tacticalFaction in factionsFromParticipants)
			{
				tacticalFaction.Objectives.Add(new DestroyKeyStructuresObjective(tacticalLevel, this.DestroyKeyStructuresObjective, factionFromParticipants)
				{
					IsVictoryObjective = true,
					IsDefeatObjective = true
				});
				TacMissionTypeDef.AddMinContributionObjective(tacticalFaction, this.BaseRewardObjective, -1);
			}
			foreach (TacticalFaction tacticalFaction2 in factionsFromParticipants2)
			{
				tacticalFaction2.Objectives.Add(new WipeEnemyFactionObjective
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
