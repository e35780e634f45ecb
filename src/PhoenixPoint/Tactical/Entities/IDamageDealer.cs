/*
 * Source of damage that reports its payload, damage amount, maximum range and projectiles per
 * shot, along with its weapon and tactical actor.
 */
using PhoenixPoint.Tactical.Entities.Weapons;

namespace PhoenixPoint.Tactical.Entities {
   public interface IDamageDealer {
      
      DamagePayload GetDamagePayload();
      
      float GetDamage();
      
      float GetMaxRange();
      
      int GetProjectilesPerShot();
      
      Weapon TryGetWeapon();
      
      TacticalActor GetTacticalActor();
   }
}
