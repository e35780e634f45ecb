/*
 * Serializable outcome pairing a geoscape faction definition with a party diplomacy state.
 */
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;
using System;

namespace PhoenixPoint.Geoscape.Events {
   [Serializable()]
   public struct OutcomeMaxDiplomacyStateChange {
      
      public GeoFactionDef FacionDef;
      
      public PartyDiplomacyState State;
   }
}
