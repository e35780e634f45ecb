/*
 * Stop reason flags; All is 15, the OR of 1, 2, 4 and 8.
 */
using System;

namespace PhoenixPoint.Tactical.Entities {
   [Flags()]
   public enum StopReason {
      
      None = 0,
      
      EnemySeen = 1,
      
      ActorSeen = 2,
      
      NavigationCanceled = 4,
      
      DestinationReached = 8,
      
      All = 15,
   }
}
