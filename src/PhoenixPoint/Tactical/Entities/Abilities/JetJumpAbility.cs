/*
 * Moves an actor along a parabolic arc to a chosen point, tuned by JetJumpAbilityDef. Targets are
 * filtered by CanJumpTo, which checks the landing spot and then sweeps the actor's capsule along a
 * calculated path. GetNavSettings feeds both that check and the real move, using a two-point
 * override path and a jump path processor. The single _trajectory field is reset by InitTrajectory
 * before each use, so every trajectory result depends on the actor's current position. Activation
 * plays the JetJump coroutine, and OnPlayingActionEnd cancels its navigation and removes the nav
 * areas it added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Levels;
using Base.Levels.Nav;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Mist;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Common.Core;
using Base.Utils.Dbg;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.View.ViewControllers;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class JetJumpAbility : TacticalAbility, IMoveAbility, ISpecialMoveAbility
    {
        /// <summary>
        /// Typed access to the definition that holds this ability's tuning values.
        /// </summary>
        public JetJumpAbilityDef JetJumpAbilityDef
        {
            get { return this.Def<JetJumpAbilityDef>(); }
        }
        /// <summary>
        /// True as soon as GetTargets yields one target, so the remaining candidates are not
        /// checked.
        /// </summary>
        public override bool HasValidTargets
        {
            get { return GetTargets().Any(); }
        }

        /// <summary>
        /// The def's ActionPointCost is a share of the actor's maximum, clamped to 0..1 first: with
        /// a maximum of 4 and a cost of 0.5 this returns 2, and a cost of 1.5 is treated as 1,
        /// giving 4.
        /// </summary>
        public float MaxActionPointCost
        {
            get { return TacticalActor.CharacterStats.ActionPoints.Max * Mathf.Clamp(JetJumpAbilityDef.ActionPointCost, 0.0f, 1f); }
        }

        /// <summary>
        /// Returned as a constant; jump length does not change it.
        /// </summary>
        public float DistanceToAPFactor
        {
            get { return 1f; }
        }

        /// <summary>
        /// Start, loop and stop clips set in JetJump when a jump anim action is found.
        /// GetNavSettings hands the current value to the path processors, so target checks and
        /// previews use whatever the last assignment left here.
        /// </summary>
        private ClipSequence _jumpClips;

        /// <summary>
        /// Hidden unless the required abilities are satisfied, on top of the base visibility rules.
        /// </summary>
        public override bool ShouldDisplay
        {
            get { return RequiredAbilitiesSatisfied() && base.ShouldDisplay; }
        }

        /// <summary>
        /// Adds NoMoreCharges to the caller's ignored states before delegating, so running out of
        /// charges does not by itself disable this ability.
        /// </summary>
        protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
        {
            IgnoredAbilityDisabledStatesFilter customFilter = new IgnoredAbilityDisabledStatesFilter(
                filter, AbilityDisabledState.NoMoreCharges);
            
            return base.GetDisabledStateInternal(customFilter);
        }

        /// <summary>
        /// Ignores its input and always returns 1.
        /// </summary>
        public float GetNormalizedZoneRange(float inputNormalizedZoneRange)
        {
            return 1f;
        }

        /// <summary>
        /// Each valid target gets PathLength equal to MaxActionPointCost rather than a measured
        /// distance, so every jump is priced at the same cost; pathRequest is not used.
        /// </summary>
        public IEnumerable<MoveAbilityTargetData> GetTargetsData(TacticalPathRequest pathRequest = null)
        {
            foreach (var target in GetTargets())
            {
                yield return new MoveAbilityTargetData
                {
                    Position = target.PositionToApply,
                    PathLength = MaxActionPointCost
                };
            }
        }

        /// <summary>
        /// Keeps default targets that are not at the actor's own spot and that pass CanJumpTo. Each
        /// candidate costs a trajectory reset, a path calculation and capsule casts, and it
        /// overwrites _trajectory. The checks use the ability's actor and position, not sourceActor
        /// or sourcePosition.
        /// </summary>
        public override IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
        {
            var candidates = GetDefaultTargets(targetData, sourceActor, sourcePosition);
            foreach (var target in candidates)
            {
                var point = target.PositionToApply;
                if (!TacticalActor.IsOnPosition(point, 0.0f) && CanJumpTo(point))
                {
                    yield return target;
                }
            }
        }

        /// <summary>
        /// Base activation runs first; the parameter is then passed to JetJump, which casts it to
        /// TacticalAbilityTarget.
        /// </summary>
        public override void Activate(object parameter)
        {
            base.Activate(parameter);
            this.PlayAction(JetJump, parameter);
        }

        /// <summary>
        /// Cleanup after the jump coroutine. Navigation is cancelled, and the extra landing areas
        /// JetJump added are removed so later moves don't keep them. If the actor cannot stand
        /// where it landed, a map update is requested over a box of side AgentRadius centred on it.
        /// A dying event is raised when the actor died during the jump and the def names one.
        /// </summary>
        protected override void OnPlayingActionEnd(PlayingAction action)
        {
            base.OnPlayingActionEnd(action);
            // Without an actor, no cleanup is done.
            if (TacticalActor == null)
            {
                return;
            }
            TacticalActor.TacticalNav.CancelNavigation();
            if (this.JetJumpAbilityDef.ExtraLandingNavAreas.Any())
            {
                TacticalActor.TacticalNav.RemoveNavAreas(this.JetJumpAbilityDef.ExtraLandingNavAreas);
            }

            if (!TacticalActor.TacticalPerception.CanStandAt(TacticalActor.Pos, null))
            {
                TacticalActor.Map.RequestMapUpdate(new TacticalMap.MapUpdateRequest(
                    new Bounds(TacticalActor.Pos, TacticalActor.TacticalNav.AgentNavSettings.AgentRadius * Vector3.one), "Finished jet jump"));
            }

            if (TacticalActor.IsDead && this.JetJumpAbilityDef.DyingEvent)
            {
                TacticalActor.TacActorEventusComponent.RaiseEvent(this.JetJumpAbilityDef.DyingEvent, false);
            }
        }

        /// <summary>
        /// The roll is made before the base check, and only for actors lacking the proficiency tag.
        /// Random.Range(0, 100) gives 0..99, so FumblePerc 50 fails on 50 of the 100 values, and 0
        /// never fails. A fumble from the base check counts as well.
        /// </summary>
        protected override bool FumbleActionCheck()
        {
            bool fumble = false;
            if (!TacticalActor.GameTags.Contains(this.JetJumpAbilityDef.ProficiencyTag))
            {
                fumble = UnityEngine.Random.Range(0, 100) < this.JetJumpAbilityDef.FumblePerc;
            }
            return base.FumbleActionCheck() || fumble;
        }

        /// <summary>
        /// Coroutine that performs the jump. It sets the trajectory, swaps in jump clips, adds the
        /// extra nav areas, turns toward the target and navigates along the override path, then
        /// shows actors newly revealed to the viewer. The clips must be assigned before
        /// GetNavSettings builds the path processors, because the processors receive _jumpClips
        /// when they are constructed.
        /// </summary>
        private IEnumerator<NextUpdate> JetJump(PlayingAction action)
        {
            HashSet<TacticalActorBase> oldVisibleActors = null;
            TacticalActor tacActor = TacticalActor;
            TacticalNavigationComponent tacNav = TacticalActor.TacticalNav;
            TacticalAbilityTarget target = (TacticalAbilityTarget)action.Param;
            Vector3 targetingPosition = target.PositionToApply;
            InitTrajectory(targetingPosition);
            Vector3 delta = _trajectory.Delta;
            Vector3 direction = delta.normalized;
            // Elevation of the jump line in degrees, taken from its vertical part over its
            // horizontal length. A delta of 4 across and 3 up normalizes to (0.8, 0.6), giving
            // atan2(0.6, 0.8) ≈ 36.9°; a downward jump gives a negative angle.
            float angle = Mathf.Rad2Deg * Mathf.Atan2(direction.y, new Vector2(direction.x, direction.z).magnitude);

            TacActorJumpAbilityAnimActionDef.JumpAbilityContext c = new TacActorJumpAbilityAnimActionDef.JumpAbilityContext
            {
                Ability = this,
                Angle = angle
            };
            // The context carries the angle, so the anim action lookup can depend on the jump's
            // slope.
            TacActorJumpAbilityAnimActionDef animAction = tacActor.ActorAnimActions.TryGetAnimAction<TacActorJumpAbilityAnimActionDef>(c);
            if (animAction)
            {
                // The found action must supply at least three clips, used in order as start, loop
                // and stop; fewer would throw on indexing. They replace the actor's navigation
                // JetJump clips through the animator overrides.
                AnimationClip[] jumpClips = animAction.GetAllClips();
                DefaultAnimActionContext context = new DefaultAnimActionContext();
                AnimationClip[] animationClips = tacActor.ActorAnimActions.GetAnimAction<TacActorNavAnimActionDef>(context).JetJump.GetAllClips();
                tacActor.AnimatorOverrides.ApplyOverrides(animationClips, jumpClips);
                _jumpClips = new ClipSequence()
                {
                    Start = jumpClips[0],
                    Loop = jumpClips[1],
                    Stop = jumpClips[2]
                };
            }

            // Added only for the jump's duration; OnPlayingActionEnd removes them.
            if (this.JetJumpAbilityDef.ExtraLandingNavAreas.Any())
            {
                tacNav.AddNavAreas(this.JetJumpAbilityDef.ExtraLandingNavAreas);
            }

            TacticalView view = tacActor.TacticalLevel.View;
            var viewerFaction = view.ViewerFaction;
            var timing = Timing;
            // Snapshot taken before moving, so only actors revealed during the jump are shown at
            // the end.
            oldVisibleActors = new HashSet<TacticalActorBase>(viewerFaction.Vision.GetKnownActors(KnownState.Revealed, FactionRelation.All, false));

            // Initial facing direction (flat)
            Vector3 facingDirection = direction.GetYFlatDirection();
            // With surface facing, the turn follows the averaged nav normal under the actor, and
            // the model is offset by the averaged height difference. Otherwise the actor turns on
            // the flat direction only.
            if (tacNav.TacticalNavDef.SurfaceFacing)
            {
                float averageHeightDifference;
                Vector3 averageNavNormalInArea = tacActor.Map.GetAverageNavNormalInArea(
                    tacActor.Pos, tacNav.AgentNavSettings.AgentRadius,
                    tacNav.NavAreas, out averageHeightDifference);
                Vector3 dir = facingDirection.Get3dDirectionForSurface(averageNavNormalInArea);
                tacActor.SetModelYOffset(averageHeightDifference);
                yield return timing.Call(tacNav.FaceIn3d(dir, true, false, averageNavNormalInArea));
            }
            else
            {
                yield return timing.Call(tacNav.Face(facingDirection, false, false));
            }
            tacNav.Navigate(targetingPosition, GetNavSettings(targetingPosition));
            if (this.JetJumpAbilityDef.HighestPointFXEvent != null)
            {
                // Index of the highest path point; OrderByDescending keeps ties in order and
                // IndexOf finds the first match, so the earliest apex wins. An empty path makes
                // First throw.
                int maxPISegIndex = tacNav.CurrentTacPath.PointInfos.IndexOf(
                    tacNav.CurrentTacPath.PointInfos
                        .OrderByDescending(pi => pi.Position.y)
                        .First());
                bool eventTriggered = false;
                // Polls each frame instead of waiting, so the FX event fires once, on the first
                // frame past the apex segment: with the apex at index 7 it fires when the segment
                // reaches 8.
                while (tacNav.IsNavigating)
                {
                    if (!eventTriggered && tacNav.CurrentPointInfoSegment > maxPISegIndex)
                    {
                        eventTriggered = true;
                        tacActor.TacActorEventusComponent.RaiseEvent(this.JetJumpAbilityDef.HighestPointFXEvent);
                    }

                    yield return NextUpdate.NextFrame;
                }
            }
            else
            {
                yield return timing.Call(tacNav.WaitUntilFinished());
            }

            // Actors revealed now but missing from the snapshot are handed to the view to be
            // shown.
            var discoveredActors = viewerFaction.Vision.GetKnownActors(KnownState.Revealed, FactionRelation.All, false)
                .Where(ac => !oldVisibleActors.Contains(ac)).ToList();
            yield return timing.Call(view.ShowUncoveredActors(discoveredActors));
        }

        /// <summary>
        /// Samples the arc at TesellationPoints even steps from the start. With 15 points and a
        /// length of 30, samples are taken at 0, 2, ..., 28, and the full length 30 is not sampled.
        /// A count of 0 returns an empty list.
        /// </summary>
        public List<Vector3> GetPathPointsTo(Vector3 target)
        {
            InitTrajectory(target);
            List<Vector3> pathPoints = new List<Vector3>();
            float length = _trajectory.Length;
            for (int i = 0; i < this.JetJumpAbilityDef.TesellationPoints; i++)
            {
                Vector3 point;
                _trajectory.Sample(i * length / this.JetJumpAbilityDef.TesellationPoints, out point, out _);
                pathPoints.Add(point);
            }

            return pathPoints;
        }

        /// <summary>
        /// Unlike GetPathPointsTo, this returns the points a real path request produces from the
        /// current position, with the same nav settings the jump uses.
        /// </summary>
        public List<Vector3> GetProcessedPathPointsTo(Vector3 target)
        {
            InitTrajectory(target);
            TacticalPathRequest tpr = this.TacticalActor.TacticalNav.CreatePathRequest() as TacticalPathRequest;
            tpr.NavigationSettings = GetNavSettings(target);
            tpr.Calculate();
            List<Vector3> pathPoints = new List<Vector3>();
            foreach (PathPointInfo pathPointInfo in tpr.PointInfos)
            {
                pathPoints.Add(pathPointInfo.Position);
            }
            return pathPoints;
        }

        /// <summary>
        /// Flat heading from start to target. Without the leap animation, a pitch is added that
        /// grows linearly with progress. With DynamicTilt 1, y is -0.5 at progress 0, 0 at 0.5 and
        /// 0.5 at 1 before renormalising, so the sign flips at the midpoint.
        /// </summary>
        public Vector3 GetFacing(Vector3 target, float progress)
        {
            InitTrajectory(target);
            Vector3 facing = _trajectory.Dst - _trajectory.Src;
            facing.y = 0f;
            facing = facing.normalized;
            if (this.JetJumpAbilityDef.UseLeapAnimation)
            {
                return facing;
            }
            facing.y = this.JetJumpAbilityDef.DynamicTilt * (progress - 0.5f);
            return facing.normalized;
        }

        /// <summary>
        /// A target passes when the actor can stand there, using the extra landing areas if the def
        /// lists any. The actor's capsule, swept through every calculated path point, must also hit
        /// nothing on the camera-collider or blocking layers, ignoring the actor itself. The first
        /// hit rejects the target.
        /// </summary>
        private bool CanJumpTo(Vector3 target)
        {
            InitTrajectory(target);
            NavAreas extraNavAreas = this.TacticalActor.TacticalNav.INavMesh.GetNavAreas(this.JetJumpAbilityDef.ExtraLandingNavAreas);
            bool landingSpotClear = this.JetJumpAbilityDef.ExtraLandingNavAreas.Any() ? this.TacticalActor.GetComponent<TacticalPerception>().CanStandAt(target, extraNavAreas) : 
                this.TacticalActor.GetComponent<TacticalPerception>().CanStandAt(target, null);
            if (!landingSpotClear)
            {
                return false;
            }

            // Uses GetNavSettings, so the check sees the same processed points the jump would
            // follow.
            TacticalPathRequest tpr = this.TacticalActor.TacticalNav.CreatePathRequest() as TacticalPathRequest;
            tpr.NavigationSettings = GetNavSettings(target);
            tpr.Calculate();

            Capsule capsuleLocal = this.TacticalActor.GetComponent<TacticalPerception>().GetCapsuleLocal();
            // Each segment is cast from the previous point, starting at the actor, so consecutive
            // casts cover the whole path without gaps.
            Vector3 pointInPath = this.TacticalActor.Pos;
            PhysicsCast physicsCast = new PhysicsCast
            {
                Capsule = new Capsule?(capsuleLocal),
                LayerMask = UnityLayers.CameraCollider | (int)UnityLayers.BlockingAll,
                FilterPredicate = this.TacticalActor.TacticalPerception.IgnoreSelfFilter
            };
            foreach (PathPointInfo pathPointInfo in tpr.PointInfos)
            {
                Vector3 position = pathPointInfo.Position;
                physicsCast.SetLine(pointInPath, position);
                if (physicsCast.Cast())
                {
                    return false;
                }
                pointInPath = position;
            }
            return true;
        }

        /// <summary>
        /// Builds settings for a move that costs the actor no AP, along a two-point override path
        /// from the actor to the target. Overwatch can trigger during the move, and the perception
        /// range override comes from the def. UseLeapAnimation picks the path processor, which
        /// receives this ability and the current _jumpClips.
        /// </summary>
        private NavigationSettings GetNavSettings(Vector3 target)
        {
            NavigationSettings navigationSettings = new NavigationSettings
            {
                CostsAPToActor = false,
                SkipUncarveOnStart = false,
                UpdateNavigationPerceptionRange = true,
                OverrideNavigationPerceptionRange = this.JetJumpAbilityDef.PerceptionRange,
                TriggerOverwatch = true
            };
            if (this.JetJumpAbilityDef.UseLeapAnimation)
            {
                navigationSettings.SetPathProcessors(new TacticalPathProcessor[]
                {
                    new LeapJumpPathProcessor(this, this._jumpClips)
                });
            }
            else
            {
                navigationSettings.SetPathProcessors(new TacticalPathProcessor[]
                {
                    new JetJumpPathProcessor(this, this._jumpClips)
                });
            }

            navigationSettings.OverridePath = new List<Vector3>
            {
                this.TacticalActor.Pos,
                target
            };
            return navigationSettings;
        }

        /// <summary>
        /// Every method that reads _trajectory calls this first, so results always start from where
        /// the actor stands now.
        /// </summary>
        private void InitTrajectory(Vector3 target)
        {
            _trajectory.Set(TacticalActor.Pos, target, JetJumpAbilityDef.HeightToWidth);
        }

        public static DbgContext CtxJetJump = new DbgContext(ActorComponent.CtxActor, "JetJump");

        /// <summary>
        /// Shared and overwritten by each targeting call, so a result must be read before another
        /// target is checked.
        /// </summary>
        private ParabolicTrajectory _trajectory = new ParabolicTrajectory(Vector3.zero, Vector3.zero, 0.0f);
    }
}
