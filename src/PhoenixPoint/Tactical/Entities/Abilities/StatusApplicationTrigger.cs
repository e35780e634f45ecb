/*
 * Moments that can trigger applying a status, from AbilityAdded (0) to ProximityToActors (6).
 */
namespace PhoenixPoint.Tactical.Entities.Abilities {
   public enum StatusApplicationTrigger {
      
      AbilityAdded,
      
      StartTurn,
      
      EndTurn,
      
      ActivateAbility,
      
      ActorEnterPlay,
      
      ActorMovedAura,
      
      ProximityToActors,
   }
}
