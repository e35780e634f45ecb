/*
 * Serializable encounter flavor kinds; Treasure is 0 and the default.
 */
using System;

namespace PhoenixPoint.Geoscape.UI {
   [Serializable()]
   public enum EncounterFlavorType {
      
      Treasure,
      
      Crisis,
      
      Debate,
      
      Generic,
      
      Specific,
   }
}
