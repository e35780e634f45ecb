/*
 * Damage delivery shapes: melee, direct line, parabola, sphere or cone.
 */
namespace PhoenixPoint.Tactical.Entities {
   public enum DamageDeliveryType {
      
      Melee,
      
      DirectLine,
      
      Parabola,
      
      Sphere,
      
      Cone,
   }
}
