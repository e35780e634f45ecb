/*
 * Roster allows single or multiple selection; SingleSelect is 0, the default.
 */
namespace PhoenixPoint.Geoscape.View.ViewModules {
   public enum RosterSelectionMode {
      
      SingleSelect,
      
      MultiSelect,
   }
}
