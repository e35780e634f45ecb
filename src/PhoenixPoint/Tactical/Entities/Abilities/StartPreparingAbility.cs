/*
 * A hurt-reaction ability that puts its actor into the preparing status during the action
 * animation. Activate queues StartPreparingCrt. If the actor already has a PreparingStatus, the
 * coroutine does nothing: no animation plays and no second status is added.
 */
using Base.Core;
using Base.Entities;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Statuses;
using System;
using System.Collections.Generic;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  public class StartPreparingAbility : TacticalHurtReactionAbility
  {
    public StartPreparingAbilityDef StartPreparingAbilityDef
    {
      get
      {
        return (StartPreparingAbilityDef) this.BaseDef;
      }
    }

    public override bool HasValidTargets
    {
      get
      {
        return true;
      }
    }

    public override void Activate(object parameter = null)
    {
      base.Activate(parameter);
      this.PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.StartPreparingCrt), parameter);
    }

    protected virtual IEnumerator<NextUpdate> StartPreparingCrt(PlayingAction action)
    {
      // The check stops a second PreparingStatus from being stacked.
      if (!this.TacticalActorBase.Status.HasStatus<PreparingStatus>())
      {
        yield return Timing.Call(this.DoActionAnimation(false));
        // The status is applied after the animation starts and before waiting for it to end.
        this.TacticalActorBase.Status.ApplyStatus<PreparingStatus>((StatusDef) this.StartPreparingAbilityDef.PreparingStatusDef, (object) null);
        yield return Timing.Call(this.WaitForActionAnimationEnd());
      }
    }
  }
}
