/*
 * Status that hands an actor's turn to the faction AI. At turn start, or on apply when the def
 * asks for it, a coroutine waits for the map and all actors to settle. It then queues the actor in
 * the faction's ForcedAIActionsQueue so such actors act one at a time. Next it repeatedly asks the
 * faction to evaluate the best action and runs it until the actor can no longer act. The
 * _executedThisTurn flag makes a turn that starts after the loop has already run end at once, and
 * EndTurn clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
  [SerializeType(InheritCustomCreateFrom = typeof (TacStatus))]
  public class AIEvaluationStatus : TacStatus
  {
    [SerializeMember]
    private bool _executedThisTurn;

    public AIEvaluationStatusDef AIEvaluationStatusDef => (AIEvaluationStatusDef) this.BaseDef;

    public override void StartTurn()
    {
      // Once the loop has already finished, the turn is ended at once and base.StartTurn is not
      // called on this path.
      if (this._executedThisTurn)
      {
        TacticalAbility ability = (TacticalAbility) this.TacticalActor.GetAbility<EndTurnAbility>();
        this.TacticalActor.Timing.Start(ability.Execute(), (System.Func<IUpdateable, System.Exception, UpdateableExceptionAction>) null);
      }
      else
      {
        base.StartTurn();
        this.TacticalActor.Timing.Start(this.ExecuteAiActions(), (System.Func<IUpdateable, System.Exception, UpdateableExceptionAction>) null);
      }
    }

    public override void EndTurn()
    {
      base.EndTurn();
      if (!this._executedThisTurn)
        return;
      this._executedThisTurn = false;
    }

    /// <summary>
    /// The coroutine behind both StartTurn and OnApply; each wait yields one frame at a time until
    /// its condition clears.
    /// </summary>
    private IEnumerator<NextUpdate> ExecuteAiActions()
    {
      TacticalMap map = this.TacticalActor.Map;
      while (map.IsMapUpdateInProgress)
        yield return NextUpdate.NextFrame;
      UnityEngine.Debug.Log((object) ("[EVALUATE AI ACTOR] " + this.TacticalActor.name + ". " + this.AIEvaluationStatusDef.name + " started executing"), (UnityEngine.Object) this.TacticalActor);
      this.ShouldForceViewInWaitingState = true;
      // The queue is first-in first-out. An actor waits here until it is at the head, and it
      // leaves only by the Dequeue at the end, which lets the next queued actor proceed.
      this.TacticalActor.TacticalFaction.ForcedAIActionsQueue.Enqueue(this.TacticalActor);
      while ((UnityEngine.Object) this.TacticalActor.TacticalFaction.ForcedAIActionsQueue.Peek() != (UnityEngine.Object) this.TacticalActor)
        yield return NextUpdate.NextFrame;
      IEnumerable<TacticalActor> actors = map.GetActors<TacticalActor>();
      // No action starts while any actor on the map is still turning to face or running an
      // ability.
      while (actors.Any<TacticalActor>((Func<TacticalActor, bool>) (a => a.TacticalNav.IsExecutingFacing || a.HasExecutingAbility())))
        yield return NextUpdate.NextFrame;
      while ((bool) TacticalLevel.AnyTerrainMovingInYuggothMission)
        yield return NextUpdate.NextFrame;
      // The map update is checked a second time because the waits above can span frames in which a
      // new update begins.
      while (map.IsMapUpdateInProgress)
        yield return NextUpdate.NextFrame;
      // Each pass waits for this actor's own ability to finish, evaluates, then runs the chosen
      // action. The loop ends once the actor is inactive or CanAct is false.
      while (this.TacticalActor.IsActive && this.TacticalActor.CanAct())
      {
        while (this.TacticalActor.HasExecutingAbility())
          yield return NextUpdate.NextFrame;
        yield return this.TacticalActor.Timing.Call(this.TacticalActor.TacticalFaction.EvaluateAiActionsAsync(this.TacticalActor), (System.Func<IUpdateable, System.Exception, UpdateableExceptionAction>) null);
        // The faction stores the result of the evaluation just awaited; null means it found no
        // action to take.
        Base.AI.AIScoredTarget evaluationResult = this.TacticalActor.TacticalFaction.AIEvaluationResult;
        if (evaluationResult != null)
        {
          UnityEngine.Debug.Log((object) ("[EXECUTE AI ACTION] '" + this.TacticalActor.name + "': " + evaluationResult.Action.ActionDef.name));
          yield return this.TacticalActor.Timing.Call(evaluationResult.Action.Execute(evaluationResult), (System.Func<IUpdateable, System.Exception, UpdateableExceptionAction>) null);
        }
        else
        {
          // With nothing worth doing, the actor ends its turn instead of evaluating again.
          EndTurnAbility ability = this.TacticalActor.GetAbility<EndTurnAbility>();
          yield return this.TacticalActor.Timing.Call(ability.Execute(), (System.Func<IUpdateable, System.Exception, UpdateableExceptionAction>) null);
        }
      }
      // The queue slot and the waiting view are released only after the last action has fully
      // finished.
      while (this.TacticalActor.HasExecutingAbility())
        yield return NextUpdate.NextFrame;
      this.TacticalActor.TacticalFaction.ForcedAIActionsQueue.Dequeue();
      this.ShouldForceViewInWaitingState = false;
      this._executedThisTurn = true;
    }

    public override void OnUnapply()
    {
      base.OnUnapply();
      // Clears the forced waiting view, which a loop still running at unapply time would otherwise
      // leave set.
      this.ShouldForceViewInWaitingState = false;
    }

    public override void OnApply(StatusComponent statusComponent)
    {
      base.OnApply(statusComponent);
      // Without this flag the loop runs only from StartTurn; with it the actor also acts as soon
      // as the status lands.
      if (!this.AIEvaluationStatusDef.ExecuteActionsOnApply)
        return;
      this.TacticalActor.Timing.Start(this.ExecuteAiActions(), (System.Func<IUpdateable, System.Exception, UpdateableExceptionAction>) null);
    }
  }
}
