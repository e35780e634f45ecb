/*
 * Options for generating a random identity: a character sex and a custom-soldier flag.
 */
using PhoenixPoint.Geoscape.Entities;

namespace PhoenixPoint.Geoscape.Core {
   public struct RandomIdentityOptions {
      
      public GeoCharacterSex Sex;
      
      public bool UseCustomSoldiers;
   }
}
