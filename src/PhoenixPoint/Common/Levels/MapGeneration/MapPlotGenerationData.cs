using System;
using System.Collections.Generic;
using Base.Serialization.General;
using Base.Utils;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	/// <summary>
	/// The inputs of plot generation: the seed, the local time of day and the tags that pick
	/// parcel variants.
	/// </summary>
	[Serializable]
	[SerializeType(Embedded = true, SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class MapPlotGenerationData
	{
		public int RandomSeed;
		public UnityDateTime LocalTime;
		public List<string> Tags = new List<string>();

		/// <summary>
		/// One line for debug output, e.g. "Seed 42, Time 01/06/2008 - 14:00, Tags [Desert, Day]".
		/// </summary>
		public string Dump()
		{
			return $"Seed {RandomSeed}, Time {LocalTime?.DisplayDateTime}, Tags [{string.Join(", ", Tags)}]";
		}
	}
}
