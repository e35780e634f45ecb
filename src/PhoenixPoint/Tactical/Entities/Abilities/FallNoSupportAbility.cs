/*
 * Makes an actor that has lost floor support drop to a nearby floor point and take damage in
 * proportion to the height fallen. The ability stays disabled while the actor is navigating, is
 * mounted, or perception reports floor under it. Once activated, FallToFreePosition gathers the
 * positions already claimed, both from the action parameter and from other actors whose fall is
 * executing, then FindFallPosition searches floor hits inside a downward cone set by
 * MaxFallSlopeDegrees, nearest first. The actor navigates along a two-point override path at no
 * action-point cost, then damage is applied and FallDestination is reset to NaN so other fallers
 * no longer avoid that point.
 */
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Effects;
using Base.Levels;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Base.UI;
using PPCore = PhoenixPoint.Common.Core;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Utils;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  /// <summary>
  /// Class defining runtime for FallNoSupportAbility.
  /// </summary>
  public class FallNoSupportAbility : TacticalAbility
  {
    /// <summary>
    /// Built in Init, so Init must run before FindFallPosition; it is a single-result
    /// floor-and-wall cast used to test whether anything lies on the line from the actor to a
    /// candidate landing point.
    /// </summary>
    private PhysicsCast _wallAndFloorCast;

    /// <summary>
    /// Gets the definition for this ability.
    /// </summary>
    public FallNoSupportAbilityDef FallNoSupportAbilityDef
    {
      get { return this.Def<FallNoSupportAbilityDef>(); }
    }

    public float MaxFallSlopeDegrees
    {
      get { return FallNoSupportAbilityDef.MaxFallSlopeDegrees; }
    }

    public float FallDamagePerUnitHeight
    {
      get { return FallNoSupportAbilityDef.FallDamagePerUnitHeight; }
    }

    /// <summary>
    /// Set as soon as a landing point is chosen and reset to NaN after damage; while this ability
    /// executes, other actors' falls add it to their occupied positions so two fallers avoid
    /// landing on the same point.
    /// </summary>
    public Vector3 FallDestination { get; protected set; }

    public TacticalMap Map
    {
      get { return TacticalActor.Map; }
    }

    public TacticalPerception TacticalPerception
    {
      get { return TacticalActor.TacticalPerception; }
    }

    public TacticalNavigationComponent TacticalNav
    {
      get { return TacticalActor.TacticalNav; }
    }

    /// <summary>
    /// This type of ability always has valid targets.
    /// </summary>
    public override bool HasValidTargets
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Reports CharacterHasFloorSupport unless the filter ignores that state; a navigating actor is
    /// treated as supported, so a fall cannot start in the middle of a move.
    /// </summary>
    protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
    {
      if (!filter.IsStateIgnored(AbilityDisabledState.CharacterHasFloorSupport) 
          && (TacticalNav.IsNavigating || HasFloorSupport()))
        return AbilityDisabledState.CharacterHasFloorSupport;

      return GetDisabledStateDefaults(filter);
    }

    public override void Init(BaseDef def, DefRepository repo)
    {
      base.Init(def, repo);
      _wallAndFloorCast = new PhysicsCast
      {
        LayerMask = (int)UnityLayers.FloorWallsAll,
        SingleResult = true
      };
    }


    /// <summary>
    /// Activates the ability with given target parameter context.
    /// </summary>
    /// <param name="parameter">optional parameters</param>
    public override void Activate(object parameter = null)
    {
      base.Activate(parameter);
      PlayAction(FallToFreePosition, parameter);
    }

    private bool HasFloorSupport()
    {
      // A mounted actor counts as supported whatever lies under it.
      return TacticalActor.IsMounted || TacticalPerception.HasFloorSupportAt(TacticalActor.Pos);
    }

    public void FindFallPosition(List<Vector3> occupiedPositions, out Vector3 fallPosition,
      out bool positionIsFree)
    {
      // The search radius is the height above the map bottom times the tangent of the slope: at 6
      // units up with 30 degrees, 6 * 0.577 gives about 3.46 units.
      var bottomLevelY = Map.Bounds.min.y;
      var searchRadius =
        (TacticalActor.Pos.y - bottomLevelY) * Mathf.Tan(MaxFallSlopeDegrees * Mathf.Deg2Rad);

      // Candidates are ordered by squared distance from the actor, so the first accepted one is
      // the closest.
      var fallRadius = TacticalMap.GetPositionsInRange(TacticalActor.Pos, 0, searchRadius)
        .OrderBy(pos => (pos - TacticalActor.Pos).sqrMagnitude);

      // A hit is accepted only if the direction from the actor to it lies within the slope of
      // straight down; for 30 degrees the dot product must be at least 0.866.
      var minCos = Mathf.Cos(MaxFallSlopeDegrees * Mathf.Deg2Rad);
      Func<CastResult, bool> hitTestPredicate = res =>
      {
        // Hits within 0.1 of an occupied position are rejected, even when the angle would pass.
        if (occupiedPositions != null &&
            occupiedPositions.Any(p =>
              Base.Utils.Maths.Utl.Equals(p, res.Point, 0.1F)))
          return false;
        var dot = Vector3.Dot((res.Point - TacticalActor.Pos).normalized, Vector3.down);
        return dot >= minCos;
      };

      // NaN marks that no floor hit has been found yet.
      fallPosition = Base.Utils.Maths.Utl.Vector3NaN;
      positionIsFree = false;
      foreach (var pos in fallRadius)
      {
        var hitResult = Map.CastFirstFloorAt(pos, TacticalActor.TacticalNav.WalkableLayers, hitTestPredicate);
        if (!hitResult.IsValid)
          continue;

        // The first valid hit is kept as a fallback even if nobody can stand there, in which case
        // positionIsFree stays false.
        if (Base.Utils.Maths.Utl.IsNaN(fallPosition))
          fallPosition = hitResult.Point;

        if (TacticalPerception.CanStandAt(hitResult.Point))
        {
          // If the cast from the actor stops more than 0.05 away from the candidate, a wall or
          // floor lies in between and the candidate is skipped.
          _wallAndFloorCast.SetLine(TacticalActor.Pos, hitResult.Point);
          if (_wallAndFloorCast.Cast())
          {
            if (!Base.Utils.Maths.Utl.Equals(_wallAndFloorCast.Results[0].Point, hitResult.Point, 0.05F))
            {
              continue;
            }
          }
          fallPosition = hitResult.Point;
          positionIsFree = true;
          break;
        }
      }

      // With no hit at all, the actor drops straight down to the bottom of the map bounds.
      if (Base.Utils.Maths.Utl.IsNaN(fallPosition))
        fallPosition = new Vector3(TacticalActor.Pos.x, bottomLevelY, TacticalActor.Pos.z);
    }

    private IEnumerator<NextUpdate> FallToFreePosition(PlayingAction action)
    {
      // Any timing scale that this actor applied to itself is removed before the fall plays.
      var trgBehaviourPriority = TacticalActor.TimingScale;
      if (trgBehaviourPriority.ScaleApplications.Any((sa => sa.Source is TacticalActor ta && ta == TacticalActor)))
        trgBehaviourPriority.RemoveScale(TacticalActor);

      TacticalNav.NavObstacle.SetEnabled(false);
      TacticalActor.AimEnable(false);

      // A list passed as the parameter is extended in place, so the caller sees other fallers'
      // destinations and, on a standable landing, this one's as well.
      var occupiedPositions = (action.Param as List<Vector3>) ?? new List<Vector3>();
      var falling = Map.GetActors<TacticalActor>()
        .Select(actor => new {actor, fallAbility = actor.GetAbility<FallNoSupportAbility>()})
        .Where(a => (a.fallAbility?.IsExecuting ?? false) && !Base.Utils.Maths.Utl.IsNaN(a.fallAbility.FallDestination))
        .Select(a => a.fallAbility.FallDestination);

      occupiedPositions.AddRange(falling);
      
      // FallDestination is published before navigation starts, so falls that begin while this one
      // runs will avoid it.
      FindFallPosition(occupiedPositions, out var fallDestination, out var canStandAtDestination);
      FallDestination = fallDestination;

      var fallSource = TacticalActor.Pos;
      // The override path runs straight from the current position to the destination, and moving
      // along it costs no action points.
      var navSettings = new NavigationSettings
      {
        CostsAPToActor = false,
        UpdateNavigationPerceptionRange = false,
        SkipUncarveOnStart = true,
        OverridePath = new List<Vector3>{fallSource, fallDestination},
        WaitForBeingOverwatchTarget = false
      };
      navSettings.SetPathProcessors(new TacticalPathProcessor[]
      {
        new FallNoSupportPathProcessor(), new SprintPathProcessor(StopReason.None)
      });

      // Runs only if the running updateable is stopped; a dead actor is placed at the destination
      // unless its RagdollDieAbility has a rigidbody, and a living actor is left where it is.
      Action<IUpdateable> teleportToFallDestination = (u) =>
      {
        // a ragdoll with a rigidbody continues the fall on its own in the dying case
        if (TacticalActor.IsDead)
        {
          var ability = TacticalActor.GetAbility<RagdollDieAbility>();
          if (ability == null || !ability.RagdollDieAbilityDef.HasRigidbody)
          {
            TacticalActor.SetPosition(fallDestination);
          }
        }
        
      };

      TimingScheduler.CurrentScheduler.CurrentUpdateable.OnStop += teleportToFallDestination;
      
      // Navigation is started first and then awaited, so damage is applied only after the actor
      // arrives.
      TacticalNav.Navigate(fallDestination, navSettings);
      yield return Timing.Call(TacticalNav.WaitUntilFinished());

      float fallDamage;
      if (canStandAtDestination)
      {
        // Recorded so that later callers sharing the same list avoid this landing spot.
        occupiedPositions.Add(fallDestination);
        // The damage is the height dropped times the per-unit rate: falling from y 8 to y 3 at 1
        // per unit deals 5.
        fallDamage = (fallSource.y - fallDestination.y) * FallDamagePerUnitHeight;
      }
      else
      {
        // anomaly: can't determine point on the map where the recipient is standing. Deal maximum damage. 
        fallDamage = TacticalActor.Health;
      }

      var damageResult = new DamageResult {HealthDamage = fallDamage, Source = this};
      TacticalActor.ApplyDamage(damageResult);
      // Cleared after damage, so this actor no longer reserves the spot for other fallers.
      FallDestination = Base.Utils.Maths.Utl.Vector3NaN;

      // Unsubscribed after a normal finish, so the teleport cannot fire once the fall is over.
      TimingScheduler.CurrentScheduler.CurrentUpdateable.OnStop -= teleportToFallDestination;
    }
  }
}
