/*
 * Serializable outcome describing a new character by level, class tag definition and sex; an unset
 * Sex is None.
 */
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Geoscape.Entities;
using System;

namespace PhoenixPoint.Geoscape.Events {
   [Serializable()]
   public struct OutcomeNewCharacter {
      
      public int Level;
      
      public ClassTagDef ClassTagDef;
      
      public GeoCharacterSex Sex;
   }
}
