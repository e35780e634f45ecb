/*
 * Serializable outcome holding a faction definition, a localized description and an event ID
 * string.
 */
using Base.UI;
using PhoenixPoint.Geoscape.Levels;
using System;

namespace PhoenixPoint.Geoscape.Events {
   [Serializable()]
   public struct OutcomeSetDiplomaticObjective {
      
      public GeoFactionDef WithFaction;
      
      public LocalizedTextBind Description;
      
      public string EventID;
   }
}
