/*
 * Marks a scene object as one deployment set for the listed mission types; the mission enables one
 * matching set per level and disables the rest. Editor validation logs an empty list or null
 * entries, and skips a null list.
 */
using Base;
using Base.Levels.SceneObjectIds;
using PhoenixPoint.Common.Levels.Missions;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Missions
{
	[DisallowMultipleComponent]
	public class TacMissionDeploymentSetActivator : MonoBehaviour, ISceneObjectIdTarget
	{
		private void OnValidate()
		{
			if (this.Missions == null)
			{
				return;
			}
			if (this.Missions.Length == 0)
			{
				Debug.LogError("TacMissionDeploymentSetActivator \"" + UnityUtil.GetFindPath(null, base.transform) + "\" has no missions set.", this);
			}
			foreach (TacMissionTypeDef tacMissionTypeDef in this.Missions)
			{
				if (tacMissionTypeDef == null)
				{
					Debug.LogError("TacMissionDeploymentSetActivator \"" + UnityUtil.GetFindPath(null, base.transform) + "\" has missing mission", this);
				}
			}
		}

		public TacMissionTypeDef[] Missions;
	}
}
