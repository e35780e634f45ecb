/*
 * Picks which child camera of a Cinemachine ClearShot rig frames a tactical orbit shot by
 * rewriting the children's priorities on each parameter update. An Orbit hint passes director
 * params to SetOrbitParams. That method derives an OrbitParams, which may be flipped to orbit the
 * target. It then casts from each child camera's estimated position to fill CameraObstructions,
 * and starts two coroutines that swing the LookAt point and the CurrentActor facing along curves.
 * UpdateParams resets base priorities and scales them by unit, pose, equipment, shoot-animation
 * and shot-angle modifiers. It zeroes cameras excluded by a peek or step-out and adds obstruction
 * bonuses for ClearShot to compare.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Cameras;
using Base.Cameras.CameraNodes;
using Base.Core;
using Base.Levels;
using Base.Utils.Maths;
using Cinemachine;
using Cinemachine.Utility;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View;
using UnityEngine;
using UnityEngine.Serialization;
using PhoenixPoint.Common.Utils;
using Utils = PhoenixPoint.Common.Utils;

namespace PhoenixPoint.Tactical.Cameras
{
    public class CMClearShotOrbitCamera : CameraBehavior
    {
        /// <summary>
        /// Obstruction bonuses form tiers: a fully clear camera gains 10,000,000, otherwise up to
        /// 1,000,000 for the shooter part plus up to 100,000 scaled by how far the target ray gets;
        /// GetCameraPriority adds them after base priorities are clamped to [0, 10,000,000].
        /// </summary>
        private readonly int _notObstructedPriority = 10000000;
        private readonly int _shooterNotObstructedPriority = 1000000;
        private readonly int _targetNotObstructedPriority = 100000;

        /// <summary>
        /// Base priorities written back onto the listed cameras in Awake and at the start of each
        /// UpdateParams, so the multipliers applied afterwards start from the same values every
        /// update instead of compounding.
        /// </summary>
        public CameraInitialPriorities[] InitialPriorities = new CameraInitialPriorities[0];
        public CinemachineClearShot CinemachineClearShotCamera =>
            VirtualCameraBase as CinemachineClearShot;
        /// <summary>
        /// Live child of the ClearShot rig, or, when none is live, the first
        /// CinemachineVirtualCamera found in its hierarchy.
        /// </summary>
        public override CinemachineVirtualCamera VirtualCamera => CinemachineClearShotCamera.LiveChild as CinemachineVirtualCamera ??
           CinemachineClearShotCamera.GetComponentInChildren<CinemachineVirtualCamera>();
        public CinemachineVirtualCamera FirstPersonCamera;

        /// <summary>
        /// Transform placed on the orbited actor and turned toward the ground projection of
        /// CurrentActorLookingAt by UpdateCurrentActor.
        /// </summary>
        public Transform CurrentActor;

        /// <summary>
        /// Rebuilt from the cached director params on every read, so each access allocates a new
        /// OrbitParams; it is null until a hint sets the params, and again after OnActivate clears
        /// them.
        /// </summary>
        public OrbitParams _orbitParams => GetOrbitParams(_tacOrbitCamDirectorParams);

        /// <summary>
        /// Radius of the sphere InsideColliderTest places at each estimated camera position.
        /// </summary>
        public float CheckSphereRadius = 0.2f;
        /// <summary>
        /// Hits closer than this to the target point are ignored by TargetObstructedTest; with 1.0,
        /// a wall 0.8 m from the aim point does not count as blocking.
        /// </summary>
        public float MinimalDistanceToIgnoreObstacles = 1.0f;

        /// <summary>
        /// This is casted POINT from player camera to target
        /// </summary>
        private Vector3 CurrentTarget
        {
            get => CinemachineClearShotCamera.LookAt.position;
            set => CinemachineClearShotCamera.LookAt.position = value;
        }

        public TargetType TargetPoint;
        public Vector3 TargetOffset;
        /// <summary>
        /// Blend curve for the look-at point: its time axis is read as seconds since the transition
        /// began, its value as the interpolation factor, and the transition lasts the span between
        /// its first and last keys.
        /// </summary>
        public AnimationCurve TargetSwitching;

        public Vector3 CurrentActorLookingAt { get; set; } = Vector3.forward;
        /// <summary>
        /// Same kind of curve, driving the turn of CurrentActorLookingAt.
        /// </summary>
        public AnimationCurve CurrentActorRotating;

        /// <summary>
        /// Drops the vertical component, e.g. (3, 2, 5) becomes (3, 0, 5).
        /// </summary>
        private Vector3 CurrentTargetGroundProjection => CurrentTarget - Vector3.Dot(CurrentTarget, Vector3.up) * Vector3.up;

        private Vector3 CurrentActorLookingAtGroundProjection => CurrentActorLookingAt - Vector3.Dot(CurrentActorLookingAt, Vector3.up) * Vector3.up;

        [Header("CinemachineClearShot time settings overrides:")]
        public ClearShotCameraSettings NoChosenCamera;
        public ClearShotCameraSettings TimeSettingsInTransition;
        public ClearShotCameraSettings TimeSettingsStill;
        public float DelayAfterTransitionEnd;

        [Header("Priority modifiers:")]
        public IdleAbility.Peek PeekPose;
        public IdleAbility.Peek StepoutPose;
        public PoseModifiers[] PosePriorityModifiers;
        public UnitPriorityModifiers[] UnitTypePriorityModifiers;
        /// <summary>
        /// SelectedWeapon, ShootingAngle and CurrentShootAnimAction are recomputed in UpdateParams
        /// and serve as keys or inputs for the matching modifier arrays.
        /// </summary>
        public EquipmentDef SelectedWeapon;
        public EquipmentPriorityModifiers[] SelectedEquipmentPriorityModifiers;
        public float ShootingAngle;
        public ShootDirectionPriorityModifiers[] ShootDirectionModifiers;
        public TacActorShootAnimActionDef CurrentShootAnimAction;
        public AnimActionModifier[] AnimActionModifiers;

        [Header("Camera Shake Settings")]
        public bool UpdateNoiseSettingsDuringPlay = false;
        public OrbitCameraNoiseSettings NoiseSettings;

        [Header("Save During Play Settings:")]
        public string PrefabPathPrefix;
        public GameObject OrbitCameraPrefab;

        private TacOrbitCamDirectorParams _tacOrbitCamDirectorParams;

        /// <summary>
        /// True only if LateUpdate stamped the immediately preceding frame; a single missed frame
        /// makes it false.
        /// </summary>
        public bool ActiveLastFrame => _lastframeActive == UnityEngine.Time.frameCount - 1;
        protected override bool AnimateCameraParams => false;

        private Sphere _collisionDetectionSphere;

        private int _lastframeActive = -1;

        /// <summary>
        /// Normalized direction from orbit origin to target, set by SetOrbitParams and read by
        /// ShootDirVerticalAngle.
        /// </summary>
        private Vector3 _shootDirection = Vector3.forward;

        /// <summary>
        /// Handles of the two running transition coroutines, kept so a new orbit request can stop
        /// them before starting replacements.
        /// </summary>
        private IUpdateable _transitionTarget;
        private IUpdateable _transitionCurrentActorLookAt;

        /// <summary>
        /// Refreshes the cached sphere from CheckSphereRadius on each call, so radius edits apply
        /// to the next cast; the center is always set to zero.
        /// </summary>
        private Sphere GetCollisionSphere()
        {
            _collisionDetectionSphere.c = Vector3.zero;
            _collisionDetectionSphere.r = CheckSphereRadius;

            return _collisionDetectionSphere;
        }

        public void LateUpdate()
        {
            _lastframeActive = UnityEngine.Time.frameCount;
        }

        public override void OnActivate(bool activate)
        {
            base.OnActivate(activate);

            // Cached params are cleared only when activating after at least one inactive frame;
            // _orbitParams then reads null, so the next SetOrbitParams cannot match it and
            // rebuilds all state.
            if (!activate || ActiveLastFrame)
            {
                return;
            }

            _tacOrbitCamDirectorParams = null;
        }

        /// <summary>
        /// Places CurrentActor on the orbited actor and faces it toward the horizontal look-at
        /// point; with no params or no actor the transform is left as is.
        /// </summary>
        private void UpdateCurrentActor(OrbitParams orbitParams)
        {
            if (orbitParams == null)
            {
                return;
            }

            var view = orbitParams.Actor;
            if (view == null)
            {
                return;
            }

            CurrentActor.transform.position = view.Pos;
            CurrentActor.transform.rotation = Quaternion.LookRotation(CurrentActorLookingAtGroundProjection -
                                                                      view.Pos);
        }

        /// <summary>
        /// Priorities are reset to initial values and scaled by each matching modifier set in turn,
        /// flooring after each multiply. Excluded cameras are zeroed, then obstruction bonuses are
        /// added. Example: base 100 with unit coefficient 1.5 gives 150, then equipment coefficient
        /// 0.5 gives 75.
        /// </summary>
        protected override void UpdateParams()
        {
            foreach (var info in InitialPriorities)
            {
                info.VCam.Priority = info.Priority;
            }

            var actor = _orbitParams.Actor;
            // Unit type priority modifiers
            var unitTypePriorityModifiers = UnitTypePriorityModifiers.FirstOrDefault(x => x.UnitType == actor?.TacticalActorViewBase.TacticalActorViewBaseDef);
            if (unitTypePriorityModifiers != null)
            {
                foreach (var multiplier in unitTypePriorityModifiers.Multipliers)
                {
                    multiplier.VCam.Priority = Mathf.FloorToInt(multiplier.VCam.Priority * multiplier.Coefficient);
                }
            }

            // Pose priority modifiers
            StepoutPose = Stepout;
            // A step-out takes precedence; PeekPose reflects the idle peek only when there is no
            // step-out.
            PeekPose = StepoutPose == IdleAbility.Peek.None ? Peeking : IdleAbility.Peek.None;
            var poseModifier = PosePriorityModifiers.FirstOrDefault(x => x.Peek == PeekPose);
            if (poseModifier != null)
            {
                foreach (var multiplier in poseModifier.Multipliers)
                {
                    multiplier.VCam.Priority = Mathf.FloorToInt(multiplier.VCam.Priority * multiplier.Coefficient);
                }

                if (PeekPose != IdleAbility.Peek.None)
                {
                    // While peeking, every direct child camera not listed in the matching pose
                    // modifier is zeroed, so only listed cameras stay eligible.
                    foreach (var cam in GetChildCameras())
                    {
                        if (!poseModifier.Multipliers.Any(x => x.VCam == cam))
                        {
                            cam.Priority = 0;
                        }
                    }
                }
            }

            if (PeekPose == IdleAbility.Peek.None &&
                StepoutPose != IdleAbility.Peek.None)
            {
                // Cameras whose follow offset has x <= 0 count as left, centered ones included. A
                // right step-out zeroes the x > 0 cameras and a left step-out zeroes the rest. An
                // offset of (1.5, 2, -3) therefore survives only a left step-out.
                Func<CinemachineVirtualCamera, bool> leftChildCamerasPredicate = cam =>
                    Vector3.Dot(cam.GetCinemachineComponent<CinemachineTransposer>().m_FollowOffset, Vector3.right) <= 0;
                var childCameras = GetChildCameras();
                if (StepoutPose == IdleAbility.Peek.Right)
                {
                    foreach (var cam in childCameras.Where(cam => !leftChildCamerasPredicate(cam)))
                    {
                        cam.Priority = 0;
                    }
                }
                else if (StepoutPose == IdleAbility.Peek.Left)
                {
                    foreach (var cam in childCameras.Where(leftChildCamerasPredicate))
                    {
                        cam.Priority = 0;
                    }
                }
            }

            // Current equipment priority modifiers
            var tacticalActor = actor as TacticalActor;
            // Equipment from the ability target wins; the actor's currently selected equipment is
            // the fallback.
            var selectedEquipment = _tacOrbitCamDirectorParams?.AbilityTarget?.Equipment;
            if (selectedEquipment == null && tacticalActor != null)
            {
                selectedEquipment = tacticalActor.Equipments.SelectedEquipment;
            }

            if (selectedEquipment != null)
            {
                SelectedWeapon = selectedEquipment.EquipmentDef;
                var equimentPriorityModifier =
                    SelectedEquipmentPriorityModifiers.FirstOrDefault(x => x.Equipment == selectedEquipment.EquipmentDef);
                if (equimentPriorityModifier != null)
                {
                    foreach (var multiplier in equimentPriorityModifier.Multipliers)
                    {
                        multiplier.VCam.Priority = Mathf.FloorToInt(multiplier.VCam.Priority * multiplier.Coefficient);
                    }
                }
            }
            else
            {
                SelectedWeapon = null;
            }

            // The shoot animation is looked up only for a living tactical actor with a selected
            // weapon; otherwise the anim-action modifiers below are skipped.
            if (tacticalActor != null && tacticalActor.IsAlive && tacticalActor.Equipments.SelectedWeapon != null)
            {
                CurrentShootAnimAction = actor.ActorAnimActions.GetAnimAction<TacActorShootAnimActionDef>(
                    TacActorShootAnimActionDef.MakeContext(tacticalActor, tacticalActor.Equipments.SelectedWeapon));
            }
            else
            {
                CurrentShootAnimAction = null;
            }

            // Current anim action priority modifiers
            if (CurrentShootAnimAction != null)
            {
                var animActionModifiers =
                    AnimActionModifiers.FirstOrDefault(x => x.ShootAnimAction == CurrentShootAnimAction);
                if (animActionModifiers != null)
                {
                    foreach (var multiplier in animActionModifiers.Multipliers)
                    {
                        multiplier.VCam.Priority = Mathf.FloorToInt(multiplier.VCam.Priority * multiplier.Coefficient);
                    }
                }
            }

            // Shoot direction priority modifiers
            ShootingAngle = ShootDirVerticalAngle();
            // A modifier applies only if every condition holds, so an empty Conditions array
            // always applies; GreaterOrEqual 10 plus LessOrEqual 45 matches shots aimed 10 to 45
            // degrees upward.
            foreach (var modifier in ShootDirectionModifiers)
            {
                bool satisfied = true;
                foreach (var c in modifier.Conditions)
                {
                    if (!c.Satisfied(ShootingAngle))
                    {
                        satisfied = false;
                    }
                }

                if (satisfied)
                {
                    foreach (var multiplier in modifier.Multipliers)
                    {
                        multiplier.VCam.Priority = Mathf.FloorToInt(multiplier.VCam.Priority * multiplier.Coefficient);
                    }
                }
            }

            // Obstruction type priority modifiers
            foreach (var cam in GetChildCameras())
            {
                // Cameras already at zero from the pose rules or a zero coefficient are skipped,
                // so obstruction bonuses cannot revive them.
                if (cam.Priority != 0)
                {
                    // Clamping caps the base at the clear-shot tier value before the bonus is
                    // added.
                    cam.Priority = Global.Clamp(cam.Priority, 0, _notObstructedPriority);
                    cam.Priority += GetCameraPriority(cam);
                }
            }

            UpdateCurrentActor(_orbitParams);

            #region Updates Camera Shake Settings
            if (UpdateNoiseSettingsDuringPlay)
            {
                UpdateCameraNoise();
            }
            #endregion
        }

        /// <summary>
        /// Applies base priorities and noise settings before the base class initializes.
        /// </summary>
        protected override void Awake()
        {
            foreach (var info in InitialPriorities)
            {
                info.VCam.Priority = info.Priority;
            }
            UpdateCameraNoise();

            base.Awake();
        }

        /// <summary>
        /// Copies director params into OrbitParams. If the current director node is an OrbitCamDef
        /// whose origin is the target, the orbit is re-centred on the target with no step-out and
        /// IsFlipped set. If its target is the origin, the shooter becomes the look target. With
        /// both, the camera orbits the target while looking back at the shooter.
        /// </summary>
        private OrbitParams GetOrbitParams(TacOrbitCamDirectorParams tacOrbitCamDirectorParams)
        {
            if (tacOrbitCamDirectorParams == null)
            {
                return null;
            }

            OrbitParams result = new OrbitParams();
            result.Actor = tacOrbitCamDirectorParams.Actor;
            result.Origin = tacOrbitCamDirectorParams.Origin;
            result.OriginPoint = tacOrbitCamDirectorParams.OriginPosition;
            result.StepOutPos = tacOrbitCamDirectorParams.StepoutPosition;
            result.TargetActor = tacOrbitCamDirectorParams.TargetActor;
            result.Target = tacOrbitCamDirectorParams.Target;
            result.TargetPoint = tacOrbitCamDirectorParams.TargetPosition;

            if (!(tacOrbitCamDirectorParams.CurrentDirectorNode is OrbitCamDef def))
            {
                return result;
            }

            if (def.Origin == DirectorParamsTransform.Target)
            {
                result.Actor = tacOrbitCamDirectorParams.TargetActor;
                result.Origin = tacOrbitCamDirectorParams.Target;
                result.OriginPoint = tacOrbitCamDirectorParams.TargetPosition;
                result.StepOutPos = Utl.Vector3NaN;
                result.IsFlipped = true;
            }

            if (def.Target == DirectorParamsTransform.Origin)
            {
                result.TargetActor = tacOrbitCamDirectorParams.Actor;
                result.Target = tacOrbitCamDirectorParams.Origin;
                result.TargetPoint = tacOrbitCamDirectorParams.OriginPosition;
            }

            return result;
        }

        /// <summary>
        /// Copies NoiseSettings onto each direct child camera that has a Perlin noise component;
        /// others are left untouched.
        /// </summary>
        private void UpdateCameraNoise()
        {
            foreach (var cam in GetChildCameras())
            {
                CinemachineBasicMultiChannelPerlin noise = cam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
                if (noise != null)
                {
                    noise.m_NoiseProfile = NoiseSettings.NoiseProfile;
                    noise.m_AmplitudeGain = NoiseSettings.AmplitudeGain;
                    noise.m_FrequencyGain = NoiseSettings.FrequencyGain;
                }
            }
        }

        /// <summary>
        /// Interpolates direction by rotation and length separately, so the point swings around the
        /// center instead of cutting straight across; lengths 4 and 8 at t = 0.5 give a vector of
        /// length 6 halfway along the arc.
        /// </summary>
        private Vector3 Qlerp(Vector3 from, Vector3 to, float t, Vector3 up)
        {
            var fromRot = Quaternion.FromToRotation(Vector3.forward, from);
            var toRot = Quaternion.FromToRotation(Vector3.forward, to);
            var lerpRot = fromRot.SlerpWithReferenceUp(toRot, t, up);
            var lerpVec = lerpRot * Vector3.forward;
            return lerpVec * Mathf.Lerp(from.magnitude, to.magnitude, t);
        }

        /// <summary>
        /// Signed elevation of the shot in degrees: positive when aiming upward, negative downward;
        /// direction (0, 1, 1) normalized gives 45, and a level shot gives 0.
        /// </summary>
        private float ShootDirVerticalAngle()
        {
            var shootDirGroundProjection = _shootDirection - Vector3.Dot(_shootDirection, Vector3.up) * Vector3.up;
            var shootDirVerticalAngle = Vector3.SignedAngle(shootDirGroundProjection, _shootDirection,
                Vector3.Cross(shootDirGroundProjection, Vector3.up).normalized);
            return shootDirVerticalAngle;
        }

        /// <summary>
        /// Only the Orbit hint is handled; its param is cast to TacOrbitCamDirectorParams, so a
        /// param of another type throws InvalidCastException.
        /// </summary>
        public override bool HandleHint(CameraHint hint, object param)
        {
            if (hint == CameraHint.Orbit)
            {
                SetOrbitParams((TacOrbitCamDirectorParams)param);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Non-None only when the orbit is flipped or has a step-out position, in which case it
        /// reports the same side as Peeking.
        /// </summary>
        private IdleAbility.Peek Stepout
        {
            get
            {
                if (!_orbitParams.IsFlipped && Utl.IsNaN(_orbitParams.StepOutPos))
                {
                    return IdleAbility.Peek.None;
                }

                return Peeking;
            }
        }

        /// <summary>
        /// A pending cover pose takes precedence over the current peek pose; non-tactical actors
        /// report None.
        /// </summary>
        private IdleAbility.Peek Peeking
        {
            get
            {
                var idleAbility = (_orbitParams.Actor as TacticalActor)?.IdleAbility;

                if (idleAbility == null)
                {
                    return IdleAbility.Peek.None;
                }

                var pendingPose = idleAbility.PendingPose;
                return pendingPose == null
                    ? idleAbility.PeekPose
                    : IdleAbility.CalculatePeekPose((CoverPose) pendingPose);
            }
        }

        /// <summary>
        /// Swings the LookAt point from its current position to targetPos around the orbit origin,
        /// or around CurrentActor when there are no params. ClearShot timing is re-applied every
        /// frame. Once the blend ends and DelayAfterTransitionEnd seconds pass, the still timing is
        /// applied.
        /// </summary>
        private IEnumerator<NextUpdate> TransitionTarget(Vector3 targetPos)
        {
            Vector3 rotationCenter;
            if (_orbitParams == null)
            {
                rotationCenter = CurrentActor.transform.position;
            }
            else
            {
                rotationCenter = _orbitParams.OriginPosition;
            }

            var initialDir = CurrentTarget - rotationCenter;
            var finalDir = targetPos - rotationCenter;

            var startTime = (float)Time.Now;
            var duration = 0f;
            // The curve is sampled at elapsed seconds starting from zero, while the loop lasts the
            // first-to-last key span; the do-while gives at least one frame even for a single-key
            // curve.
            var targetSwitchingDuration = TargetSwitching.keys[TargetSwitching.keys.Length - 1].time - TargetSwitching.keys[0].time;
            do
            {
                if (CinemachineClearShotCamera.LiveChild == null)
                {
                    NoChosenCamera.Apply(CinemachineClearShotCamera);
                }
                else
                {
                    TimeSettingsInTransition.Apply(CinemachineClearShotCamera);
                }

                duration = (float)(Time.Now - startTime);
                var t = TargetSwitching.Evaluate(duration);
                CurrentTarget = Qlerp(initialDir, finalDir, t, Vector3.up) + rotationCenter;
                yield return NextUpdate.NextFrame;

            } while (duration <= targetSwitchingDuration);

            startTime = (float)Time.Now;
            while ((Time.Now - startTime) < DelayAfterTransitionEnd)
            {
                yield return NextUpdate.NextFrame;
            }

            TimeSettingsStill.Apply(CinemachineClearShotCamera);
        }

        /// <summary>
        /// Same arc blend for CurrentActorLookingAt, with directions taken from CurrentActor's
        /// position at start and the result re-anchored to the actor's current position each frame.
        /// </summary>
        private IEnumerator<NextUpdate> TransitionCurrentActorLookAt(Vector3 actorLookAt)
        {
            var initialDir = CurrentActorLookingAt - CurrentActor.transform.position;
            var finalDir = actorLookAt - CurrentActor.transform.position;

            var startTime = (float)Time.Now;
            var duration = 0f;
            var actorRotatingDuration = CurrentActorRotating.keys[CurrentActorRotating.keys.Length - 1].time - CurrentActorRotating.keys[0].time;
            do
            {
                duration = (float)(Time.Now - startTime);
                var t = CurrentActorRotating.Evaluate(duration);
                CurrentActorLookingAt = Qlerp(initialDir, finalDir, t, Vector3.up) + CurrentActor.position;
                yield return NextUpdate.NextFrame;

            } while (duration <= actorRotatingDuration);
        }

        #region Obstructions

        /// <summary>
        /// Latest obstruction results per child camera, filled by UpdateShotQualities on each new
        /// orbit request and read by GetCameraPriority; each camera's list is reused across
        /// requests.
        /// </summary>
        public Dictionary<CinemachineVirtualCameraBase, List<ObstructionTypeWithPriority>> CameraObstructions = new Dictionary<CinemachineVirtualCameraBase, List<ObstructionTypeWithPriority>>();

        /// <summary>
        /// One cast object shared by all three tests; each test resets it and clears its results
        /// before configuring it.
        /// </summary>
        private PhysicsCast _obstructionCast = new PhysicsCast();

        /// <summary>
        /// Only direct children of the ClearShot rig, inactive ones included; deeper descendants
        /// are excluded.
        /// </summary>
        private IEnumerable<CinemachineVirtualCamera> GetChildCameras()
        {
            return CinemachineClearShotCamera.GetComponentsInChildren<CinemachineVirtualCamera>(true).Where(x => x.transform.parent == CinemachineClearShotCamera.transform);
        }

        /// <summary>
        /// Zero-length sphere cast at the camera position against blocking, camera-collider and
        /// character layers; any result means the camera sits inside geometry. The priority out
        /// value is always 0.
        /// </summary>
        private bool InsideColliderTest(Vector3 cameraPosition, Vector3 target, TacticalActorBase shooterActor, TacticalActorBase targetActor, out float priority)
        {
            priority = 0;
            LayerMask layerMask = Utils.UnityLayers.BlockingAll | Utils.UnityLayers.CameraCollider | Utils.UnityLayers.Characters;
            _obstructionCast.Reset();
            _obstructionCast.Results.Clear();
            _obstructionCast.LayerMask = (int)layerMask;
            _obstructionCast.Sphere = GetCollisionSphere();
            _obstructionCast.Ray.origin = cameraPosition;
            _obstructionCast.MaxDistance = 0;
            _obstructionCast.CastAndReset();
            if (_obstructionCast.HasResults)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Line cast from camera to target point that reports where the first result lies as a
        /// fraction of the full distance.
        /// </summary>
        private bool TargetObstructedTest(Vector3 cameraPosition, Vector3 target, TacticalActorBase shooterActor, TacticalActorBase targetActor, out float priority)
        {
            priority = 0;
            LayerMask layerMask = Utils.UnityLayers.BlockingAll | Utils.UnityLayers.CameraCollider;
            _obstructionCast.Reset();
            _obstructionCast.Results.Clear();
            _obstructionCast.LayerMask = (int)layerMask;
            if (targetActor != null)
            {
                // A hit is ignored when it belongs to the target actor or to a structural target's
                // own colliders. It is also ignored when it lies within
                // MinimalDistanceToIgnoreObstacles of the target point.
                _obstructionCast.FilterPredicate =
                    x =>
                    {
                        var damageReceiver = x.Collider.GetComponentInParent<IDamageReceiver>();
                        TacticalActorBase collisionActor = null;
                        if (damageReceiver != null)
                        {
                            collisionActor = damageReceiver.GetActor();
                        }

                        if (collisionActor == targetActor)
                        {
                            return false;
                        }

                        if (targetActor is Entities.StructuralTargets.StructuralTarget structuralTarget)
                        {
                            if (structuralTarget.GetColliders().Contains(x.Collider))
                            {
                                return false;
                            }
                        }

                        return (target - x.Point).sqrMagnitude > (MinimalDistanceToIgnoreObstacles * MinimalDistanceToIgnoreObstacles);
                    };
            }

            _obstructionCast.SetLine(cameraPosition, target);
            _obstructionCast.CastAndReset();
            if (_obstructionCast.HasResults)
            {
                var dist = (target - cameraPosition).magnitude;
                var r = _obstructionCast.Results[0];
                var dr = (cameraPosition - r.Point).magnitude;
                // With the target 10 m away and the first result 4 m from the camera this gives
                // 0.4; a hit near the target scores close to 1.
                priority = dr / dist;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Line cast to the shooter's vision point against blocking geometry only, so characters in
        /// between do not count; priority stays 0.
        /// </summary>
        private bool ShooterObstructedTest(Vector3 cameraPosition, Vector3 target, TacticalActorBase shooterActor, TacticalActorBase targetActor, out float priority)
        {
            priority = 0;
            _obstructionCast.Reset();
            _obstructionCast.Results.Clear();
            _obstructionCast.LayerMask = (int)Utils.UnityLayers.BlockingAll;
            _obstructionCast.SetLine(cameraPosition, shooterActor.VisionPoint);
            _obstructionCast.CastAndReset();
            if (_obstructionCast.HasResults)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An inside-collider result is exclusive and stops further tests; target and shooter
        /// obstruction can both be recorded, and None with priority 1 is added only when neither
        /// was found.
        /// </summary>
        private void FillObstructionTypes(Vector3 cameraPosition, Vector3 target, TacticalActorBase shooterActor, TacticalActorBase targetActor, List<ObstructionTypeWithPriority> obstructionTypes)
        {
            obstructionTypes.Clear();
            float priority = 0;
            if (InsideColliderTest(cameraPosition, target, shooterActor, targetActor, out priority))
            {
                obstructionTypes.Add(new ObstructionTypeWithPriority() { Type = ObstructionType.InsideCollider, Priority = priority });
                return;
            }

            if (TargetObstructedTest(cameraPosition, target, shooterActor, targetActor, out priority))
            {
                obstructionTypes.Add(new ObstructionTypeWithPriority() { Type = ObstructionType.TargetObstructed, Priority = priority });
            }

            if (ShooterObstructedTest(cameraPosition, target, shooterActor, targetActor, out priority))
            {
                obstructionTypes.Add(new ObstructionTypeWithPriority() { Type = ObstructionType.ShooterObstructed, Priority = priority });
            }

            if (obstructionTypes.Any())
            {
                return;
            }

            obstructionTypes.Add(new ObstructionTypeWithPriority() { Type = ObstructionType.None, Priority = 1 });
        }

        /// <summary>
        /// No entry or an inside-collider result gives 0 and a clear camera gives 10,000,000.
        /// Otherwise the bonus is a shooter part plus a target part, each full when that
        /// obstruction is absent.
        /// </summary>
        public int GetCameraPriority(CinemachineVirtualCamera camera)
        {
            if (!CameraObstructions.TryGetValue(camera, out var obstructionTypes))
            {
                return 0;
            }

            if (obstructionTypes.Any(x => x.Type == ObstructionType.InsideCollider))
            {
                return 0;
            }

            if (obstructionTypes.Any(x => x.Type == ObstructionType.None))
            {
                return _notObstructedPriority;
            }

            int priority = 0;
            var shooterNotObstructed = obstructionTypes.FirstOrDefault(x => x.Type == ObstructionType.ShooterObstructed);
            if (shooterNotObstructed != null)
            {
                // Fractions are floored to tenths before scaling; since ShooterObstructedTest
                // leaves its priority at 0, an obstructed shooter adds 0 while a clear one adds
                // the full 1,000,000.
                priority += Mathf.FloorToInt(_shooterNotObstructedPriority * Mathf.FloorToInt(shooterNotObstructed.Priority * 10) / 10f);
            }
            else
            {
                priority += _shooterNotObstructedPriority;
            }

            var targetNotObstructed = obstructionTypes.FirstOrDefault(x => x.Type == ObstructionType.TargetObstructed);
            if (targetNotObstructed != null)
            {
                // A target fraction of 0.55 floors to 0.5 and adds 50,000.
                priority += Mathf.FloorToInt(_targetNotObstructedPriority * Mathf.FloorToInt(targetNotObstructed.Priority * 10) / 10f);
            }
            else
            {
                priority += _targetNotObstructedPriority;
            }

            return priority;
        }

        /// <summary>
        /// Each child camera's world position is estimated from the step-out point (when set and
        /// not flipped) or the shooter position. Its transposer offset is rotated to face the
        /// target horizontally and added. Obstruction types are then recorded for that position.
        /// </summary>
        private void UpdateShotQualities(OrbitParams orbitParams)
        {
            TacticalActorBase self = orbitParams.Actor;
            TacticalActorBase target = orbitParams.TargetActor;
            var from = self.Pos;
            if (!orbitParams.IsFlipped && !Utl.IsNaN(orbitParams.StepOutPos))
            {
                from = orbitParams.StepOutPos;
            }

            var fromToCameraOffset = orbitParams.TargetPosition - from;
            // The vertical part is removed so the rotation is yaw only and camera offsets stay
            // level.
            fromToCameraOffset = fromToCameraOffset - Vector3.Dot(fromToCameraOffset, Vector3.up) * Vector3.up;
            var rotation = Quaternion.LookRotation(fromToCameraOffset.normalized);

            foreach (var cam in GetChildCameras())
            {
                var transposer = cam.GetCinemachineComponent<CinemachineTransposer>();
                var pos = from + rotation * transposer.EffectiveOffset;
                List<ObstructionTypeWithPriority> obstructionTypes = null;
                if (!CameraObstructions.TryGetValue(cam, out obstructionTypes))
                {
                    obstructionTypes = new List<ObstructionTypeWithPriority>();
                    CameraObstructions[cam] = obstructionTypes;
                }

                FillObstructionTypes(pos, orbitParams.TargetPosition, self, target, obstructionTypes);
            }
        }

        #endregion

        /// <summary>
        /// Stops whichever transitions are running and clears both handles.
        /// </summary>
        private void StopRunningUpdatables()
        {
            if (_transitionTarget != null)
            {
                _transitionTarget.Stop();
            }

            if (_transitionCurrentActorLookAt != null)
            {
                _transitionCurrentActorLookAt.Stop();
            }

            _transitionTarget = null;
            _transitionCurrentActorLookAt = null;
        }

        /// <summary>
        /// Applies a new orbit request: snaps state when resuming after a gap and ignores requests
        /// equal to the current params. Otherwise it refreshes obstruction data, picks the look
        /// target, restarts both transitions and stores the params.
        /// </summary>
        private void SetOrbitParams(TacOrbitCamDirectorParams tacOrbitCamDirectorParams)
        {
            OrbitParams data = GetOrbitParams(tacOrbitCamDirectorParams);

            // After a gap the look-at point and actor are placed directly on the target, so
            // transitions do not start from stale positions.
            if (!ActiveLastFrame)
            {
                CinemachineClearShotCamera.LookAt.position = data.TargetPosition;
                CurrentActorLookingAt = data.TargetPosition;
                UpdateCurrentActor(data);
            }

            // Returning here leaves running transitions untouched and skips recomputing
            // obstruction data for a repeated request.
            if (data.Equals(_orbitParams))
            {
                return;
            }

            UpdateShotQualities(data);
            var targetPos = data.TargetPosition;
            // CharacterPosition aims at the target actor's position, or at the ground projection
            // of the target point when there is no actor; TargetOffset is added in either mode.
            if (TargetPoint == TargetType.CharacterPosition)
            {
                var actorBase = data.TargetActor;
                if (actorBase != null)
                {
                    targetPos = actorBase.Pos;
                }
                else
                {
                    targetPos = data.TargetPosition - Vector3.Dot(data.TargetPosition, Vector3.up) * Vector3.up;
                }
            }

            targetPos += TargetOffset;
            // Stopping first keeps the old and new coroutines from both writing the look-at point.
            StopRunningUpdatables();
            _transitionTarget = Time.Start(TransitionTarget(targetPos));
            _transitionCurrentActorLookAt = Time.Start(TransitionCurrentActorLookAt(targetPos));
            // Uses the raw target position, not the offset look target.
            _shootDirection = (data.TargetPosition - data.OriginPosition).normalized;
            _tacOrbitCamDirectorParams = tacOrbitCamDirectorParams;

            UpdateCurrentActor(data);
        }

        #region nested types

        /// <summary>
        /// Positions come from the transforms when they are set, otherwise from the stored points.
        /// </summary>
        public class OrbitParams : IEquatable<OrbitParams>
        {
            public TacticalActorBase Actor;
            // Object
            public Transform Origin;
            // Point
            public Vector3 OriginPoint { private get; set; }
            public Vector3 OriginPosition => Origin != null ? Origin.position : OriginPoint;
            public TacticalActorBase TargetActor;
            // Object
            public Transform Target;
            // Point
            public Vector3 TargetPoint { private get; set; }
            public Vector3 TargetPosition => Target != null ? Target.position : TargetPoint;
            /// <summary>
            /// NaN means there is no step-out position.
            /// </summary>
            public Vector3 StepOutPos = Utl.Vector3NaN;

            public bool IsFlipped;

            /// <summary>
            /// Step-out positions are compared only if either is set, so two NaN values count as
            /// equal. Transforms are compared by reference, and when both are set the positions are
            /// not compared at all. Actor, TargetActor and IsFlipped take no part in equality.
            /// </summary>
            public bool Equals(OrbitParams other)
            {
                if (other == null)
                {
                    return false;
                }

                if (!Utl.IsNaN(StepOutPos) || !Utl.IsNaN(other.StepOutPos))
                {
                    if (!Utl.Equals(StepOutPos, other.StepOutPos, 1e-05f))
                    {
                        return false;
                    }
                }

                if (Origin != other.Origin)
                {
                    return false;
                }

                if (Target != other.Target)
                {
                    return false;
                }

                if (Origin != null && Target != null)
                {
                    return true;
                }

                return Utl.Equals(OriginPosition, other.OriginPosition, 1e-05f) &&
                       Utl.Equals(TargetPosition, other.TargetPosition, 1e-05f);
            }
        }

        public enum ObstructionType
        {
            InsideCollider,
            TargetObstructed,
            ShooterObstructed,
            None,
        }

        public class ObstructionTypeWithPriority
        {
            public ObstructionType Type;
            /// <summary>
            /// Distance fraction for obstruction entries; 1 for None.
            /// </summary>
            public float Priority;
        }

        [Serializable]
        public class CameraInitialPriorities
        {
            public CinemachineVirtualCameraBase VCam;
            public int Priority;
        }

        [Serializable]
        public class CameraPriorityMultipliers
        {
            public CinemachineVirtualCameraBase VCam;
            public float Coefficient;
        }

        [Serializable]
        public class PoseModifiers
        {
            public IdleAbility.Peek Peek;
            public CameraPriorityMultipliers[] Multipliers;
        }

        [Serializable]
        public class UnitPriorityModifiers
        {
            public TacticalActorViewDef UnitType;
            public CameraPriorityMultipliers[] Multipliers;
        }

        [Serializable]
        public class Condition
        {
            public Operation operation;
            public float value;

            /// <summary>
            /// An operation outside the two handled cases yields false.
            /// </summary>
            public bool Satisfied(float x)
            {
                bool satisfied = false;
                switch (operation)
                {
                    case Operation.LessOrEqual:
                        satisfied = x <= value;
                        break;
                    case Operation.GreaterOrEqual:
                        satisfied = x >= value;
                        break;
                }

                return satisfied;
            }

            [Serializable]
            public enum Operation
            {
                LessOrEqual,
                GreaterOrEqual
            }
        }

        [Serializable]
        public class ShootDirectionPriorityModifiers
        {
            public Condition[] Conditions;
            public CameraPriorityMultipliers[] Multipliers;
        }

        [Serializable]
        public class EquipmentPriorityModifiers
        {
            public EquipmentDef Equipment;
            public CameraPriorityMultipliers[] Multipliers;
        }

        [Serializable]
        public class AnimActionModifier
        {
            public TacActorShootAnimActionDef ShootAnimAction;
            public CameraPriorityMultipliers[] Multipliers;
        }

        [Serializable]
        public class ClearShotCameraSettings
        {
            public float ActivateAfterTime;
            public float MinDurationTime;

            /// <summary>
            /// Writes the minimum shot duration and activation delay onto the ClearShot rig.
            /// </summary>
            public void Apply(CinemachineClearShot camera)
            {
                camera.m_MinDuration = MinDurationTime;
                camera.m_ActivateAfter = ActivateAfterTime;
            }
        }

        [Serializable]
        public class OrbitCameraNoiseSettings
        {
            public NoiseSettings NoiseProfile;

            [Tooltip("Gain to apply to the amplitudes defined in the NoiseSettings asset.  " +
                     "1 is normal.  Setting this to 0 completely mutes the noise.")]
            public float AmplitudeGain = 1f;

            [Tooltip("Scale factor to apply to the frequencies defined in the NoiseSettings asset.  " +
                     "1 is normal.  Larger magnitudes will make the noise shake more rapidly.")]
            public float FrequencyGain = 1f;
        }

        /// <summary>
        /// Chooses what SetOrbitParams aims at: the target point itself, or the target actor's
        /// position.
        /// </summary>
        [Serializable]
        public enum TargetType { CharacterAimPoint, CharacterPosition }

        #endregion
    }
}
