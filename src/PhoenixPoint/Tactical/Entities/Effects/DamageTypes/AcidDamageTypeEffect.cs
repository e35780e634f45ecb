/*
 * Narrows which hit receivers acid damage over time accepts: structural targets are always kept,
 * and any other receiver whose slot name is null or empty is discarded.
 */
using Base.Entities.Effects;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects.DamageTypes
{
    public class AcidDamageTypeEffect : DamageOverTimeDamageTypeEffect
    {
        protected override bool ShouldDiscardDamageReceiver(IDamageReceiver receiver)
        {
            if (receiver.GetActor() is StructuralTargets.StructuralTarget)
            {
                return false;
            }
            if (string.IsNullOrEmpty(receiver.GetSlotName()))
            {
                return true;
            }
            return false;
        }
    }
}
