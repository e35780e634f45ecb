/*
 * Status origin: the ability, the ability's source or the actor.
 */
namespace PhoenixPoint.Tactical.Entities.Abilities {
   public enum StatusSource {
      
      Ability,
      
      AbilitySource,
      
      Actor,
   }
}
