/*
 * Returns the damage effect def of the status def when that status def is a TacEffectStatusDef,
 * and null otherwise; TacStatusEffect uses it for simulated hits.
 */
using Base.Entities.Effects;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
  [CreateAssetMenu(fileName = "TacStatusEffectDef", menuName = "Defs/Effects/TacStatusEffect")]
  public class TacStatusEffectDef : StatusEffectDef
  {
    public virtual DamageEffectDef GetDamageEffectDef() => (this.StatusDef as TacEffectStatusDef)?.GetDamageEffectDef();
  }
}
