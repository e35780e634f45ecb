/*
 * Moves a tactical actor along its navigation mesh and supplies the reachable positions used for
 * targeting. GetTargetsData flood-fills paths from the actor's position and stores the result in
 * the level's SituationCache, keyed by this ability, so later calls reuse that entry while it
 * exists. Activate snapshots those targets for SnapPointAndDistance, then plays Move: navigate,
 * choose an idle cover pose, show newly revealed actors, react to fire and optionally chain a
 * follow-up ability. GetTargetDataFor instead computes one path to an exact position.
 */
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Levels;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Mist;
using PhoenixPoint.Tactical.View;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  public class MoveAbility : TacticalAbility, IMoveAbility
  {
    /// <summary>
    /// Filled by Activate with the targets reachable at that moment; SnapPointAndDistance searches
    /// only this snapshot, so it has data only after Activate has run.
    /// </summary>
    private List<MoveAbilityTargetData> _lastExecutedMoveTargets;

    public MoveAbilityDef MoveAbilityDef => this.Def<MoveAbilityDef>();

    public override bool HasValidTargets => Enumerable.Any<MoveAbilityTargetData>(this.GetTargetsData());

    public float MaxMoveShootRange => this.TacticalActor.MaxMoveAndActRange;

    public float MaxMoveRange => this.TacticalActor.MaxMoveRange;

    public float MaxActionPointCost => MaxMoveRange;

    public float DistanceToAPFactor => this.TacticalActor.TacticalNav.DistanceToAPFactor;

    /// <summary>
    /// Identity: movement applies no scaling to the normalized zone range.
    /// </summary>
    public float GetNormalizedZoneRange(float inputNormalizedZoneRange)
    {
      return inputNormalizedZoneRange;
    }

    public override void Activate(object parameter)
    {
      // Taken first, while the actor is still at its start position and before the action is
      // played, so path lengths are measured from where the move begins.
      _lastExecutedMoveTargets = Enumerable.ToList<MoveAbilityTargetData>(this.GetTargetsData());
      base.Activate(parameter);
      PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.Move), parameter);
    }

    public bool SnapPointAndDistance(Vector3 pos, out Vector3 snapPos, out float distToSnapped)
    {
      // The position is grid-snapped in XZ and matched against the snapshot; the first entry
      // within tolerance wins and supplies both the stored position and its path length.
      Vector3 snappedPos = TacticalMap.SnapXZToGrid(pos);
      foreach (MoveAbilityTargetData targetData in this._lastExecutedMoveTargets)
      {
        Vector3 flatSnapped = Utl.SetY(snappedPos, 0.0f);
        Vector3 flatTarget = Utl.SetY(targetData.Position, 0.0f);
        // 0.04 is 0.2 squared, so a match needs the snapped point within 0.2 units horizontally
        // and, below, within 0.2 vertically. Example: snapped (3, 0, 5) against target (3.1, 0.15,
        // 5.1) gives 0.02 flat and 0.0225 vertical, so it matches.
        if ((flatSnapped - flatTarget).sqrMagnitude < 0.040000003f)
        {
          float heightDelta = snappedPos.y - targetData.Position.y;
          if (heightDelta * heightDelta < 0.040000003f)
          {
            distToSnapped = targetData.PathLength;
            snapPos = targetData.Position;
            return true;
          }
        }
      }
      // No match: both outputs are zeroed and false is returned.
      distToSnapped = 0.0f;
      snapPos = Vector3.zero;
      return false;
    }

    public override TacticalEventDef GetEventOnActivate(object parameter)
    {
      TacticalEventDef tacticalEventDef = this.TacticalAbilityDef.EventOnActivate;
      TacticalAbilityTarget at = parameter as TacticalAbilityTarget;
      MoveAbilityTargetData dataFor = this.GetTargetDataFor(at.PositionToApply);
      // A path longer than half the actor's MaxActionPoints swaps in the shared Dashing sound.
      // Example: MaxActionPoints 4 and PathLength 2.5 exceed 2, so Dashing plays; an out-of-range
      // position yields null data and keeps the default event.
      if (dataFor != null && (double) dataFor.PathLength > 0.5 * (double) this.TacticalActor.MaxActionPoints)
        tacticalEventDef = SharedData.GetSharedDataFromGame().SharedSoundEvents.Dashing;
      return tacticalEventDef;
    }

    protected override void OnPlayingActionEnd(PlayingAction action)
    {
      base.OnPlayingActionEnd(action);
      // Navigation is cancelled whenever the action ends so the actor does not keep moving after
      // Move stops; skipped if the actor is gone.
      if (!(this.TacticalActor != null))
        return;
      this.TacticalActor.TacticalNav.CancelNavigation();
    }

    protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
    {
      // Order matters: lacking a full action point is reported first, then the one-use-per-turn
      // limit, which applies only to AI-controlled actors, then the shared default checks.
      if ((double) this.TacticalActor.CharacterStats.ActionPoints < 1.0 && !filter.IsStateIgnored(AbilityDisabledState.NeedsMovementLeft))
        return AbilityDisabledState.NeedsMovementLeft;
      if (!filter.IsStateIgnored(AbilityDisabledState.NoMoreUsesThisTurn) && this.TacticalActor.IsControlledByAI && this.UsesThisTurn >= 1)
        return AbilityDisabledState.NoMoreUsesThisTurn;
      return this.GetDisabledStateDefaults(filter);
    }

    private IEnumerator<NextUpdate> Move(PlayingAction action)
    {
      TacticalAbilityTarget target = (TacticalAbilityTarget) action.Param;
      yield return Timing.Call(this.TacticalActor.TacticalNav.NavObstacleEnable(false));
      TacticalView levelView = this.TacticalActor.TacticalLevel.View;
      TacticalFaction viewerFaction = levelView.ViewerFaction;
      // Actors revealed before the move are recorded so that afterwards only those newly uncovered
      // by it are passed to ShowUncoveredActors.
      HashSet<TacticalActorBase> oldVisibleActors = new HashSet<TacticalActorBase>((IEnumerable<TacticalActorBase>) viewerFaction.Vision.GetKnownActors(KnownState.Revealed, FactionRelation.All));
      NavigationSettings navigationSettings = new NavigationSettings();
      navigationSettings.AccountForAnimationOffsets = true;
      navigationSettings.AccountForInplaceTurns = true;
      navigationSettings.TriggerOverwatch = true;
      this.TacticalActor.TacticalNav.Navigate(target.PositionToApply, navigationSettings);
      yield return Timing.Call(this.TacticalActor.TacticalNav.WaitUntilFinished());
      this.TacticalActor.IdleAbility.SetIdleParams(this.TacticalActor.TacticalPerception.GetBestIdleCoverPoseAt(target.PositionToApply, true));
      List<TacticalActorBase> uncoveredActors = Enumerable.ToList<TacticalActorBase>(Enumerable.Where<TacticalActorBase>((IEnumerable<TacticalActorBase>) viewerFaction.Vision.GetKnownActors(KnownState.Revealed, FactionRelation.All), (Func<TacticalActorBase, bool>) (ac => !oldVisibleActors.Contains(ac))));
      yield return Timing.Call(levelView.ShowUncoveredActors(uncoveredActors));
      // A move halted because an enemy came into view gives its use back and skips ability traits;
      // otherwise traits are applied here unless they were already applied on activation.
      if (this.TacticalActor.TacticalNav.StopReason == StopReason.EnemySeen)
      {
        this.UsesThisTurn = this.UsesThisTurn - 1;
      }
      else if (!this.ApplyTraitsOnActivate)
        ApplyAbilityTraits();
      FireStatus fireStatus = this.TacticalActor.Status.GetStatus<FireStatus>();
      bool isTouchingFire = this.TacticalActor.TacticalPerception.IsTouchingVoxel(TacticalVoxelType.Fire);
      // Fire status is added only when the actor ends touching a fire voxel and has no FireStatus
      // yet, so an existing fire is not applied twice.
      if (fireStatus == null & isTouchingFire)
        this.TacticalActor.Status.ApplyStatus((StatusDef) this.TacticalActor.TacticalLevel.VoxelMatrix.VoxelMatrixData.FireStatusDef);
      // A one-second pause follows AI moves that the viewer can see.
      if (this.TacticalActor.IsRevealedToViewer && this.TacticalActor.IsControlledByAI)
        yield return NextUpdate.Seconds(1f);
      // The follow-up runs only when the destination was actually reached, so an interrupted move
      // never chains into its follow-up.
      if (target.FollowupAbility != null && this.TacticalActor.TacticalNav.StopReason == StopReason.DestinationReached)
        yield return target.FollowupAbility.ExecuteAndWait(target.FollowupAbilityTarget);
    }

    private TacticalPathRequest CreatePathRequest()
    {
      return (TacticalPathRequest) this.TacticalActor.TacticalNav.CreatePathRequest();
    }

    public IEnumerable<MoveAbilityTargetData> GetTargetsData(TacticalPathRequest pathRequest = null)
    {
      // Only logged; execution continues and the cache is still read or filled.
      if (this.TacticalActor.HasExecutingAbility())
      {
        Debug.LogError((object) (this.GetType().Name + ".GetTargetsData() shouldn't be called while " + this.TacticalActor.name + " is executing abilities. This will invalidate the situation cache at wrong time."));
      }
      object cachedTargets;
      IEnumerable<MoveAbilityTargetData> targetsData;
      // The ability instance is the cache key, so each move ability keeps one entry per situation.
      if (!this.TacticalActor.TacticalLevel.SituationCache.Cache.TryGetValue((object)this, out cachedTargets))
      {
        // A caller-supplied request is used as given, including its MaxPathLength; only a
        // self-created request is capped to MaxMoveRange. The request is used only on a cache
        // miss.
        if (pathRequest == null)
        {
          pathRequest = this.CreatePathRequest();
          pathRequest.MaxPathLength = this.TacticalActor.MaxMoveRange;
        }
        targetsData = this.GetTargetsDataInternal(pathRequest);
        // The lazy sequence from GetTargetsDataInternal is wrapped by ToCached before it is
        // stored.
        targetsData = CachedEnumerableExtensions.ToCached(targetsData);
        this.TacticalActor.TacticalLevel.SituationCache.Cache.Add((object)this, (object)targetsData);
      }
      else
        targetsData = (IEnumerable<MoveAbilityTargetData>) cachedTargets;
      return targetsData;
    }

    /// <summary>
    /// An iterator: the path request is cleared and calculated only when the sequence is first
    /// enumerated, not when this method is called.
    /// </summary>
    private IEnumerable<MoveAbilityTargetData> GetTargetsDataInternal(TacticalPathRequest pathRequest)
    {
      pathRequest.Clear();
      pathRequest.NavigationSettings.NavMeshPostProcess = false;
      pathRequest.NavigationSettings.PathRequestPostProcess = false;
      pathRequest.Src = this.TacticalActor.Pos;
      // A NaN destination means no single end point; the flooded points gathered by Calculate are
      // read instead.
      pathRequest.Dst = Utl.Vector3NaN;
      pathRequest.Calculate();
      foreach (FloodedPoint floodedPoint in (IEnumerable<FloodedPoint>) pathRequest.FloodedPoints)
      {
        // Points closer than 0.5 or beyond MaxMoveRange are dropped. Example with MaxMoveRange 10:
        // distances 0.3 and 10.2 are skipped, 7 is kept.
        if ((double) floodedPoint.DistanceToStart >= 0.5 && (double) floodedPoint.DistanceToStart <= (double) this.TacticalActor.MaxMoveRange)
          yield return new MoveAbilityTargetData(floodedPoint.Point, floodedPoint.DistanceToStart);
      }
    }

    public MoveAbilityTargetData GetTargetDataFor(
      Vector3 position,
      bool ignoreMaxRange = false,
      TacticalPathRequest pathRequest = null)
    {
      // Cheap straight-line check before pathfinding: with MaxMoveRange 6, a point 8 units away
      // returns null without computing a path.
      if (!ignoreMaxRange && (double) (position - this.TacticalActor.Pos).sqrMagnitude > (double) this.MaxMoveRange * (double) this.MaxMoveRange)
        return (MoveAbilityTargetData) null;
      if (pathRequest == null)
        pathRequest = this.CreatePathRequest();
      pathRequest.Clear();
      pathRequest.Src = this.TacticalActor.Pos;
      pathRequest.Dst = position;
      pathRequest.Calculate();
      // Incomplete or empty paths mean the position cannot be reached.
      if (pathRequest.Status != PathStatus.Complete || pathRequest.Path.Count == 0)
        return (MoveAbilityTargetData) null;
      float validDelta = this.TacticalActor.TacticalNav.ValidPositionDelta();
      // The path must end within ValidPositionDelta of the requested point, otherwise it stopped
      // short of it.
      if ((Enumerable.Last<PathNode>((IEnumerable<PathNode>) pathRequest.Path).Position - position).sqrMagnitude >= validDelta * (double) validDelta)
        return (MoveAbilityTargetData) null;
      // Walked length is checked separately from straight distance: a point 5 away whose path is 7
      // long fails with MaxMoveRange 6. The requested position, not the path end, is returned.
      return ignoreMaxRange || (double) pathRequest.Length <= (double) this.MaxMoveRange ? new MoveAbilityTargetData(position, pathRequest.Length) : (MoveAbilityTargetData) null;
    }
  }
}
