/*
 * Marks a scene object that the mission enables only when its mission type is in Missions, and
 * otherwise disables it after taking its actors out of play. Editor validation logs an empty list
 * or null entries.
 */
using Base;
using PhoenixPoint.Common.Levels.Missions;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Missions
{
	[DisallowMultipleComponent]
	public class TacMissionObjectActivator : MonoBehaviour
	{
		private void OnValidate()
		{
			if (this.Missions == null)
			{
				return;
			}
			if (this.Missions.Length == 0)
			{
				Debug.LogError("TacMissionObjectActivator \"" + UnityUtil.GetFindPath(null, base.transform) + "\" has no missions set.", this);
			}
			foreach (TacMissionTypeDef tacMissionTypeDef in this.Missions)
			{
				if (tacMissionTypeDef == null)
				{
					Debug.LogError("TacMissionObjectActivator \"" + UnityUtil.GetFindPath(null, base.transform) + "\" has missing mission", this);
				}
			}
		}

		[Tooltip("Missions on which this object to be active.")]
		public TacMissionTypeDef[] Missions;
	}
}
