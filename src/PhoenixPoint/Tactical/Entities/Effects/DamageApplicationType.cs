/*
 * Damage applies to an actor, a body part or an object.
 */
namespace PhoenixPoint.Tactical.Entities.Effects {
   public enum DamageApplicationType {
      
      Actor,
      
      BodyPart,
      
      Object,
   }
}
