/*
 * Damage over time status with per-turn and full damage values, and methods to raise or lower its
 * level.
 */
namespace PhoenixPoint.Tactical.Entities.Statuses {
   public interface IDamageOverTimeStatus {
      float DamagePerTurn {
         get;
      }
      float FullDamageValue {
         get;
      }

      void AddDamageOverTimeLevel(float amount);

      void LowerDamageOverTimeLevel(float amount);
   }
}
