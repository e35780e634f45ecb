/*
 * Multiplier direction flags; All is -1, with every bit set, so it includes both Incoming and
 * Outgoing.
 */
using System;

namespace PhoenixPoint.Tactical.Entities {
   [Flags()]
   public enum DamageMultiplierType {
      
      Incoming = 1,
      
      Outgoing = 2,
      
      All = -1,
   }
}
