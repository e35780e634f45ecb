/*
 * Additional effect target: the actor itself or the shot target.
 */
namespace PhoenixPoint.Tactical.Entities.Abilities {
   public enum AdditionalEffectTarget {
      
      Self,
      
      ShootTarget,
   }
}
