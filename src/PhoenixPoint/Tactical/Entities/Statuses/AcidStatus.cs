/*
 * Damage-over-time status bound to one damage receiver, named by slot. On first apply it records
 * the target's slot name. Each tick it finds the receiver again through the actor's body state,
 * deals damage, and unapplies when that receiver is gone or its health is near zero. A body part
 * leaving its slot also ends the status. A new acid status on a slot that already has one merges
 * its level into the existing status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
  [SerializeType(InheritCustomCreateFrom = typeof (TacEffectStatus))]
  public class AcidStatus : DamageOverTimeStatus
  {
    [SerializeMember]
    private string _targetSlotName;

    public AcidStatusDef AcidStatusDef => (AcidStatusDef) this.BaseDef;

    public AcidDamageEffect AcidDamageEffect => (AcidDamageEffect) this.Effect;

    /// <summary>
    /// The list always has exactly one entry, this status's slot.
    /// </summary>
    public override List<string> GetTargetSlotsNames() => new List<string>()
    {
      this._targetSlotName
    };

    public override void OnApply(StatusComponent statusComponent)
    {
      // The slot is taken only on the first application, so later OnApply calls keep the original
      // body part. The target is either a receiver itself or an EffectTarget wrapping one.
      if (!this.Applied)
      {
        if (this.Target is IDamageReceiver)
          this._targetSlotName = (this.Target as IDamageReceiver).GetSlotName();
        else
          this._targetSlotName = ((IDamageReceiver) ((EffectTarget) this.Target).Object).GetSlotName();
      }
      base.OnApply(statusComponent);
      if (this.TacticalActorBase.AddonsManager == null)
        return;
      // Listening for detaching addons lets the status end when its body part is removed; actors
      // without an AddonsManager never subscribe.
      this.TacticalActorBase.AddonsManager.AddonDetaching += new Addon.AddonEventHandler(this.OnBodyPartDetached);
    }

    public override void OnUnapply()
    {
      base.OnUnapply();
      if (this.TacticalActorBase.AddonsManager == null)
        return;
      this.TacticalActorBase.AddonsManager.AddonDetaching -= new Addon.AddonEventHandler(this.OnBodyPartDetached);
    }

    public override bool StackAndUnapplyIfExists(StatusComponent statusComponent, float levelValue)
    {
      // Slot names match without regard to case. On a match, this incoming status unapplies and
      // its level is added to the existing one, so a slot carries one acid status whose level
      // grows with each hit.
      AcidStatus acidStatus = Enumerable.FirstOrDefault<AcidStatus>(statusComponent.GetStatuses<AcidStatus>(), (Func<AcidStatus, bool>) (s => s._targetSlotName.Equals(this._targetSlotName, StringComparison.OrdinalIgnoreCase)));
      if (acidStatus == null)
        return false;
      this.RequestUnapply(statusComponent);
      acidStatus.AddDamageOverTimeLevel(levelValue);
      return true;
    }

    public override void ApplyEffect()
    {
      // Checked before damage so a part that is already gone is not hit, and again after so that
      // the tick which destroys the part also ends the status.
      if (this.UnapplyIfReceiverIsDisabled())
        return;
      base.ApplyEffect();
      this.UnapplyIfReceiverIsDisabled();
    }

    /// <summary>
    /// A TacticalActor resolves the receiver by slot name through its BodyState. Any other actor
    /// base is itself the receiver.
    /// </summary>
    private IDamageReceiver GetDamageReceiver() => this.TacStatusComponent.TacticalActorBase is TacticalActor targetActor ? (!string.IsNullOrEmpty(this._targetSlotName) ? (IDamageReceiver) targetActor.BodyState.GetSlot(this._targetSlotName) : (IDamageReceiver) null) : this.TacStatusComponent.TacticalActorBase;

    private bool UnapplyIfReceiverIsDisabled()
    {
      IDamageReceiver damageReceiver = this.GetDamageReceiver();
      // Unapplies when no receiver is found, or when the status is already applied and health is
      // below 1e-5. A not-yet-applied status with a dead receiver is kept.
      if (damageReceiver != null && ((double) damageReceiver.GetHealth() >= 1.0000000116860974E-05 || !this.Applied))
        return false;
      this.RequestUnapply(this.StatusComponent);
      return true;
    }

    /// <summary>
    /// Returns null when the receiver cannot be found. Otherwise it aims at the receiver's aim
    /// point and passes the accumulated damage to apply at once, with the def's damage type.
    /// </summary>
    public override EffectTarget GetEffectTarget()
    {
      IDamageReceiver damageReceiver = this.GetDamageReceiver();
      return damageReceiver == null ? (EffectTarget) null : new EffectTarget()
      {
        Object = (object) damageReceiver,
        Position = damageReceiver.GetAimPoint().position,
        Param = new DamageEffect.Params()
        {
          DamageAccum = this._damageAccum,
          ApplyImmediately = true,
          DamageTypeDef = this.AcidStatusDef.DamageTypeDef
        }
      };
    }

    private void OnBodyPartDetached(Addon addon)
    {
      // Only body-part items count, and their parent slot name must match exactly, with case; any
      // other detached addon is ignored.
      if (!(addon is TacticalItem tacticalItem) || !tacticalItem.IsBodyPart || tacticalItem.ParentItemSlot.GetSlotName() != this._targetSlotName)
        return;
      this.RequestUnapply(this.StatusComponent);
    }
  }
}
