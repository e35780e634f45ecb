/*
 * Roster filters: soldiers, vehicles, aliens or deployment; Soldiers is the default.
 */
namespace PhoenixPoint.Geoscape.View.ViewControllers.Roster {
   public enum GeoRosterFilterMode {
      
      Soldiers,
      
      Vehicles,
      
      Aliens,
      
      Deployment,
   }
}
