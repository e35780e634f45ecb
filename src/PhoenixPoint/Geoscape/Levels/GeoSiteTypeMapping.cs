/*
 * Maps a geoscape site type to a component set template; both fields carry SerializeMember, and
 * the struct is serialized embedded.
 */
using Base.Core;
using Base.Serialization;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using System;

namespace PhoenixPoint.Geoscape.Levels {
   [Serializable()]
   [SerializeType(Embedded = true)]
   public struct GeoSiteTypeMapping {
      
      [SerializeMember]
      public GeoSiteType Type;
      
      [SerializeMember]
      public ComponentSetDef Template;
   }
}
