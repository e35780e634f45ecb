/*
 * Haven zone states, Building (0) through Repairing (3); Building is the default.
 */
namespace PhoenixPoint.Geoscape.Entities.Sites {
   public enum GeoHavenZoneState {
      
      Building,
      
      Functioning,
      
      Damaged,
      
      Repairing,
   }
}
