/*
 * Damage multiplier that states its direction, which damage types it affects, and a factor for a
 * given source and receiver.
 */
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;

namespace PhoenixPoint.Tactical.Entities {
   public interface IDamageMultiplier {
      DamageMultiplierType MultiplierType {
         get;
      }
      
      bool AffectsDamageType(DamageTypeBaseEffectDef damageType);
      
      float GetMultiplier(object source, IDamageReceiver target);
   }
}
