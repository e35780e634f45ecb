/*
 * Damageable kind: an actor or an object; Actor is the default.
 */
namespace PhoenixPoint.Tactical.Entities {
   public enum DamagebleType {
      
      Actor,
      
      Object,
   }
}
