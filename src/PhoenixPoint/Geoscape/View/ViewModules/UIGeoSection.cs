/*
 * Geoscape UI sections; PhoenixBases is 0, so an unset section reads as PhoenixBases.
 */
namespace PhoenixPoint.Geoscape.View.ViewModules {
   public enum UIGeoSection {
      
      PhoenixBases,
      
      Geoscape,
      
      Roster,
      
      Manufacturing,
      
      Research,
      
      Diplomacy,
      
      Phoenixpedia,
   }
}
