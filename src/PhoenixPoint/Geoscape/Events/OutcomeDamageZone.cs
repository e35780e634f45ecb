/*
 * Serializable outcome pairing a zone keyword string with an integer damage percentage.
 */
using System;

namespace PhoenixPoint.Geoscape.Events {
   [Serializable()]
   public struct OutcomeDamageZone {
      
      public string ZoneKeyword;
      
      public int DamagePercentage;
   }
}
