/*
 * UI state exposing its selected geoscape character and a method to refresh it.
 */
using PhoenixPoint.Geoscape.Entities;

namespace PhoenixPoint.Geoscape.View.ViewStates {
   public interface IUIStateSelectedCharacter {
      
      GeoCharacter SelectedCharacter {
         get;
      }
      
      void RefresSelectedCharacter();
   }
}
