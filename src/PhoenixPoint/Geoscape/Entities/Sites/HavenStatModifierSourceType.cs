/*
 * Kinds of source that can modify a haven stat: zone, population or nearby haven.
 */
namespace PhoenixPoint.Geoscape.Entities.Sites {
   public enum HavenStatModifierSourceType {
      
      Zone,
      
      Population,
      
      NearbyHaven,
   }
}
