/*
 * Serializable pair of a tactical faction definition and its control type.
 */
using System;

namespace PhoenixPoint.Tactical.Levels {
   [Serializable()]
   public struct TacticalFactionInitialData {
      
      public TacticalFactionDef Faction;
      
      public FactionControlType ControlType;
   }
}
