/*
 * Passes impact events by what the damage result shows: health lost, armour mitigating with no
 * health lost, armour mitigating while health is still lost, or armour damaged.
 */
using Base.Defs;
using Base.Eventus;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Eventus.Contexts;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Filters
{
  [CreateAssetMenu(fileName = "TacDamageReceivedEventFilterDef", menuName = "Defs/Events/Actor Damage Received Filter", order = 215)]
  [DontCreateDefaultDefInstance]
  public class TacDamageReceivedEventFilterDef : BaseEventFilterDef
  {
    public TacDamageReceivedEventFilterDef.DamageType AppliedDamageType;

    public override bool ShouldPlayEvent(BaseEventContext context)
    {
      // Hard cast: the context must be a TacImpactEventContext.
      var damageResult = ((TacImpactEventContext) context).DamageResult;
      switch (this.AppliedDamageType)
      {
        case DamageType.Health:
          return Utl.GreaterThan(damageResult.HealthDamage, 0.0f);
        case DamageType.ArmourMitigated:
          // E.g. HealthDamage 0 with ArmorMitigatedDamage 5 passes here, while HealthDamage 3 with
          // the same mitigation passes ArmourPierced instead.
          return Utl.GreaterThan(damageResult.ArmorMitigatedDamage, 0.0f) && Utl.Equals(damageResult.HealthDamage, 0.0f);
        case DamageType.ArmourPierced:
          return Utl.GreaterThan(damageResult.HealthDamage, 0.0f) && Utl.GreaterThan(damageResult.ArmorMitigatedDamage, 0.0f);
        case DamageType.ArmourShred:
          return Utl.GreaterThan(damageResult.ArmorDamage, 0.0f);
        default:
          // Damage types outside the enum never pass.
          return false;
      }
    }

    public enum DamageType
    {
      Health,
      ArmourMitigated,
      ArmourPierced,
      ArmourShred,
    }
  }
}
