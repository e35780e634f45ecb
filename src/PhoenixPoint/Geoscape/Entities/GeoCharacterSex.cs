/*
 * Character sex; None is 0, so it is the default of an unset value.
 */
namespace PhoenixPoint.Geoscape.Entities {
   public enum GeoCharacterSex {
      
      None,
      
      Female,
      
      Male,
   }
}
