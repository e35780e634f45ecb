/*
 * Serializable reward data pairing a geoscape faction with a party diplomacy state.
 */
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;
using System;

namespace PhoenixPoint.Geoscape.Core {
   [Serializable()]
   public struct RewardMaxDiplomacyStateChange {
      
      public GeoFaction Faction;
      
      public PartyDiplomacyState State;
   }
}
