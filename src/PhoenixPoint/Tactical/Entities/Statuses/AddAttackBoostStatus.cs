/*
 * Status that boosts an actor's attacks. While it is applied, the def's damage keyword pairs are
 * on the actor. On first application it also applies the def's extra statuses with the def as
 * their source. When NumberOfAttacks is above zero, it counts executed attack or damage abilities
 * and, at the limit, unapplies itself and the extra statuses it sourced.
 */
using System;
using PhoenixPoint.Tactical.Entities.Abilities;
using Base.Entities.Statuses;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
  [SerializeType(InheritCustomCreateFrom = typeof (TacStatus))]
  public class AddAttackBoostStatus : TacStatus
  {
    [SerializeMember]
    private int _attacksBoosted;

    public AddAttackBoostStatusDef AddAttackBoostStatusDef => this.BaseDef as AddAttackBoostStatusDef;

    /// <summary>
    /// A value of 0 or less means no limit, and the ability handler is never subscribed.
    /// </summary>
    private bool LimitedAttacks => this.AddAttackBoostStatusDef.NumberOfAttacks > 0;

    private void AbilityExecutedHandler(TacticalAbility ability)
    {
      // Only attack or damage-dealing abilities count. Example with NumberOfAttacks 2: the first
      // attack gives 1, which is below 2, so nothing happens; the second gives 2 and the boost
      // ends.
      if (!(ability is IAttackAbility) && !(ability is IDamageDealer) || this.AddAttackBoostStatusDef.NumberOfAttacks < 0)
        return;
      ++this._attacksBoosted;
      if (this._attacksBoosted < this.AddAttackBoostStatusDef.NumberOfAttacks)
        return;
      this.RequestUnapply(this.TacticalActor.Status);
      foreach (TacStatusDef additionalStatusesToApply in this.AddAttackBoostStatusDef.AdditionalStatusesToApply)
      {
        TacStatus status = this.TacticalActor.Status.GetStatus<TacStatus>((StatusDef) additionalStatusesToApply);
        // Only extra statuses whose source is this def are removed; the same status from another
        // source stays.
        if (status != null && (UnityEngine.Object) this.AddAttackBoostStatusDef == (UnityEngine.Object) (status.Source as AddAttackBoostStatusDef))
          status.RequestUnapply(this.TacticalActor.Status);
      }
    }

    public override void OnApply(StatusComponent statusComponent)
    {
      // Applied is read before base.OnApply changes it, so the extra statuses are added only on
      // first application. Keyword pairs are added on every call.
      bool applied = this.Applied;
      base.OnApply(statusComponent);
      if ((UnityEngine.Object) this.TacticalActor == (UnityEngine.Object) null)
      {
        this.RequestUnapply(statusComponent);
      }
      else
      {
        foreach (var damageKeywordPair in this.AddAttackBoostStatusDef.DamageKeywordPairs)
          this.TacticalActor.AddDamageKeywordPair(damageKeywordPair);
        if (!applied)
        {
          foreach (TacStatusDef statusToApply in this.AddAttackBoostStatusDef.AdditionalStatusesToApply)
            this.TacticalActor.Status.ApplyStatus((StatusDef) statusToApply, (object) this.AddAttackBoostStatusDef, (object) null);
        }
        if (!this.LimitedAttacks)
          return;
        // Unsubscribing first keeps a repeated OnApply from attaching the handler twice.
        this.TacticalActor.AbilityExecutedEvent -= new Action<TacticalAbility>(this.AbilityExecutedHandler);
        this.TacticalActor.AbilityExecutedEvent += new Action<TacticalAbility>(this.AbilityExecutedHandler);
      }
    }

    public override void OnUnapply()
    {
      base.OnUnapply();
      if ((UnityEngine.Object) this.TacticalActor == (UnityEngine.Object) null)
        return;
      foreach (var damageKeywordPair in this.AddAttackBoostStatusDef.DamageKeywordPairs)
        this.TacticalActor.RemoveDamageKeywordPair(damageKeywordPair);
      if (!this.LimitedAttacks)
        return;
      this.TacticalActor.AbilityExecutedEvent -= new Action<TacticalAbility>(this.AbilityExecutedHandler);
    }
  }
}
