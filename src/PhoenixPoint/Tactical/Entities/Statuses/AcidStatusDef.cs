/*
 * Def for AcidStatus; validation checks that its effect def is an acid damage effect def.
 */
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
  [SerializeType(InheritCustomCreateFrom = typeof (TacEffectStatusDef))]
  [CreateAssetMenu(fileName = "AcidStatusDef", menuName = "Defs/Statuses/AcidStatus")]
  public class AcidStatusDef : DamageOverTimeStatusDef
  {
    public override void ValidateObject()
    {
      base.ValidateObject();
      // AcidStatus casts its Effect to AcidDamageEffect, so any other effect def type is reported
      // as an error in the editor.
      if (!(this.EffectDef is AcidDamageEffectDef))
        UnityEngine.Debug.LogError((object) string.Format("{0} requires a {1} set as its for EffectDef!", (object) this, (object) typeof (AcidDamageEffectDef)), (UnityEngine.Object) this);
    }
  }
}
