/*
 * Something that can take damage: it links to its actor and to a parent receiver, so receivers can
 * form a chain, exposes health and armor stats, an aim point and names, applies a damage result,
 * and gives a multiplier per damage type and source.
 */
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities {
   public interface IDamageReceiver {
      
      TacticalActorBase GetActor();
      
      IDamageReceiver GetParent();
      
      StatusStat GetHealth();
      
      StatusStat GetArmor();
      
      void ApplyDamage(DamageResult damageResult);
      
      DamageApplicationType GetApplicationType();
      
      Transform GetAimPoint();
      
      string GetSlotName();
      
      string GetDisplayName();
      
      float GetDamageMultiplierFor(DamageTypeBaseEffectDef damageType, object source);
   }
}
