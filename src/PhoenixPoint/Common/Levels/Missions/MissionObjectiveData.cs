/*
 * Authored text and rewards for one mission objective, handed by mission type defs to the faction
 * objectives they create.
 */
using System;
using Base.UI;
using Newtonsoft.Json;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
	[Serializable]
	public class MissionObjectiveData
	{
		[Tooltip("Text to show at battle summary screen")]
		public LocalizedTextBind Summary;

		[Tooltip("Text to show at mission objective module")]
		public LocalizedTextBind Description;

		public int ExperienceReward;

		public int SkillPointsReward;
	}
}
