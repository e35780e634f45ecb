using System;
using System.Collections.Generic;
using Base.Levels;
using Base.Utils;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.ActorDeployment;

namespace PhoenixPoint.Common.Levels.Missions
{
	/// <summary>
	/// Data to generate crates within tactical levels.
	/// </summary>
	[Serializable]
	public struct TacMissionCratesData
	{
		/// <summary>
		/// Defines the amount of crates to deploy based on squad deployment points.
		/// </summary>
		public RangeDataInt EquipmentCratesDeploymentPoints;
		/// <summary>
		/// List describing crates that should be placed on the tactical level upon start.
		/// </summary>
		public List<ActorDeployData> AdditionalEquipmentCratesDeployData;
	}
}
