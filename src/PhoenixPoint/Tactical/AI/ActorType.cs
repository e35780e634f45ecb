/*
 * Actor kind flags; All is int.MaxValue, which contains every positive flag, e.g. All & Civilian
 * == Civilian.
 */
using System;

namespace PhoenixPoint.Tactical.AI {
   [Flags()]
   public enum ActorType {
      
      None = 0,
      
      Civilian = 1,
      
      Combatant = 2,
      
      KeyStructure = 4,
      
      ResourceCrate = 8,
      
      All = 2147483647,
   }
}
