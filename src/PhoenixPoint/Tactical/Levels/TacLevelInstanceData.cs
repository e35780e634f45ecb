using System;
using System.Collections.Generic;
using Base.Core;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Achievements;
using PhoenixPoint.Tactical.Levels.Missions;

namespace PhoenixPoint.Tactical.Levels
{
	/// <summary>
	/// What a saved battle needs to resume: each faction's data, whose turn it is, the mission,
	/// the achievement progress and the gameplay statistics.
	/// </summary>
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class TacLevelInstanceData : IInstanceData
	{
		public Type GetHolderComponentType()
		{
			return typeof(InstanceDataComponent);
		}

		public List<TacFactionData> Factions;

		public PPFactionDef CurrentFactionDef;

		public TacMission TacMission;

		public TacAchievementTrackerInstanceData AchievementData;

		public TacticalGameplayStatistics GameplayStatistics;
	}
}
