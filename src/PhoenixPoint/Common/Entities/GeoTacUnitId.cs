using System;
using Base.Serialization.General;

namespace PhoenixPoint.Common.Entities
{
	/// <summary>
	/// Identifies a unit across geoscape and tactical. Ids handed out by the geoscape start at 1;
	/// None (0) marks a unit with no geoscape counterpart.
	/// </summary>
	[Serializable]
	[SerializeType(Embedded = true)]
	public struct GeoTacUnitId : IEquatable<GeoTacUnitId>
	{
		[SerializeMember]
		private int _id;

		public static readonly GeoTacUnitId None = new GeoTacUnitId(0);

		public GeoTacUnitId(int id)
		{
			_id = id;
		}

		public bool Equals(GeoTacUnitId other) => _id == other._id;

		public override bool Equals(object obj) => obj is GeoTacUnitId other && Equals(other);

		public override int GetHashCode() => _id;

		public static bool operator ==(GeoTacUnitId a, GeoTacUnitId b) => a.Equals(b);

		public static bool operator !=(GeoTacUnitId a, GeoTacUnitId b) => !a.Equals(b);

		/// <summary>
		/// Ids are handed out counting up from 1, so an id above 0 is a real one.
		/// </summary>
		public static bool operator >(GeoTacUnitId id, int value) => id._id > value;

		public static bool operator <(GeoTacUnitId id, int value) => id._id < value;

		public override string ToString() => _id.ToString();
	}
}
