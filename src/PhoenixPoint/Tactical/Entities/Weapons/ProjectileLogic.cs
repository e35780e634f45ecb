/*
 * Moves a projectile along a Trajectory, casts each stretch of the path against characters and
 * blocking geometry, feeds every accepted hit into damage accumulation, and applies the result
 * when the flight ends. It runs in one of two modes. With a real Projectile, Activate starts a
 * coroutine on the actor's Timing that advances one fixed tick per step and drives the visible
 * projectile. With only a DamagePredictor (simulation), the flight resolves in one call, using a
 * filter that skips the shooter, non-visible actors and predicted hits. All casts reuse one
 * PhysicsCast, which is reconfigured before each use. OnProjectileHit decides whether the
 * projectile stops, and OnTrajectoryEnd sends impact events and applies the accumulated damage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Eventus;
using Base.Levels;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Destruction;
using UnityEngine;
using Unity.Collections;
using Object = UnityEngine.Object;

namespace PhoenixPoint.Tactical.Entities.Weapons
{
    /// <summary>
    /// Acts as its own IDamageDealer so that simulated shots, which have no Projectile, still have
    /// a dealer to hand to damage accumulation.
    /// </summary>
    public sealed class ProjectileLogic : IDamageDealer
    {
        public Projectile Projectile { get; }

        public DamagePredictor Predictor { get; }

        public TacticalActor TacticalActor { get; }

        public DamagePayload DamagePayload { get; }

        /// <summary>
        /// With no Projectile (simulation), the payload's ProjectileVisuals def is used instead.
        /// </summary>
        public ProjectileDef ProjectileDef => Projectile?.ProjectileDef
                                              ?? DamagePayload.ProjectileVisuals;

        /// <summary>
        /// The predictor constructor leaves Projectile null, so simulated shots read the weapon
        /// from the predictor.
        /// </summary>
        public Weapon Weapon => Projectile?.Weapon ?? Predictor.Weapon;

        public DefRepository Repo => Weapon.Repo;

        /// <summary>
        /// True whenever no Projectile object was given, as with the predictor constructor; this
        /// selects the synchronous flight paths and the simulation filter.
        /// </summary>
        public bool IsSimulation => Projectile == null;

        public bool IsInstant => Trajectory is InstantTrajectory;

        public bool IsLine => Trajectory is LineTrajectory;

        public float Speed => DamagePayload.Speed;

        public Trajectory Trajectory { get; private set; }

        /// <summary>
        /// Passed by ref to DamagePayload.AccumulateDamage on each hit, which can set it; every
        /// other use null-checks it.
        /// </summary>
        private DamageAccumulation _damageAccum;

        /// <summary>
        /// These three lists are indexed together: entry i holds the start point, unit direction
        /// and length of the i-th segment of the sampled path. They are allocated once in Activate
        /// for non-instant trajectories and only ever grow, so later activations reuse them.
        /// </summary>
        private List<Vector3> _nonInstantTrajectoryPosList;
        private List<Vector3> _nonInstantTrajectoryDirList;
        private List<float> _nonInstantTrajectoryDistList;

        public Timing Timing => TacticalActor.Timing;

        /// <summary>
        /// Shared default hit that stands as lastHit until something is actually hit.
        /// </summary>
        private static readonly CastHit SDummyHit = new CastHit();

        /// <summary>
        /// Real shots use the perception's IgnoreSelfFilter instead; this combined filter needs
        /// Predictor, which only the simulation constructor sets.
        /// </summary>
        private Func<CastResult, bool> SimulationFilter()
        {
            var meAndInvisibleFilter = TacticalMap.IgnoreMeAndNonVisibleActors(TacticalActor);

            return delegate(CastResult r)
            {
                // first evaluate the more lightweight filters, then defer to the AI predicted damage (which needs a raycast for each hit)
                return meAndInvisibleFilter.Invoke(r) && Predictor.IgnorePredicted(r);
            };
        }

        /// <summary>
        /// Constructor for a real, visible shot; Predictor stays null.
        /// </summary>
        public ProjectileLogic(Projectile projectile, TacticalActor tacticalActor, DamagePayload damagePayload)
        {
            Projectile = projectile;
            TacticalActor = tacticalActor;
            DamagePayload = damagePayload;

            SharedInit();
        }

        /// <summary>
        /// Constructor for predicted damage; Projectile stays null, which makes IsSimulation true.
        /// </summary>
        public ProjectileLogic(DamagePredictor predictor, TacticalActor tacticalActor, DamagePayload damagePayload)
        {
            Predictor = predictor;
            TacticalActor = tacticalActor;
            DamagePayload = damagePayload;

            SharedInit();
        }

        private static DistComparer _nonInstantComparer = new DistComparer();

        private class DistComparer : IComparer<RaycastHit>
        {
            /// <summary>
            /// The distance difference is scaled by 1000 and truncated, so hits less than 0.001
            /// apart compare as equal: 2.0005 against 2.0 gives (int)0.5 = 0.
            /// </summary>
            public int Compare(RaycastHit x, RaycastHit y)
            {
                return (int)((x.distance - y.distance) * 1000.0F);
            }
        }

        /// <summary>
        /// A sphere of radius 0.01 used only for the overlap test at the start position. The shared
        /// cast is reset at every use because its last configuration would otherwise carry over.
        /// </summary>
        private Sphere _castSphere;
        private PhysicsCast _cast;

        private void SharedInit()
        {
            _castSphere = new Sphere(Vector3.zero, 0.01f);
            _cast = new PhysicsCast();
        }

        /// <summary>
        /// Entry point that must run before any flight: it stores the trajectory and starts
        /// ProjectileFlight on the actor's Timing.
        /// </summary>
        public void Activate(Trajectory trajectory)
        {
            Trajectory = trajectory;

            // The segment lists are needed only for non-instant paths and are created once,
            // starting empty.
            if (!(Trajectory is InstantTrajectory) && _nonInstantTrajectoryPosList == null)
            {
                _nonInstantTrajectoryPosList = new List<Vector3>(1);
                _nonInstantTrajectoryDirList = new List<Vector3>(1);
                _nonInstantTrajectoryDistList = new List<float>(1);
            }

            Timing.Start(ProjectileFlight());
        }

        /// <summary>
        /// Instant shots and simulations have no projectile to move, so nothing happens for them.
        /// </summary>
        private void UpdateTransform(Vector3 pos, Vector3 dir, bool move)
        {
            if (!IsInstant && Projectile != null)
            {
                Projectile.UpdateTransform(pos, dir, move);
            }
        }

        /// <summary>
        /// Samples a curved path at one fixed tick's travel per sample and builds segments between
        /// neighbouring samples. All segments are then raycast as one scheduled batch, with up to
        /// 16 hits each, while the main thread runs the start and overlap steps. Finally the
        /// segments are walked in order, applying hits until the projectile is destroyed.
        /// </summary>
        private void ProjectileFlightSimParabolicTrajectory()
        {
            using (new UnityProfilerScope("ProjectileFlightSimParabolicTrajectory"))
            {
                var dist = 0f;

                Vector3 nextPos;
                Vector3 nextDir;
                Trajectory.Sample(dist, out var pos, out var dir);

                var lastPos = pos;

                // Distance covered per fixed tick. For example, speed 50 and FixedDelta 0.02 give
                // 1 unit per sample, so a 10-unit path yields samples at 0 through 9, and listIdx
                // ends at 10.
                var stepSize = DamagePayload.GetSpeed(false, Trajectory.Length) * (float)Timing.FixedDelta;

                int listIdx = 0;

                do
                {
                    Trajectory.Sample(dist, out nextPos, out nextDir);
                    var step = nextPos - lastPos;

                    // When the lists are full, they grow to 2n+1 entries (1, 3, 7, 15, ...) so
                    // that index listIdx becomes writable.
                    if (listIdx >= _nonInstantTrajectoryPosList.Count)
                    {
                        Global.Resize(
                            _nonInstantTrajectoryPosList,
                            1 + _nonInstantTrajectoryPosList.Count * 2,
                            default);
                        Global.Resize(
                            _nonInstantTrajectoryDirList,
                            1 + _nonInstantTrajectoryDirList.Count * 2,
                            default);
                        Global.Resize(
                            _nonInstantTrajectoryDistList, 
                            1 + _nonInstantTrajectoryDistList.Count * 2,
                            default);
                    }

                    _nonInstantTrajectoryPosList[listIdx] = nextPos;
                    _nonInstantTrajectoryDirList[listIdx] = nextDir;
                    _nonInstantTrajectoryDistList[listIdx] = step.magnitude;

                    // The first pass writes a zero-length step. Each later sample rewrites the
                    // previous entry, so segment i runs from sample i to sample i+1.
                    if (listIdx > 0)
                    {
                        _nonInstantTrajectoryDirList[listIdx - 1] = step.normalized;
                        _nonInstantTrajectoryDistList[listIdx - 1] = step.magnitude;
                    }

                    ++listIdx;

                    dist += stepSize;
                    lastPos = nextPos;
                }
                while (dist < Trajectory.Length);

                // Stepping rarely lands exactly on Length, so the last segment is stretched to the
                // true end point. In the 10-unit example, segment 9 becomes the step from sample 9
                // to 10.
                Trajectory.Sample(Trajectory.Length, out nextPos, out nextDir);
                var finalStep = nextPos - lastPos;

                _nonInstantTrajectoryDirList[listIdx - 1] = finalStep.normalized;
                _nonInstantTrajectoryDistList[listIdx - 1] = finalStep.magnitude;

                // Each segment gets 16 result slots, matching the maxHits of 16 in its command, so
                // segment i owns slots i*16 through i*16+15. Unused slots have a null collider,
                // which ends the scan of that segment.
                var hits = new Unity.Collections.NativeArray<RaycastHit>(
                    listIdx * 16, 
                    Unity.Collections.Allocator.TempJob, 
                    Unity.Collections.NativeArrayOptions.ClearMemory);

                var cmds = new Unity.Collections.NativeArray<RaycastCommand>(
                    listIdx,
                    Unity.Collections.Allocator.TempJob,
                    Unity.Collections.NativeArrayOptions.ClearMemory);

                for (int i = 0; i < listIdx; ++i)
                {
                    cmds[i] = new RaycastCommand(
                        _nonInstantTrajectoryPosList[i],
                        _nonInstantTrajectoryDirList[i],
                        _nonInstantTrajectoryDistList[i],
                        UnityLayers.Characters | UnityLayers.BlockingAll,
                        16);
                }

                // The raycasts run as a job while the start and overlap work below happens on the
                // main thread. The job must be completed before hits is read or cmds is disposed.
                var cmdHandle = RaycastCommand.ScheduleBatch(cmds, hits, listIdx);

                UpdateTransform(pos, dir, false);
                OnProjectileStart();

                var lastHit = SDummyHit;

                var lastDir = dir;

                var filter = SimulationFilter();

                // A hit at the spawn point can stop the projectile before any segment is examined.
                var destroyed = InitialPositionOverlapCheck(pos, filter, dir, ref lastHit);

                // The batched raycasts bypass the cast filter, so hits on the shooter's own actor
                // are dropped by comparing against this component.
                var projSource = TacticalActor.GetComponentInParent<ActorComponent>();

                cmdHandle.Complete();
                cmds.Dispose();

                // Per-segment scratch buffer that holds the hits which survive the checks below.
                var temp = new Unity.Collections.NativeArray<RaycastHit>(
                    16,
                    Unity.Collections.Allocator.Temp,
                    Unity.Collections.NativeArrayOptions.ClearMemory);

                for (int i = 0; i < listIdx && !destroyed; ++i)
                {
                    var high = i * 16;
                    var count = 0;

                    for (int j = 0; j < 16; ++j)
                    {
                        var colider = hits[high + j].collider;

                        if (colider == null)
                        {
                            break;
                        }

                        // dont collide with own source
                        if (colider.GetComponentInParent<ActorComponent>() == projSource)
                            continue;

                        // Hits that the visibility check rejects are skipped.
                        if (!TacticalMap.IgnoreNonVisibleActors(TacticalActor, colider))
                        {
                            continue;
                        }

                        // else, aggregate the remaining hits in an array
                        temp[count++] = hits[high + j];
                    }

                    if (count == 0)
                    {
                        continue; // no hits
                    }

                    // A single hit needs no sorting.
                    if (count == 1)
                    {
                        lastHit = new CastHit(temp[0]);
                        lastDir = _nonInstantTrajectoryDirList[i];

                        destroyed = OnProjectileHit(lastHit, lastDir);
                    }
                    else
                    {
                        // sort them by distance
                        var slice = new Unity.Collections.NativeSlice<RaycastHit>(temp, 0, count);

                        slice.Sort(_nonInstantComparer);

                        for (int j = 0; j < count && !destroyed; ++j)
                        {
                            lastHit = new CastHit(slice[j]);
                            lastDir = _nonInstantTrajectoryDirList[i];

                            destroyed = OnProjectileHit(lastHit, lastDir);
                        }
                    }
                }

                // The projectile ends at the last hit point.
                UpdateTransform(lastHit.Point, lastDir, true);

                OnTrajectoryEnd(lastHit, lastDir);

                // The hit buffers are released only after every hit has been processed, because
                // lastHit was copied out of them.
                hits.Dispose();
                temp.Dispose();
            }
        }

        /// <summary>
        /// Resolves a straight simulated shot with one multi-result cast from the start to the
        /// line's Dst, applying hits nearest first. lastHit is preset to the end point so that
        /// OnTrajectoryEnd still has a point and direction when nothing is hit.
        /// </summary>
        private void ProjectileFlightSimLineTrajectory()
        {
            using (new UnityProfilerScope("ProjectileFlightSimLineTrajectory"))
            {
                var endPos = ((LineTrajectory)Trajectory).Dst;
                Trajectory.Sample(0, out var pos, out var dir);

                UpdateTransform(pos, dir, false);
                OnProjectileStart();

                var lastHit = new CastHit { Point = endPos, Collider = null, Normal = dir };

                var filter = SimulationFilter();
                var destroyed = InitialPositionOverlapCheck(pos, filter, dir, ref lastHit);
                // If the overlap test already stopped the projectile, the line cast is skipped.
                if (destroyed)
                {
                    OnTrajectoryEnd(lastHit, dir);
                    return;
                }

                var cast = _cast;
                cast.Reset();

                _cast.LayerMask = UnityLayers.Characters | UnityLayers.BlockingAll;
                // Every hit along the line is returned, not just the nearest, so a piercing
                // payload can damage several targets.
                _cast.SingleResult = false;
                _cast.FilterPredicate = filter;
                _cast.SetOrderByDistance();
                cast.SetLine(pos, endPos);

                // Results are applied nearest first until OnProjectileHit reports the projectile
                // destroyed.
                if (cast.Cast())
                {
                    foreach (var castResult in _cast.Results)
                    {
                        if (destroyed)
                        {
                            break;
                        }

                        var castHit = castResult.GetCastHit();
                        if (OnProjectileHit(castHit, dir))
                        {
                            destroyed = true;
                        }

                        UpdateTransform(castHit.Point, dir, true);
                        lastHit = castHit;
                    }
                }

                OnTrajectoryEnd(lastHit, dir);
            }
        }

        /// <summary>
        /// The coroutine started by Activate. Non-instant simulations are handed to the synchronous
        /// helpers and end at once. Otherwise the loop casts from the previous sample to the next
        /// until it reaches Length or the projectile is destroyed. Real non-instant shots wait one
        /// fixed update per step. Instant shots jump straight to Length, so the loop runs once and
        /// never yields.
        /// </summary>
        private IEnumerator<NextUpdate> ProjectileFlight()
        {
            var isInstant = Trajectory is InstantTrajectory;

            if (IsSimulation && !isInstant)
            {
                if (IsLine)
                {
                    ProjectileFlightSimLineTrajectory();
                }
                else
                {
                    ProjectileFlightSimParabolicTrajectory();
                }

                yield break;
            }

            // The profiler scope is stopped around each yield so that waiting frames are not
            // counted.
            var profileScope = new UnityProfilerScope("ProjectileFlight");
            using (profileScope)
            {
                var dist = 0f;
                Trajectory.Sample(dist, out var pos, out var dir);

                UpdateTransform(pos, dir, false);
                OnProjectileStart();

                // Real shots use the perception's self filter; simulations use the combined filter
                // that also skips invisible and predicted hits.
                var filter = TacticalActor.TacticalPerception.IgnoreSelfFilter;
                if (IsSimulation)
                {
                    filter = SimulationFilter();
                }

                var lastHit = SDummyHit;
                var destroyed = InitialPositionOverlapCheck(pos, filter, dir, ref lastHit);

                var sPos = pos; // start position
                var lastDir = dir;
                while (dist < Trajectory.Length && !destroyed)
                {
                    if (!IsSimulation && !isInstant)
                    {
                        profileScope.Stop();
                        yield return NextUpdate.NextFixed;
                        profileScope.Start();
                    }

                    // For example, speed 40 and FixedDelta 0.02 advance 0.8 per tick. A 10-unit
                    // path then takes 13 ticks, because the 13th step (10.4) is clamped to 10.
                    if (!isInstant)
                    {
                        dist += Speed * (float)Timing.FixedDelta;
                        dist = Mathf.Min(dist, Trajectory.Length);
                    }
                    else
                    {
                        dist = Trajectory.Length;
                    }

                    Trajectory.Sample(dist, out var ePos, out var eDir);

                    var cast = _cast;
                    cast.Reset();

                    _cast.LayerMask = UnityLayers.Characters | UnityLayers.BlockingAll;
                    // When the first hit stops the payload, only the nearest result is needed.
                    _cast.SingleResult = DamagePayload.StopOnFirstHit;

                    _cast.FilterPredicate = filter;
                    _cast.SetOrderByDistance();
                    // Each cast starts where the previous one ended, so the steps cover the whole
                    // path without gaps.
                    cast.SetLine(sPos, ePos);
                    cast.Cast();

                    if (cast.HasResults)
                    {
                        foreach (var result in cast.Results)
                        {
                            if (destroyed)
                            {
                                break;
                            }

                            var currHit = result.GetCastHit();
                            // In real flight, a collider that TryDestroyWindow accepts is broken
                            // without dealing damage, and the projectile keeps going.
                            if (!IsSimulation && DestructableBase.TryDestroyWindow(currHit.Collider))
                            {
                                Debug.Log($"ProjectileLogic: Breaking a window with a projectile: {currHit.Collider}", currHit.Collider);
                            }
                            else if (OnProjectileHit(currHit, eDir))
                            {
                                destroyed = true;
                                // The end point is moved to the impact point, so the transform
                                // update below leaves the projectile where it hit.
                                ePos = currHit.Point;
                            }

                            // lastHit also records window hits, so the end events can point at a
                            // broken window.
                            lastHit = currHit;
                        }
                    }

                    sPos = ePos;
                    lastDir = eDir;
                    UpdateTransform(sPos, lastDir, true);
                }

                OnTrajectoryEnd(lastHit, lastDir);
            }
        }

        /// <summary>
        /// A line cast that starts inside a collider can miss it, so a 0.01-radius sphere at the
        /// start position finds the one nearest collider the projectile spawns in. That hit uses
        /// the start point, with the normal facing back along dir. The method returns whether that
        /// hit stops the projectile, and it updates lastHit only when something was found.
        /// </summary>
        private bool InitialPositionOverlapCheck(
            Vector3 pos,
            Func<CastResult, bool> filter,
            Vector3 dir,
            ref CastHit lastHit)
        {
            var result = false;

            _castSphere.c = pos;
            _cast.Reset();
            _cast.Sphere = _castSphere;

            _cast.LayerMask = UnityLayers.Characters | UnityLayers.BlockingAll;
            _cast.SingleResult = true;
            _cast.SetOrderByDistance();
            _cast.FilterPredicate = filter;

            if (_cast.Cast())
            {
                var initialHit = new CastHit
                {
                    Collider = _cast.Results[0].Collider,
                    Point = pos,
                    Normal = -dir
                };

                result = OnProjectileHit(initialHit, dir);
                lastHit = initialHit;
            }

            return result;
        }

        /// <summary>
        /// The projectile registered here in ProjectilesInFlight is removed again in
        /// OnTrajectoryEnd, so every started flight must reach that method.
        /// </summary>
        private void OnProjectileStart()
        {
            if (Projectile != null)
            {
                Projectile.OnProjectileStart();
                TacticalActor.Map.ProjectilesInFlight.Add(Projectile);
            }
        }

        /// <summary>
        /// Returns whether the projectile stops. Window panes are ignored and never stop it. Any
        /// other hit triggers the projectile's hit handling and adds damage. After that,
        /// StopOnFirstHit always stops, StopWhenNoRemainingDamage stops once the accumulator is
        /// missing or used up, and otherwise the projectile continues with its damage reset.
        /// </summary>
        private bool OnProjectileHit(CastHit hit, Vector3 dir)
        {
            if (hit.Collider.gameObject.CompareTag("WindowPane"))
                return false;

            if (Projectile != null)
            {
                Projectile.OnProjectileHit(hit);
            }

            AffectTarget(hit, dir);

            bool destroyed;

            if (DamagePayload.StopOnFirstHit)
            {
                destroyed = true;
            }
            else if (DamagePayload.StopWhenNoRemainingDamage)
            {
                // Comparing with != true makes a null accumulator count as having no damage left.
                destroyed = _damageAccum?.HasRemainingDamage != true;
            }
            else
            {
                // continue ploughing through. revert accumulated damage
                _damageAccum?.ResetToInitalAmount();
                destroyed = false;
            }

            return destroyed;
        }

        /// <summary>
        /// In real flight, impact events are sent once per target result. If there are none, a
        /// single event is sent carrying only the source and lastHit. The accumulated damage is
        /// applied in both modes, after which the projectile leaves the in-flight set.
        /// </summary>
        private void OnTrajectoryEnd(CastHit lastHit, Vector3 lastDir)
        {
            if (_damageAccum != null)
            {
                if (!IsSimulation)
                {
                    var sentImpactEvents = false;

                    foreach (var dmg in _damageAccum.GetAllTargetDamageResults())
                    {
                        Projectile.SendImpactEvents(dmg, Quaternion.LookRotation(lastDir));
                        sentImpactEvents = true;
                    }

                    if (!sentImpactEvents)
                    {
                        // still send something, even if Accumulation was totaly blocked (0 damage)
                        DamageResult fakeDmg = new DamageResult()
                        {
                            Source = _damageAccum.Source,
                            ImpactHit = lastHit
                        };
                        Projectile.SendImpactEvents(fakeDmg, Quaternion.LookRotation(lastDir));
                    }
                }

                _damageAccum.ApplyAddedDamage();
            }

            if (Projectile != null)
            {
                TacticalActor.Map.ProjectilesInFlight.Remove(Projectile);
                Projectile.OnTrajectoryEnd();
            }
        }

        /// <summary>
        /// The dealer is the Projectile when one exists and this object otherwise; Predictor is
        /// null for real shots.
        /// </summary>
        private void AffectTarget(CastHit hit, Vector3 dir)
        {
            DamagePayload.AccumulateDamage(ref _damageAccum, hit, dir, (IDamageDealer)Projectile ?? this, Predictor);
        }

        #region IDamageDealer

        public DamagePayload GetDamagePayload()
        {
            return DamagePayload;
        }

        public float GetDamage()
        {
            // These IDamageDealer queries read from the weapon when simulating and from the
            // projectile otherwise.
            return IsSimulation ? Weapon.GetDamage() : Projectile.GetDamage();
        }

        public float GetMaxRange()
        {
            return IsSimulation ? Weapon.GetMaxRange() : Projectile.GetMaxRange();
        }

        public int GetProjectilesPerShot()
        {
            return IsSimulation ? Weapon.GetProjectilesPerShot() : Projectile.GetProjectilesPerShot();
        }

        public Weapon TryGetWeapon()
        {
            return Weapon;
        }

        public TacticalActor GetTacticalActor()
        {
            return TacticalActor;
        }

        #endregion
    }
}
