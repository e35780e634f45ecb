/*
 * Serializable relation shared between two tactical faction definitions.
 */
using PhoenixPoint.Common.Core;
using System;

namespace PhoenixPoint.Tactical.Levels {
   [Serializable()]
   public struct MutualFactionRelations {
      public TacticalFactionDef FirstFaction;
      
      public TacticalFactionDef SecondFaction;
      
      public FactionRelation MutualRelation;
   }
}
