/*
 * Base def for research rewards. Each subclass's Instantiate creates its matching ResearchReward.
 */
using System.Collections.Generic;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public abstract class ResearchRewardDef : BaseDef
	{
		[Tooltip("If left empty, it's valid for all factions")]
		public List<GeoFactionDef> ValidForFactions;

		/// <summary>
		/// Each concrete def returns a new reward object built around itself.
		/// </summary>
		public abstract ResearchReward Instantiate();
	}
}
