/*
 * Holds two things: a tactical navigation configuration asset with tuning values, and a
 * TacticalPerception component that answers shooting and facing questions for one TacticalActor.
 * GetBestShootPositionFor checks range, then tests line of effect at the actor's own spot. If that
 * fails and the target's cover direction shows high cover, it tries the left and right step-out
 * spots, validating each with IsValidStepOutPos first. CheckLineOfEffect places target dummies,
 * measures a shot origin with GetShotOrigin, checks for wall clipping and traces the weapon,
 * deactivating any dummy it placed before judging the hit. The idle and face-actor pose methods
 * combine GetBestEnemyTarget with map cover queries. All instances share two static physics casts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Mist;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Levels;
using Base.Serialization;
using Base.Serialization.General;
using Base.UI;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using PhoenixPoint.Common.Game;
using Base.Rendering.ObjectRendering;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    /// <summary>
    /// To make all TacticalNavigationComponents with the same Def config use the same ScriptableObject, create one of these <see cref="ScriptableObject"/>s in the the Editor.
    /// </summary>
    [CreateAssetMenu(fileName = "TacticalNavigationComponentDef", menuName = "Defs/Entities/TacticalNavigationComponentDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class TacticalNavigationComponentDef : NavMeshNavigationComponentDef
    {
        [Header("Tactical Navigation")]
        public bool CanSpawnInAir;

        /// <summary>
        /// Used in the TacticalNavigationComponent#StartClimb and TacticalNavigationComponent#StartDescend functions.
        /// The recommendation is that it's value is the distance the character climbs up or down in the climb animation on the z axis.
        /// The purpose is that the length of the links (climb options) can be eqal with the climbable height of this unit.
        /// </summary>
        [Header("Animation offsets")]
        public float ClimbUpAnimOffset = 0f;

        /// <summary>
        /// Play stop run animation before jumping/climbing and play start run animation after the jump for better pose transition
        /// </summary>
        [Tooltip("Play stop run animation before jumping/climbing and play start run animation after the jump for better pose transition")]
        public bool StopStartRunOnJump = false;

        /// <summary>
        /// Disables steering on the sprint loop segment before the skid segment, this should be true if you have medium size monsters with skid animations
        /// </summary>
        [Tooltip("Disables steering on the sprint loop segment before the skid segment, this should be true if you have medium size monsters with skid animations")]
        public bool DontSteerBeforeSkid = false;

        [Tooltip("Set the Up direction of the unit according to the normal of the surface")]
        public bool SurfaceFacing;

        public float DistanceToAPFactor = 1.0f;

        public float NavigationPerceptionRange = 8f;

        /// This value is used in the TacticalNavigationComponent#StartClimb and TacticalNavigationComponent#StartDescend functions
        public float ClimbDownAnimOffset = -0.18f;
    }

    /// <summary>
    /// Perception component for a TacticalActor that adds friendly-fire, line-of-effect, step-out,
    /// crouch and cover-pose queries on top of TacticalPerceptionBase.
    /// </summary>
    public class TacticalPerception : TacticalPerceptionBase
    {
        public TacticalPerceptionDef TacticalPerceptionDef => this.Def<TacticalPerceptionDef>();

        /// <summary>
        /// The explicit cast throws InvalidCastException if the base actor is not a TacticalActor,
        /// so this component must only be attached to tactical actors.
        /// </summary>
        public TacticalActor TacActor => (TacticalActor)TacActorBase;

        /// <summary>
        /// Created lazily on first access and reused afterwards. GetShotOrigin places it for
        /// shooting and deactivates it again on each successful call.
        /// </summary>
        public CharacterTargetDummy TargetDummy => _targetDummy ?? (_targetDummy = new CharacterTargetDummy(TacActor));


        public bool UsesCovers => TacticalPerceptionDef.UsesCovers;


        protected CharacterTargetDummy _targetDummy;

        private PhysicsCast _friendlyFireCast;

        public bool CheckFriendlyFire(Weapon weapon, Vector3 shootPos, TacticalAbilityTarget target, out TacticalActor hitFriend, FactionRelation friendlyRelation = FactionRelation.Neutral | FactionRelation.Friend)
        {
            hitFriend = null;

            // The cone tip is the vision point at the shooting position, not the weapon muzzle,
            // and the cone axis runs to the vision point at the target's working position.
            Vector3 friendlyFirePos = GetVisionPointAt(shootPos);

            Vector3 dirToTarget = GetVisionPointAt(target.GetWorkingPosition()) - friendlyFirePos;

            Cone weaponCone = new Cone
            {
                Tip = friendlyFirePos,
                Forward = dirToTarget,
                Height = dirToTarget.magnitude
            };
            // The spread is widened by 4 degrees before conversion to radians. For example, a
            // weapon spread of 2 degrees gives 6 degrees, or about 0.105 radians.
            weaponCone.SetSpreadAngle((weapon.WeaponDef.SpreadDegrees + 4f) * Mathf.Deg2Rad);

            // Self is excluded. friendlyRelation is a flag mask, so an actor counts when its
            // relation shares any bit with it; by default that is neutral or friendly actors.
            IEnumerable<TacticalActor> effectedActors = TacActor.Map.GetActors<TacticalActor>().Where((TacticalActor actor) => TacActor != actor && (TacActor.RelationTo(actor) & friendlyRelation) != 0);
            foreach (TacticalActor actor in effectedActors)
            {
                // The method returns on the first aim point inside the cone, so hitFriend is the
                // first matching actor in map order, not the nearest one.
                foreach (Transform aimPoint in actor.GetAimPoints())
                {
                    if (weaponCone.Contains(aimPoint.position))
                    {
                        hitFriend = actor;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the shoot target for the revealed enemy nearest to gridPos for which the weapon
        /// can produce a shoot target from that position. It returns null when there is no such
        /// enemy.
        /// </summary>
        public TacticalAbilityTarget GetBestEnemyTarget(Vector3 gridPos, Weapon weapon)
        {
            TacticalAbilityTarget bestTarget = null;
            float nearestSqrDistance = float.PositiveInfinity;
            // The lock is held for the whole scan, including every GetShootTarget call, and is
            // released when the using block ends.
            using (new MultiForceDummyTargetableLock(TacActor.Map.GetActors<TacticalActor>()))
            {
                IEnumerable<TacticalActorBase> enemyActors = TacActor.TacticalFaction.Vision.GetKnownActors(KnownState.Revealed, FactionRelation.Enemy);
                foreach (TacticalActorBase enemyActor in enemyActors)
                {
                    // Only TacticalActor and StructuralTarget enemies are considered; other known
                    // actor kinds are skipped.
                    if (!(enemyActor is TacticalActor) && !(enemyActor is StructuralTarget))
                    {
                        continue;
                    }
                    float sqrDistance = Vector3.SqrMagnitude(gridPos - enemyActor.Pos);
                    // Only strictly closer enemies are evaluated. With equal distances the earlier
                    // enemy keeps its place, and the infinite starting value means the first valid
                    // enemy is always accepted.
                    if (!(sqrDistance >= nearestSqrDistance))
                    {
                        TacticalAbilityTarget shootTarget = weapon.GetShootTarget(new TacticalAbilityTarget(enemyActor, AttackType.Regular), gridPos);
                        // A nearer enemy the weapon cannot target from gridPos leaves the current
                        // best unchanged, so a farther but shootable enemy can still win.
                        if (shootTarget != null)
                        {
                            nearestSqrDistance = sqrDistance;
                            bestTarget = shootTarget;
                        }
                    }
                }
            }
            return bestTarget;
        }

        /// <summary>
        /// On success shootPos is either actorPos itself or a floor-snapped step-out spot. On
        /// failure it stays NaN and the method returns false.
        /// </summary>
        public bool GetBestShootPositionFor(Vector3 actorPos, Weapon weapon, TacticalAbilityTarget target, out Vector3 shootPos, bool horizontalRangeOnly, bool simulation = false)
        {
            shootPos = Utl.Vector3NaN;

            float actualRange = weapon.MaximumRange;
            if (target.Actor != null)
            {
                // Only actor targets get their range adjusted by ExtendRangeWithNavAgentRadius;
                // position-only targets use the weapon's raw maximum range.
                actualRange = TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(actualRange, target.Actor);
            }

            Vector3 targetPos = target.GetActorOrWorkingPosition();
            Vector3 dirToTarget = targetPos - actorPos;

            // If when called with horizontalRangeOnly, also check whether the weapon will have the required range
            bool isInRange = dirToTarget.magnitude <= actualRange;
            // The horizontal check moves the actor to the target's height, so the height
            // difference is ignored. Example: actor at (0,5,0), target at (3,0,4), range 6. The
            // full distance is about 7.07, which fails; the horizontal distance is 5, which
            // passes.
            if (!isInRange && horizontalRangeOnly)
            {
                isInRange = Vector3.Distance(Utl.SetY(actorPos, targetPos.y), targetPos) <= actualRange;
            }

            if (weapon == null || !isInRange)
            {
                return false;
            }
            // Line-of-effect checks for the actor's own position and for both step-out spots all
            // run while this lock is held.
            using (new MultiForceDummyTargetableLock(TacActor.Map.GetActors<TacticalActor>()))
            {
                // Check this position for line of effect issues
                if (CheckLineOfEffect(actorPos, weapon, target, simulation))
                {
                    shootPos = actorPos;
                    return true;
                }

                // Get cover info
                CoverInfo dirCoverInfo = CoverInfo.NoCover;
                Vector3 fireDir = Vector3.zero;
                // When the target is almost straight above or below (x and z of the direction near
                // zero), no cover direction is read. dirCoverInfo then stays NoCover, and stepping
                // out is skipped.
                if (!(Utl.IsZero(dirToTarget.x, 0.00001f) && Utl.IsZero(dirToTarget.z, 0.00001f)))
                {
                    fireDir = target.CoverDirection;
                    if (!(Utl.IsZero(fireDir.x, 0.00001f) && Utl.IsZero(fireDir.z, 0.00001f)))
                    {
                        // Characters that ignore covers never report cover here, so they never try
                        // step-out positions.
                        dirCoverInfo = UsesCovers ? TacMap.GetCoverInfoInDirection(actorPos, fireDir, Height) : CoverInfo.NoCover;
                    }
                }

                // NOT AN ELSE!
                if (dirCoverInfo.CoverType == CoverType.High)
                {
                    // Cross(up, fireDir) is the horizontal perpendicular to fireDir. For fireDir
                    // (0,0,1) it gives (1,0,0), so adding it moves right and subtracting it moves
                    // left.
                    Vector3 stepoutDir = Vector3.Cross(Vector3.up, fireDir).normalized;
                    float distRight = StepOutPathProcessor.GetStepoutDistance(TacActor, weapon, true);
                    float distLeft = StepOutPathProcessor.GetStepoutDistance(TacActor, weapon, false);
                    // A side with infinite step-out distance cannot step out, and in that case
                    // neither side is tried.
                    if (distRight != float.PositiveInfinity && distLeft != float.PositiveInfinity)
                    {
                        Vector3 right = actorPos + stepoutDir * distRight;
                        Vector3 left = actorPos - stepoutDir * StepOutPathProcessor.GetStepoutDistance(TacActor, weapon, false);

                        // Check the closest step out position first to the target
                        Vector3 closerSide = right;
                        Vector3 furtherSide = left;
                        // Squared distances are compared to try the side nearer the target first.
                        // On a tie, right stays the closer side.
                        if (Vector3.SqrMagnitude(targetPos - right) > Vector3.SqrMagnitude(targetPos - left))
                        {
                            closerSide = left;
                            furtherSide = right;
                        }

                        // IsValidStepOutPos may move the candidate onto the floor hit point, so
                        // the line-of-effect check and the returned shootPos use the snapped
                        // position.
                        if (IsValidStepOutPos(target, actorPos, ref closerSide) && CheckLineOfEffect(closerSide, weapon, target, simulation))
                        {
                            shootPos = closerSide;
                            return true;
                        }
                        else if (IsValidStepOutPos(target, actorPos, ref furtherSide) && CheckLineOfEffect(furtherSide, weapon, target, simulation))
                        {
                            shootPos = furtherSide;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when a shot from actorPos would reach the target. A clear trace counts, as
        /// does a hit exactly at the aimed point for position-targeting weapons, or a hit on the
        /// target's actor.
        /// </summary>
        private bool CheckLineOfEffect(Vector3 actorPos, Weapon weapon, TacticalAbilityTarget target, bool simulation)
        {

            TacticalAbilityTarget targetVariant = target;
            bool setTargetDummy = false;
            // In simulation the target's idle dummy stands in for it. The dummy is placed only if
            // it is not already active, and setTargetDummy records that this call owns it.
            if (simulation)
            {
                TacticalActor actorByDummy = target.GetTargetActor() as TacticalActor;
                if (actorByDummy)
                {
                    CharacterTargetDummy targetDummy = actorByDummy.TargetDummy;
                    if (!targetDummy.IsActive)
                    {
                        setTargetDummy = true;
                        targetDummy.PlaceForIdle(actorByDummy.Pos, false, true);
                    }
                    if (target.DamageReceiver is Addon targetAddon)
                    {
                        // A new target is built so that the DamageReceiver swap to the dummy's
                        // addon affects only targetVariant, not the caller's target.
                        targetVariant = new TacticalAbilityTarget(target);
                        targetVariant.DamageReceiver = (IDamageReceiver)targetDummy.GetDummyAddonRepresentation(targetAddon);
                    }
                }
            }


            // Deactivates only a dummy that this call placed, and runs on every exit path before
            // the result is judged, so no simulated dummy is left standing.
            void DeactivatePlacedDummy()
            {
                if (simulation && setTargetDummy)
                {
                    ((TacticalActor)target.GetTargetActor()).TargetDummy.Deactivate();
                }
            }

            Vector3 shootPos = GetShotOrigin(weapon, actorPos, targetVariant);
            // A NaN origin means GetShotOrigin could not measure the muzzle, for example when the
            // dummy weapon is invisible; that position is treated as unable to shoot.
            if (Utl.IsNaN(shootPos))
            {
                DeactivatePlacedDummy();
                return false;
            }

            Vector3 visionPoint = GetVisionPointAt(actorPos);
            // The segment from the eye to the muzzle must not pass through a wall. Otherwise the
            // muzzle would sit on the far side of geometry the actor cannot see through.
            if (IsWeaponClippingThroughWall(shootPos, visionPoint, out _))
            {
                DeactivatePlacedDummy();
                return false;
            }

            Vector3 shootAt = weapon.TargetPosition(target, shootPos, simulation);
            CastResult? castResult = weapon.TraceLineOfEffect(shootPos, shootAt, simulation);
            DeactivatePlacedDummy();

            // The trace result is read only after the dummy is removed. A missing result or a
            // missing collider means nothing blocked the shot.
            Collider collider = castResult.HasValue ? castResult.GetValueOrDefault().Collider : null;
            if (collider == null)
            {
                return true;
            }
            if (castResult.HasValue &&
                castResult.Value.IsValid && castResult.Value.HitIsValid && weapon.WeaponDef.CheckTargets(TargetResult.Position))
            {
                // For weapons that target positions, reaching the exact aimed point counts as
                // success even if a collider was hit there.
                if (Utl.Equals(castResult.Value.Point, shootAt))
                {
                    return true;
                }
            }

            if (target.DamageReceiver != null)
            {
                IDamageReceiver receiver = UnityUtil.GetComponentInParent<IDamageReceiver>(collider.transform, AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
                // Actors are compared, not receivers, so hitting any addon of the target's actor
                // counts. If no receiver is found above the collider, the result is false whenever
                // the target has an actor.
                return receiver?.GetActor() == target.DamageReceiver.GetActor();
            }

            // The non-null check stops a hit on an actor-less collider from matching a target that
            // has no actor, where both sides would otherwise be null.
            return (collider.transform.GetActorFromTransform<TacticalActorBase>() == target.Actor) && target.Actor != null;
        }

        /// <summary>
        /// Casts from the vision point toward the shot origin, limited to their distance, and
        /// reports the first blocking hit as clipPoint. Window panes are passed over unless
        /// windowsAreBlockers is set.
        /// </summary>
        public bool IsWeaponClippingThroughWall(Vector3 shootOrigin, Vector3 visionPoint, out Vector3 clipPoint, bool windowsAreBlockers = false)
        {
            // The shared static cast is configured once on first use; only the ray and the
            // distance change per call.
            if (_wallCast == null)
            {
                _wallCast = new PhysicsCast();
                _wallCast.SingleResult = true;
                _wallCast.SetOrderByDistance();
                _wallCast.LayerMask = UnityLayers.BlockingAll;
            }
            Vector3 fromVisionPointToWeapon = shootOrigin - visionPoint;
            _wallCast.Ray = new Ray(visionPoint, fromVisionPointToWeapon.normalized);
            _wallCast.MaxDistance = fromVisionPointToWeapon.magnitude;
            if (_wallCast.Cast())
            {
                if (windowsAreBlockers)
                {
                    clipPoint = _wallCast.Results[0].Point;
                    return true;
                }
                // Hits are ordered by distance, so the first hit not tagged "WindowPane" is the
                // nearest real wall.
                foreach (CastResult hit in _wallCast.Results)
                {
                    if (!hit.Hit.collider.CompareTag("WindowPane"))
                    {
                        clipPoint = hit.Point;
                        return true;
                    }
                }
            }

            clipPoint = Utl.Vector3NaN;
            return false;
        }

        /// <summary>
        /// Same eye-to-muzzle test as for walls, but only against the Characters layer and with
        /// IgnoreSelfFilter applied. It reports the first character hit as clipPoint.
        /// </summary>
        public bool IsWeaponClippingthroughCharacter(Vector3 shootOrigin, Vector3 visionPoint, out Vector3 clipPoint)
        {
            if (_charCast == null)
            {
                _charCast = new PhysicsCast();
                _charCast.SetOrderByDistance();
                _charCast.SingleResult = true;
                _charCast.LayerMask = UnityLayers.Characters;
            }
            // The filter is set on every call rather than only when the shared cast is created.
            _charCast.FilterPredicate = IgnoreSelfFilter;
            Vector3 fromVisionPointToWeapon = shootOrigin - visionPoint;
            _charCast.Ray = new Ray(visionPoint, fromVisionPointToWeapon.normalized);
            _charCast.MaxDistance = fromVisionPointToWeapon.magnitude;
            if (_charCast.Cast())
            {
                clipPoint = _charCast.Results[0].Point;
                return true;
            }

            clipPoint = Utl.Vector3NaN;
            return false;
        }

        /// <summary>
        /// Static, so every TacticalPerception instance shares these cast objects and overwrites
        /// their ray and distance on each use.
        /// </summary>
        private static PhysicsCast _wallCast;
        private static PhysicsCast _charCast;

        /// <summary>
        /// Accepts a step-out candidate only if it passes, in order: floor found below, floor close
        /// enough, standable, not fire or goo, reachable on the navmesh, and no cover between. On
        /// success shootPos is moved onto the floor point.
        /// </summary>
        private bool IsValidStepOutPos(TacticalAbilityTarget target, Vector3 actorPos, ref Vector3 shootPos)
        {
            // The floor cast starts half the actor's height above the candidate, so slightly
            // raised or lowered floors are still found.
            CastResult cr = TacMap.CastFirstFloorAt(shootPos + Vector3.up * Height * 0.5f, TacActor.TacticalNav.FloorLayers);
            if (!cr.HitIsValid)
            {
                return false;
            }
            // A squared distance is compared against Height * 0.1. For Height 2 the limit is 0.2,
            // so the floor must lie within about 0.447 units of the candidate.
            if ((shootPos - cr.Point).sqrMagnitude > Height * 0.1f)
            {
                return false;
            }
            if (!CanStandAt(cr.Point, null))
            {
                return false;
            }
            // Fire and goo voxels are looked up at the candidate position before it is snapped to
            // the floor.
            TacticalVoxel voxel = TacActor.TacticalLevel.VoxelMatrix.GetVoxel(shootPos);
            if (voxel?.GetVoxelType() == TacticalVoxelType.Fire || voxel?.GetVoxelType() == TacticalVoxelType.Goo)
            {
                return false;
            }
            // Uses only areas that are both allowed for this agent and walkable on the map. A
            // navmesh raycast hit between actor and candidate means the step is blocked.
            Base.Levels.Nav.NavAreas navAreas = Navigation.NavAreas & TacActor.Map.GetWalkableNavAreas();
            if (Navigation.INavMesh.Raycast(actorPos, shootPos, navAreas, ignoreNavObstacles: true))
            {
                return false;
            }

            // Any cover in the direction of the step, low or high, rejects the spot, because the
            // actor would have to cross it.
            if (TacMap.GetCoverInfoInDirection(actorPos, shootPos - actorPos, Height).CoverType != CoverType.None)
            {
                return false;
            }
            shootPos = cr.Point;
            return true;
        }

        /// <summary>
        /// This function gets the best pose at the given grid position
        /// If the target is assigned, the actor should be looking looking to it with it's cover direction
        /// Else, the best pose will be the actor standing on nontraversal low wall, else
        /// the nontraversal high wall, else just the actors current forward direction and the actors right will be the face direction.
        /// </summary>
        /// <param name="gridPos"></param>
        /// <returns></returns>
        public CoverPose GetBestIdleCoverPoseAt(Vector3 gridPos, bool searchForEnemy = true)
        {
            TacticalAbilityTarget enemy = null;
            if (TacActor.Equipments.SelectedWeapon != null & searchForEnemy)
            {
                // Only melee, direct line and cone weapons look for an enemy to face; other
                // delivery types leave enemy null.
                switch (TacActor.Equipments.SelectedWeapon.GetDamagePayload().DamageDeliveryType)
                {
                    case DamageDeliveryType.Melee:
                    case DamageDeliveryType.DirectLine:
                    case DamageDeliveryType.Cone:
                        enemy = GetBestEnemyTarget(gridPos, TacActor.Equipments.SelectedWeapon);
                        break;
                }
            }

            CoverPose coverPose;
            // The disabled-cover pose still faces the enemy, but the look-at target and weapon are
            // cleared because this is an idle pose.
            if (!UsesCovers)
            {
                // if the Character does not take advantage of covers, there is no point to calculate covers as all of them will be ignored.
                coverPose = GetPoseForDisabledCovers(gridPos, enemy, TacActor.Equipments.SelectedWeapon);
                coverPose.LookAtTarget = null;
                coverPose.LookAtUsedWeapon = null;
                return coverPose;
            }

            coverPose = new CoverPose { GridPos = gridPos };
            Vector3 targetDir = Vector3.zero;
            List<CoverInfo> coversAround = TacMap.GetCoversAround(gridPos, Height, true);
            if (enemy != null)
            {
                targetDir = (enemy.GetActorPosition() - gridPos).GetYFlatDirection();
                // Sorted in descending order of the dot product with the enemy direction, so the
                // cover facing the enemy most comes first. Example: facing the enemy gives 1,
                // sideways 0, away -1. List.Sort is not stable, so covers with equal dot products
                // may change order.
                coversAround.Sort((a, b) => Vector3.Dot(b.DirectionFromSource, targetDir).CompareTo(Vector3.Dot(a.DirectionFromSource, targetDir)));
            }

            // Low cover is preferred over high cover. With an enemy, the sort makes the
            // best-facing cover of that type win.
            coverPose.CoverInfo = coversAround.FirstOrDefault(cover => (cover.CoverType == CoverType.Low));
            if (coverPose.CoverInfo.CoverType == CoverType.None)
            {
                coverPose.CoverInfo = coversAround.FirstOrDefault(cover => (cover.CoverType == CoverType.High));
            }

            if (coverPose.CoverInfo.CoverType != CoverType.None)
            {
                // dirToVertical runs along the cover wall, to the right of the cover direction.
                // The face direction is chosen between it and its opposite.
                Vector3 dirToVertical = Vector3.Cross(Vector3.up, coverPose.CoverDir);
                CoverInfo rightSideCover = TacMap.GetCoverInfoInDirection(gridPos, dirToVertical, Height);
                CoverInfo leftSideCover = TacMap.GetCoverInfoInDirection(gridPos, -dirToVertical, Height);
                bool rightIsFurtherFromTarget = false;
                bool leftIsFurtherFromTarget = false;
                if (enemy != null)
                {
                    // When no step-out is needed, a side is preferred only if it is open and on
                    // the enemy's side. Otherwise the side toward the enemy's ShootFromPos is
                    // chosen, by its dot product with the direction from gridPos.
                    if (Utl.Equals(gridPos, enemy.ShootFromPos))
                    {
                        rightIsFurtherFromTarget = rightSideCover.CoverType == CoverType.None && Vector3.Dot(dirToVertical, targetDir) > 0;
                        leftIsFurtherFromTarget = leftSideCover.CoverType == CoverType.None && Vector3.Dot(dirToVertical, targetDir) < 0;
                    }
                    else {
                        Vector3 dirFromTargetToGrid = Vector3.Normalize(enemy.ShootFromPos - gridPos);
                        rightIsFurtherFromTarget = Vector3.Dot(dirToVertical, dirFromTargetToGrid) > 0;
                        leftIsFurtherFromTarget = Vector3.Dot(dirToVertical, dirFromTargetToGrid) < 0;
                    }
                }

                // Priority: side chosen from the enemy, then any open right side, then any open
                // left side. If both sides are blocked, the fallback depends on the front cover
                // type.
                if (rightIsFurtherFromTarget)
                {
                    coverPose.FaceDir = dirToVertical;
                }
                else if (leftIsFurtherFromTarget)
                {
                    coverPose.FaceDir = -dirToVertical;
                }

                else if (rightSideCover.CoverType == CoverType.None)
                {
                    coverPose.FaceDir = dirToVertical;
                }
                else if (leftSideCover.CoverType == CoverType.None)
                {
                    coverPose.FaceDir = -dirToVertical;
                }
                else
                {
                    // When both sides are blocked and the front is full cover, the pose switches
                    // to the right-side cover and faces away from it.
                    if (coverPose.CoverInfo.CoverType == CoverType.High)
                    {
                        // switch covers if the first cover is a full cover.
                        coverPose.CoverInfo = TacMap.GetCoverInfoInDirection(gridPos, dirToVertical, Height);
                        coverPose.FaceDir = -coverPose.CoverDir;
                    }
                    else
                    {
                        // With low front cover and both sides blocked, the actor faces right if
                        // right-side cover is low, otherwise left.
                        coverPose.FaceDir = rightSideCover.CoverType == CoverType.Low ? dirToVertical : -dirToVertical;
                    }
                }
            }
            else
            {
                if (enemy != null)
                {
                    // With no cover around, the enemy direction is snapped to an orthogonal grid
                    // direction. The cover info is read in that direction, and the actor faces it.
                    targetDir = TacticalMap.SnapToDirection(targetDir, TacticalMap.OrthogonalGridDirections);
                    coverPose.CoverInfo = TacMap.GetCoverInfoInDirection(gridPos, targetDir, Height);
                    coverPose.FaceDir = targetDir;
                }
                else
                {
                    // Without cover or an enemy, the cover info is read to the actor's snapped
                    // right, while the actor keeps facing its snapped forward.
                    Vector3 dirRight = TacticalMap.SnapToDirection(TacActor.transform.right, TacticalMap.OrthogonalGridDirections);
                    Vector3 dirFwd = TacticalMap.SnapToDirection(TacActor.transform.forward, TacticalMap.OrthogonalGridDirections);
                    coverPose.CoverInfo = TacMap.GetCoverInfoInDirection(gridPos, dirRight, Height);
                    coverPose.FaceDir = dirFwd;
                }
            }

            return coverPose;
        }

        /// <summary>
        /// This function gets the best pose at the given actor grid position with face direction to the target with the optionally used weapon.
        /// This function can use higher cover, even if an enemy is in the same height. That's because it is used as a preparation for shooting over the cover.
        /// </summary>
        /// <param name="gridPos"></param>
        /// <param name="target"></param>
        /// <param name="usedWeapon"></param>
        /// <returns></returns>
        public CoverPose GetBestFaceActorPoseAt(Vector3 gridPos, TacticalAbilityTarget target, Weapon usedWeapon)
        {
            if (!UsesCovers)
            {
                // if the Character does not take advantage of covers, there is no point to calculate covers as all of them will be ignored.
                return GetPoseForDisabledCovers(gridPos, target, usedWeapon);
            }

            CoverPose coverPose = new CoverPose
            {
                GridPos = gridPos,
                LookAtTarget = target,
                LookAtUsedWeapon = usedWeapon
            };
            // The cover direction is chosen relative to the target direction, and the cover info
            // read along it decides whether the pose will step out.
            Vector3 targetDir = (target.GetActorPosition() - gridPos).normalized;
            Vector3 coverDirection = GetCoverDirection(gridPos, targetDir);
            coverPose.CoverInfo = TacMap.GetCoverInfoInDirection(gridPos, coverDirection, Height);
            // Without a step-out, the actor faces the cover. With a step-out, it faces the
            // target's ShootFromPos instead.
            if (!coverPose.WillStepout)
            {
                coverPose.FaceDir = coverDirection;
            }
            else
            {
                coverPose.FaceDir = Vector3.Normalize(target.ShootFromPos - gridPos);
            }
            return coverPose;
        }

        /// <summary>
        /// Builds a cover-less pose whose facing is the flattened, normalized direction to the
        /// target. Without a target, it uses the direction of travel from the actor's position to
        /// gridPos. Example: actor at (0,0,0), gridPos (3,1,4) gives (0.6,0,0.8).
        /// </summary>
        private CoverPose GetPoseForDisabledCovers(Vector3 gridPos, TacticalAbilityTarget target, Weapon usedWeapon)
        {
            CoverPose coverPose = new CoverPose
            {
                GridPos = gridPos
            };
            coverPose.CoverInfo.CoverType = CoverType.None;
            if (target != null)
            {
                coverPose.CoverInfo.DirectionFromSource = target.GetActorPosition() - coverPose.GridPos;
            }
            else
            {
                // Within 0.1 units of the actor the travel direction is near zero and cannot be
                // normalized usefully, so the actor's current forward is used instead.
                coverPose.CoverInfo.DirectionFromSource = Utl.Equals(coverPose.GridPos, TacActor.Pos, 0.1f)
                    ? TacActor.transform.forward
                    : coverPose.GridPos - TacActor.Pos;
            }

            // Removing y keeps the face direction horizontal, even when the target or grid
            // position is higher or lower.
            coverPose.CoverInfo.DirectionFromSource.y = 0;
            coverPose.CoverInfo.DirectionFromSource = Vector3.Normalize(coverPose.CoverInfo.DirectionFromSource);
            coverPose.FaceDir = coverPose.CoverInfo.DirectionFromSource;
            coverPose.LookAtTarget = target;
            coverPose.LookAtUsedWeapon = usedWeapon;
            return coverPose;
        }

        /// <summary>
        /// Compares the height of the head slot's aim point above the actor's position with
        /// CrouchHeightThreshold. Example: an aim point 0.9 up with a threshold of 1.2 counts as
        /// crouching. Actors that ignore covers never count as crouching.
        /// </summary>
        public bool IsCrouching()
        {
            if (!UsesCovers)
            {
                return false;
            }

            return ((ItemSlot)TacActor.AddonsManager.RootAddon.FindAddonSlot(TacticalPerceptionDef.HeadSlot)).GetAimPoint().position.y - TacActor.Pos.y < TacticalPerceptionDef.CrouchHeightThreshold;
        }
        /// <summary>
        /// Get the shooting origin calculated by the offset, position and rotation for one actor, not considering the whole group it's dummy's position from which could be relevant in case of complex actors otherwise wrong projectile origins can be the result.
        /// </summary>
        /// <param name="weapon"></param>
        /// <param name="position"></param>
        /// <param name="target"></param>
        /// <param name="projectileOrigin"></param>
        /// <param name="shootPointIndex"></param>
        /// <returns></returns>
        public Vector3 GetShotOrigin(Weapon weapon, Vector3 position, TacticalAbilityTarget target, string projectileOrigin = null, int shootPointIndex = 0)
        {
            // The actor's own dummy is posed as if shooting from position at target, so the origin
            // reflects that pose rather than the actor's current one.
            TargetDummy.PlaceForShooting(weapon, position, target, false);
            Addon weaponAddon = TargetDummy.GetDummyAddonRepresentation(weapon);
            if (!weaponAddon.IsVisible)
            {
                Debug.LogError($"Trying to get shoot origin of {weapon} for {name}, but the dummy representation is not visible. Visuals might be missing or inaccurate.", this);
                return Utl.Vector3NaN;
            }
            if (string.IsNullOrEmpty(projectileOrigin))
            {
                // An empty or null projectileOrigin falls back to the origin named by the weapon's
                // damage payload.
                projectileOrigin = weapon.GetDamagePayload().ProjectileOrigin;
            }
            // ElementAt throws ArgumentOutOfRangeException if shootPointIndex is not smaller than
            // the number of matching transforms. The dummy is deactivated only after the position
            // has been read.
            Vector3 shotOrigin = weaponAddon.FindTransforms(projectileOrigin).ElementAt(shootPointIndex).position;
            TargetDummy.Deactivate();
            return shotOrigin;
        }
    }
}
