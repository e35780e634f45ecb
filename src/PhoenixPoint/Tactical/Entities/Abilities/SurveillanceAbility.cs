/*
 * An ability that reveals detectable enemies to the user's faction. Activate adds one use this
 * turn to each of the actor's other SurveillanceAbility instances, then queues SurveillanceCrt.
 * The coroutine collects targets once, skipping cloaked actors. If any are found it raises the
 * optional detection event, plays the animation, and marks each target as located for the faction.
 * When the animation ends it applies the optional detection status to the user. With no targets,
 * it plays no animation and applies no status.
 */
using Base.Core;
using Base.Entities;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  public class SurveillanceAbility : TacticalAbility
  {
    public SurveillanceAbilityDef SurveillanceAbilityDef
    {
      get
      {
        return (SurveillanceAbilityDef) this.BaseDef;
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
      // Each other surveillance ability on the same actor gets its use count raised, so using one
      // also counts as a use of the rest.
      foreach (SurveillanceAbility filtered in this.TacticalActor.GetAbilitiesFiltered<SurveillanceAbility>())
      {
        if (filtered != this)
          ++filtered.UsesThisTurn;
      }
      this.PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.SurveillanceCrt), parameter);
    }

    private IEnumerator<NextUpdate> SurveillanceCrt(PlayingAction action)
    {
      // Targets are collected into an array so they are computed once and the same set is
      // revealed.
      TacticalAbilityTarget[] targets = this.GetTargets().ToArray<TacticalAbilityTarget>();
      if (targets.Any<TacticalAbilityTarget>())
      {
        if ((UnityEngine.Object) this.SurveillanceAbilityDef.EventOnDetection != (UnityEngine.Object) null)
          this.TacticalActor.GetComponent<TacActorEventusComponent>().RaiseEvent(this.SurveillanceAbilityDef.EventOnDetection, false);
        yield return Timing.Call(this.DoActionAnimation(false));
        foreach (TacticalAbilityTarget abilityTarget in targets)
          this.TacticalActorBase.TacticalFaction.Vision.IncrementKnownCounter(abilityTarget.Actor, KnownState.Located, 1, false);
        yield return Timing.Call(this.WaitForActionAnimationEnd());
        if ((bool) (UnityEngine.Object) this.SurveillanceAbilityDef.StatusOnDetection)
          this.TacticalActor.Status.ApplyStatus<TacStatus>((StatusDef) this.SurveillanceAbilityDef.StatusOnDetection, (object) null);
      }
    }

    protected override bool TargetFilterPredicate(
      TacticalTargetData targetData,
      TacticalActorBase sourceActor,
      Vector3 sourcePosition,
      TacticalActorBase targetActor,
      Vector3 targetPosition)
    {
      // Actors with the cloaked tag are excluded before the base filter runs.
      return !targetActor.HasGameTag(this.SurveillanceAbilityDef.CloakedTag) && base.TargetFilterPredicate(targetData, sourceActor, sourcePosition, targetActor, targetPosition);
    }
  }
}
