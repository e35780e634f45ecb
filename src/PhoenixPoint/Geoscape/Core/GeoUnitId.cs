using System;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;

namespace PhoenixPoint.Geoscape.Core
{
    /// <summary>
    /// Identifies a geoscape unit, such as a haven leader, also as its key in diplomacy. The level
    /// hands them out in order from 1.
    /// </summary>
    [SerializeType(Embedded = true)]
    public struct GeoUnitId : IEquatable<GeoUnitId>, IDiplomaticPartyKey
    {
        [SerializeMember]
        private int _id;

        public GeoUnitId(int id)
        {
            _id = id;
        }

        public bool Equals(GeoUnitId other) => _id == other._id;

        public override bool Equals(object obj) => obj is GeoUnitId other && Equals(other);

        public override int GetHashCode() => _id;

        public static bool operator ==(GeoUnitId a, GeoUnitId b) => a.Equals(b);

        public static bool operator !=(GeoUnitId a, GeoUnitId b) => !a.Equals(b);

        public override string ToString() => _id.ToString();
    }
}
