/*
 * Configures HealthConditionStatus as a list of thresholds, each pairing a status with the health
 * ratio below which that status is applied.
 */
using System;
using Base.Entities.Statuses;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "HealthConditionStatusDef", menuName = "Defs/Statuses/HealthConditionStatus")]
	public class HealthConditionStatusDef : TacStatusDef
	{
		[Header("Health Condition Status")]
		public HealthConditionStatusThreshold[] Thresholds;
	}

	[Serializable]
	public class HealthConditionStatusThreshold
	{
		public StatusDef StatusDef;

		/// <summary>
		/// A health ratio at or above this value removes the paired status.
		/// </summary>
		[Range(0f, 1f)]
		public float HealthRatioThreshold = 0.25f;
	}
}
