using Base;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.MapGeneration;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases
{
	/// <summary>
	/// Layout definition used when creating the layout of a <see cref="T:PhoenixPoint.Geoscape.Entities.Sites.GeoPhoenixBase" />.
	/// </summary>
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
	public class GeoPhoenixBaseLayoutDef : BaseDef
	{
		public Vector2Int Dimensions;

		public PhoenixFacilityDef[] Corridors;

		public PhoenixFacilityDef EntranceFacilityDef;

		public MapParcelDef EmptySlotParcelDef;

		public MapParcelDef EmptyLowerSlotParcelDef;

		public MapParcelDef BorderSlotParcelDef;

		/// <summary>
		/// Counts rings of extra tiles added around the layout, not single tiles.
		/// </summary>
		[Tooltip("Layers of exta fakes around the base layout for tactical. This is how many extra layers to have.")]
		public int TacticalBoderFakesSize = 2;

		/// <summary>
		/// First corridor used in this base layout.
		/// </summary>
		public PhoenixFacilityDef DefaultCorridorDef
		{
			get
			{
				// Requires at least one entry in Corridors; an empty array throws
				// IndexOutOfRangeException, and a null array throws NullReferenceException.
				return this.Corridors[0];
			}
		}
	}
}
