/*
 * Builds a hidden copy of an actor's rig, with its own AddonsManager whose rig root is named
 * "TargetDummy", and poses it for idle, for shooting or to match the actor's current pose, so its
 * colliders can be raycast and its damage trackers can estimate hits. AddonsTreeReplicator mirrors
 * the actor's addons into the copy. Its create and destroy callbacks fill and empty the equipment
 * list, the per-slot and per-addon DamageTrackers and the collider list. Changes on the actor side
 * only set a dirty flag, and the next placement replicates again. Each placement samples a clip
 * onto the rig, moves the rig root, poses each equipment piece, then enables colliders and syncs
 * physics. Activation locks are counted, and releasing the last one calls Deactivate, which
 * returns the rig to its local origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using Base;
using Base.Core;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Utils;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    //Used for various checks in the tactical UI - position is different based on a number of factors, and it needs to be portable / pastable. Actors/Targets can also have multiple Target Dummies.
    public class CharacterTargetDummy : IDisposable, ITargetDummy
    {
        /// <summary>
        /// Set by any attach, detach or visuals change on either manager and cleared when a
        /// replication finishes; PlaceForClip and PlaceForCurrentPose check it so replication runs
        /// only when something changed.
        /// </summary>
        private bool _replicationNeeded;
        /// <summary>
        /// Mirrors the actor's addon tree into this dummy's AddonsManager; set to null by Dispose,
        /// after which any placement that replicates, or GetDummyAddonRepresentation, would hit a
        /// null reference.
        /// </summary>
        private AddonsTreeReplicator _addonsReplicator;
        private AnimatorClipOverrides _dummyAnimatorOverrider;
        /// <summary>
        /// Disabled in the constructor so they do not run on their own; PlaceForClip updates them
        /// by hand right after a pose is sampled.
        /// </summary>
        private ConstrainObject[] constrainedObjects;
        /// <summary>
        /// May be absent on the rig, so every use is guarded; its weight stays 0 except when
        /// PlaceForShooting turns aim IK on.
        /// </summary>
        private RootMotion.FinalIK.AimIK _dummyAimIK;
        private AimIKCharacterAiming _dummyAimIKCharacterAiming;
        /// <summary>
        /// The most recently replicated equipment whose visibility type is VisibleWhenSelected;
        /// PlaceForShooting destroys it when a different weapon is posed.
        /// </summary>
        private Equipment _selectedEquipment;
        /// <summary>
        /// Whole-actor tracker, always yielded first by GetAllTrackers and used as the parent
        /// prototype of every slot tracker.
        /// </summary>
        private DamageTrackerComponent _actorTracker;

        //Locks ensure that a component doesn't get deactivated if something still needs it
        private int _activationLocks;
        /// <summary>
        /// Holds only the dummy's colliders on the Characters layer; they are all enabled or
        /// disabled together, so the first one stands for the whole set.
        /// </summary>
        private readonly List<Collider> _colliders = new List<Collider>(10);

        private readonly List<Equipment> _equipments = new List<Equipment>(3);
        /// <summary>
        /// Filled only for dummy equipment that has a SideAnimator when its visuals are created,
        /// and keyed by that dummy equipment.
        /// </summary>
        private readonly Dictionary<Equipment, PosingModel> _equipmentPosingModels = new Dictionary<Equipment, PosingModel>();

        /// <summary>
        /// Keys are either damageable ItemSlots of dummy addons (DamageHandler.Slot) or dummy
        /// addons that own their tracker; values are prototyped on the matching actor-side slot or
        /// addon.
        /// </summary>
        private Dictionary<IDamageReceiver, DamageTracker> _trackers = new Dictionary<IDamageReceiver, DamageTracker>();

        public TacticalActor Actor { get; private set; }
        public TacticalPerception Perception
        {
            get { return Actor.TacticalPerception; }
        }

        public AddonsManager AddonsManager { get; private set; }
        private Weapon _lastPoseWeapon;
        public PosingModel PosingModel { get; protected set;}

        public bool IsActive
        {
            // Needs at least one collected collider, since an empty list makes this index throw.
            get { return _colliders[0].enabled; }
        }

        /// <summary>
        /// Subscriptions are made before the final Replicate call so that the first replication
        /// already fills the equipment, tracker and collider lists through the callbacks.
        /// </summary>
        public CharacterTargetDummy(TacticalActor actor)
        {
            Actor = actor;

            // A second AddonsManager is built from the actor's own body def, and its rig is set up
            // against the actor's transform.
            AddonsManager = Actor.Repo.Instantiate<AddonsManager>(Actor.BodyState.CharacterAddonsManagerDef, default(GameObject), default(Vector3?), default(Quaternion?), false);
            AddonsManager.SetupRig(Actor.transform, false);
            AddonsManager.RigRoot.name = "TargetDummy";
            // The rig root is filtered to the animator, aim IK, aiming and addons components that
            // the posing below relies on.
            AddonsManager.RigRoot.gameObject.FilterInComponents(new Type[]
            {
                typeof(Animator),
                typeof(RootMotion.FinalIK.AimIK),
                typeof(AimIKCharacterAiming),
                typeof(AddonsProviderMonoBehaviour),
                typeof(AddonsHotTransforms)
            });

            AddonsManager.ProcessRigidbodiesAndJoints = false;
            AddonsManager.SetRagdollMode(CollidersRagdollActivationMode.Unmanaged);
            ((CharacterAddonsManager)AddonsManager).Intent = CharacterAddonsManager.AddonManagerIntent.Dummy;

            var animationsController =
                GameUtl.Game().GetComponent<SharedData>().DummyAnimatorController;

            // Wrapping the shared dummy controller in a new AnimatorOverrideController gives this
            // dummy its own controller instance to override clips on.
            _dummyAnimatorOverrider = new AnimatorClipOverrides(new AnimatorOverrideController(animationsController));
            _dummyAnimatorOverrider.Controller.name = "Overridden: " + _dummyAnimatorOverrider.Controller.runtimeAnimatorController.name;
            Animator animator = AddonsManager.RigRoot.GetComponent<Animator>();
            animator.runtimeAnimatorController = _dummyAnimatorOverrider.Controller;
            animator.enabled = false;//We don't need playback - this is only used for posing, so that it evaluates pose at frame

            // Posing works by sampling clips onto the rig root through this model rather than by
            // playing the animator.
            PosingModel = new PosingModel(AddonsManager.RigRoot.gameObject, animator.avatar);

            constrainedObjects = AddonsManager.RigRoot.GetComponentsInChildren<ConstrainObject>();
            Base.Global.ForEach((IList<ConstrainObject>)constrainedObjects, (Action<ConstrainObject>)(c => { c.enabled = false; }));

            _dummyAimIK = AddonsManager.RigRoot.GetComponent<RootMotion.FinalIK.AimIK>();
            if (_dummyAimIK)
            {
                // Zero weight makes the IK have no effect until a shooting placement raises it.
                _dummyAimIK.solver.IKPositionWeight = 0;
                _dummyAimIK.enabled = true;

                _dummyAimIKCharacterAiming = AddonsManager.RigRoot.GetComponent<AimIKCharacterAiming>();
                if (_dummyAimIKCharacterAiming)
                {
                    // Disabled so it only runs through the ForceUpdate call in PlaceForShooting.
                    _dummyAimIKCharacterAiming.enabled = false;
                }
            }

            _actorTracker = AddonsManager.RigRoot.gameObject.AddComponent<DamageTrackerComponent>();
            // The actor itself is the prototype of the actor-level tracker, which has no parent
            // tracker.
            _actorTracker.Tracker.SetPrototype(Actor, null);

            _addonsReplicator = new AddonsTreeReplicator(Actor.AddonsManager, AddonsManager);

            // These two callbacks keep the equipment list and the slot trackers in step with what
            // the replicator creates and destroys on the dummy.
            _addonsReplicator.CreatingTargetAddon += OnCreatingTargetAdddon;
            _addonsReplicator.DestroyingTargetAddon += OnDestroyingTargetAdddon;

            AddonsManager.AddonVisualsCreated += OnVisualsCreated;
            AddonsManager.AddonVisualsDestroying += OnVisualsDestroying;
            // Actor-side changes only mark the dummy dirty; nothing is rebuilt until the next
            // placement.
            Actor.AddonsManager.AddonAttached += OnAddonVisualsChanged;
            Actor.AddonsManager.AddonDetached += OnAddonVisualsChanged;
            Actor.AddonsManager.AddonVisualsCreated += OnAddonVisualsChanged;
            Actor.AddonsManager.AddonVisualsDestroyed += OnAddonVisualsChanged;
            AddonsManager.AddonVisualsCreated += OnAddonVisualsChanged;
            AddonsManager.AddonVisualsDestroying += OnAddonVisualsChanged;

            _addonsReplicator.ReplicateFinished += OnReplicateFinished;

            _addonsReplicator.Replicate();
        }

        public void Dispose()
        {
            Actor.AddonsManager.AddonAttached -= OnAddonVisualsChanged;
            Actor.AddonsManager.AddonDetached -= OnAddonVisualsChanged;
            AddonsManager.AddonVisualsCreated -= OnVisualsCreated;
            AddonsManager.AddonVisualsDestroying -= OnVisualsDestroying;
            Actor.AddonsManager.AddonVisualsCreated -= OnAddonVisualsChanged;
            Actor.AddonsManager.AddonVisualsDestroyed -= OnAddonVisualsChanged;
            AddonsManager.AddonVisualsCreated -= OnAddonVisualsChanged;
            AddonsManager.AddonVisualsDestroying -= OnAddonVisualsChanged;

            _addonsReplicator.ReplicateFinished -= OnReplicateFinished;

            _addonsReplicator.CreatingTargetAddon -= OnCreatingTargetAdddon;
            _addonsReplicator.DestroyingTargetAddon -= OnDestroyingTargetAdddon;

            _addonsReplicator = null;
        }

        private void OnAddonVisualsChanged(Addon addon)
        {
            _replicationNeeded = true;
        }

        private void OnReplicateFinished()
        {
            _replicationNeeded = false;
        }

        /// <summary>
        /// Records new dummy equipment and gives each provided slot with DamageHandler.Slot its own
        /// tracker, keyed by the dummy slot and parented to the actor tracker. Adding the same slot
        /// twice would make Dictionary.Add throw.
        /// </summary>
        private void OnCreatingTargetAdddon(Addon sourceAddon, Addon targetAddon)
        {
            var equipment = targetAddon as Equipment;
            
            if (equipment != null)
            {
                _equipments.Add(equipment);

                if (equipment.EquipmentDef.VisibilityType == ModelVisibilityType.VisibleWhenSelected)
                {
                    _selectedEquipment = equipment;
                }
            }

            for (int i = 0; i < targetAddon.ProvidedSlots.Count; i++)
            {
                // The slot read here belongs to targetAddon; the slot at the same index in
                // sourceAddon becomes the tracker's prototype, so both addons must list their
                // slots in the same order.
                var sourceSlot = targetAddon.ProvidedSlots.ElementAt(i) as ItemSlot;

                if (sourceSlot != null && sourceSlot.DamageHandler == DamageHandler.Slot)
                {
                    //This is a damageable slot. Trackers for such slots are used for damage estimation
                    var damageTracker = new DamageTracker();

                    damageTracker.SetPrototype((IDamageReceiver)sourceAddon.ProvidedSlots.ElementAt(i), _actorTracker.Tracker);
                    damageTracker.OverrideTarget(sourceSlot);

                    _trackers.Add(sourceSlot, damageTracker);
                }
            }
        }

        /// <summary>
        /// Runs when a dummy addon's visuals exist. It gives equipment a posing model, picks which
        /// tracker receives damage for this addon, and binds every Characters-layer collider's
        /// DamageProxy to that tracker.
        /// </summary>
        private void OnVisualsCreated(Addon targetAddon)
        {
            //Process visuals
            targetAddon.OwnedTransforms.ForEach(t =>t.gameObject.FilterInComponents(false, new[] {typeof(Collider), typeof(Animator), typeof(DamageProxy), typeof(AddonSkinnedToRigBone) }));

            var sourceEquipment = targetAddon as Equipment;
            if (sourceEquipment != null && sourceEquipment.SideAnimator != null)
            {
                _equipmentPosingModels[sourceEquipment] = new PosingModel(sourceEquipment.VisualRoot.gameObject, sourceEquipment.SideAnimator.avatar);
            }

            var sourceAddon = _addonsReplicator.GetSource(targetAddon);

            IDamageable damageable = null;

            var slot = targetAddon.ParentSlot as ItemSlot;
            // Addons in a slot whose handler is not AttachedItem report damage through a slot
            // tracker; addons with no item slot, or in an AttachedItem slot, get a tracker of
            // their own.
            if (slot != null && slot.DamageHandler != DamageHandler.AttachedItem)
            {
                // Example: an addon sits in slot A with handler ParentItem, and A's owner item
                // sits in slot B with handler Slot; the loop moves to B and uses B's tracker. The
                // final slot must already be in _trackers, or the indexer throws.
                while (slot.DamageHandler == DamageHandler.ParentItem && slot.OwnerItem.ParentItemSlot != null)
                    slot = slot.OwnerItem.ParentItemSlot; //Damage relays via item's parent item slot - so we have to take that slot's tracker

                damageable = new DamageReceiverProxy(_trackers[slot]);
            }
            else
            {
                // The addon's own tracker has no parent, and it is keyed by the dummy addon so
                // OnVisualsDestroying can remove it.
                var tracker = new DamageTracker();

                tracker.SetPrototype((IDamageReceiver)sourceAddon, null);
                tracker.OverrideTarget((IDamageReceiver)targetAddon);

                _trackers.Add((IDamageReceiver)targetAddon, tracker);

                damageable = new DamageReceiverProxy(tracker);
            }

            var colliders = targetAddon.GetAllComponents<Collider>();
            foreach(Collider collider in colliders)
            {
                if (collider.gameObject.layer != UnityLayers.Characters.Index)
                {
                    //This can happen for Action Camera camera targets - unity forbids creation of null cameras which is a real shame
                    //because we actually need these cameras sometimes
                    UnityEngine.Object.Destroy(collider);
                }
                else
                {

                    // Colliders stay off until a placement activates them; otherwise they would be
                    // hit while the rig is still unposed.
                    collider.enabled = false; //Don't enable until we're ready to use it or apply posing
                    _colliders.Add(collider);

                    // Expects every Characters-layer collider to carry a DamageProxy; hits on it
                    // are then routed to the chosen tracker.
                    collider.gameObject.GetComponent<DamageProxy>().SetAgent(damageable);
                }
            }

            // Colliders may have just been destroyed above, so the addon's cached collider list is
            // reset.
            targetAddon.InvalidateCollidersCache();
        }

        /// <summary>
        /// Undoes OnCreatingTargetAdddon. Every ItemSlot key is removed whatever its handler, and
        /// removing a key that was never added does nothing.
        /// </summary>
        private void OnDestroyingTargetAdddon(Addon targetAddon)
        {
            var equipment = targetAddon as Equipment;
            if (equipment != null)
            {
                _equipments.Remove(equipment);
                if (equipment == _selectedEquipment)
                {
                    _selectedEquipment = null;
                }
            }

            foreach(var slot in targetAddon.ProvidedSlots)
            {
                var itemSlot = slot as ItemSlot;
                if (itemSlot != null)
                {
                    _trackers.Remove(itemSlot);
                }
            }
        }

        /// <summary>
        /// Undoes OnVisualsCreated for one addon: it drops the posing model and the colliders, and
        /// drops the addon's own tracker unless the addon sits in a Slot-handled slot.
        /// </summary>
        private void OnVisualsDestroying(Addon targetAddon)
        {
            var equipment = targetAddon as Equipment;
            if (equipment != null)
            {
                _equipmentPosingModels.Remove(equipment);
            }

            var colliders = targetAddon.GetAllComponents<Collider>();
            foreach(var collider in colliders)
            {
                _colliders.Remove(collider);
            }

            var slot = targetAddon.ParentSlot as ItemSlot;
            if (slot == null
                || slot.DamageHandler != DamageHandler.Slot) //Slot damage handler handles other cases
            {
                // This also runs for ParentItem slots, whose addons never got their own entry; the
                // Remove is then a no-op.
                _trackers.Remove((IDamageReceiver)targetAddon);
            }
        }

        public void ResetDamageTrackers(bool resetAllStats)
        {
            // Covers the actor tracker and every slot or addon tracker.
            foreach (var tracker in GetAllTrackers())
            {
                tracker.ResetTracking(resetAllStats);
            }
        }

        /// <summary>
        /// Lazy sequence: the actor tracker first, then the dictionary values in its enumeration
        /// order.
        /// </summary>
        public IEnumerable<DamageTracker> GetAllTrackers()
        {
            yield return _actorTracker.Tracker;

            foreach (var pair in _trackers)
            {
                yield return pair.Value;
            }
        }

        public DamageTracker GetTracker(IDamageReceiver damageReceiver)
        {
            var damageProvider = damageReceiver.GetActor();

            // Matches by the tracker's Prototype, which is an actor-side slot, addon or the actor
            // itself, not by the dummy object; returns null when nothing matches.
            return GetAllTrackers().FirstOrDefault(t => t.Prototype == damageReceiver);
        }

        public Addon GetDummyAddonRepresentation(Addon sourceAddon)
        {
            // Maps an actor-side addon to its dummy copy through the replicator.
            return _addonsReplicator.GetTarget(sourceAddon);
        }

        public IEnumerable<Transform> GetAimPoints()
        {
            // Only slot and addon trackers are read, not the actor tracker, and trackers without
            // an aim point are skipped.
            foreach (var pair in _trackers)
            {
                var aimPoint = pair.Value.GetAimPoint();
                if (aimPoint != null)
                {
                    yield return aimPoint;
                }
            }
        }

        public TargetDummyActivationLock GetActivationLock()
        {
            // Each lock obtained here must be released once through ReleaseActivationLock, or the
            // dummy is never deactivated.
            var activationLock = new TargetDummyActivationLock(this);
            ++_activationLocks;
            return activationLock;
        }

        public void ReleaseActivationLock(TargetDummyActivationLock targetDummyActivationLock)
        {
            // Only the release that brings the count to exactly 0 deactivates the dummy.
            --_activationLocks;
            if (_activationLocks == 0)
            {
                Deactivate();
            }
        }

        //Called before any pose placement. Setps shared by all kinds of poses.
        public void PlaceForClip(AnimationClip clip, string eventName, bool doReplicateAddons, Vector3 position, Quaternion orientation)
        {

            // Callers can skip replication, as PlaceForShooting does when the weapon already has a
            // dummy copy.
            if (_replicationNeeded && doReplicateAddons)
            {
                _addonsReplicator.Replicate();
            }

            var samplePose = PosingModel.SamplePose(clip, eventName);

            // When a pose was sampled, constraints follow the new bones and the IK bones store it
            // as their default state; otherwise FixTransforms resets the IK bones.
            if (samplePose)
            {
                foreach (var cnst in constrainedObjects)
                    cnst.UpdateNow();

                //This is needed to work around FinalIK's shitty algorithm that relies on previous bone positions
                if (_dummyAimIK)
                {
                    foreach (var bone in _dummyAimIK.solver.bones)
                    {
                        bone.StoreDefaultLocalState();
                    }
                }
            }
            else if(_dummyAimIK)
            {
                _dummyAimIK.solver.FixTransforms();
            }

            // World placement comes last, after the pose has been set in local space.
            AddonsManager.RigRoot.position = position;
            AddonsManager.RigRoot.rotation = orientation;
        }

        /// <summary>
        /// Samples the equipment's own idle or shoot clip onto its posing model; any other pose
        /// value leaves the clip null, and nothing is sampled.
        /// </summary>
        private void PlaceEquipmentForPose(Equipment equipment, TargetDummyActivationPose pose, string eventName)
        {
            if (equipment.SideAnimator == null)
            {
                //Some equipment does not have adddon animations, can't place it.
                return;
            }

            // Relies on a posing model having been made for this equipment, which OnVisualsCreated
            // does only when a SideAnimator exists.
            AnimationClip clip = null;

            switch (pose)
            {
                case TargetDummyActivationPose.Idle:
                    clip = equipment.EquipmentDef.TacticalItemAnimations.IdlePose;
                    break;
                case TargetDummyActivationPose.Shooting:
                    clip = equipment.EquipmentDef.TacticalItemAnimations.GetAnimAction<TacItemShootAnimActionDef>(equipment).ShootPose;
                    break;
            }

            if (clip)
            {
                _equipmentPosingModels[equipment].SamplePose(clip, eventName);
            }
        }

        /// <summary>
        /// Picks a cover pose, places the body and every equipment piece in its idle clip facing
        /// the pose's FaceDir, and optionally activates colliders.
        /// </summary>
        public void PlaceForIdle(Vector3 gridPos, bool calculateIdle = true, bool activateColliders = true)
        {
            CoverPose coverPose;

            // At the actor's own position (within 1e-05) or when calculateIdle is false, the
            // actor's current idle pose is reused instead of searching for a new one.
            if (Base.Utils.Maths.Utl.Equals(gridPos, Actor.Pos, 1e-05f) || !calculateIdle)
            {
                coverPose = Actor.IdleAbility.ActivePose;

                // A zero FaceDir cannot give a usable LookRotation, so the best idle cover pose at
                // gridPos is taken instead.
                if (coverPose.FaceDir == Vector3.zero)
                {
                    coverPose = Perception.GetBestIdleCoverPoseAt(gridPos, false);
                }
            }
            else
            {
                coverPose = Perception.GetBestIdleCoverPoseAt(gridPos, true);
            }

            var idleClip = Actor.IdleAbility.GetPoseClipForCoverPose(coverPose);
            PlaceForClip(idleClip, null, true, gridPos, Quaternion.LookRotation(coverPose.FaceDir, Vector3.up));

            foreach(var equipment in _equipments)
            {
                PlaceEquipmentForPose(equipment, TargetDummyActivationPose.Idle, null);
            }

            if (activateColliders)
            {
                ActivateColliders();
                //This is needed to process colliders so that they can be raycasted against immediately instead of one frame later.
                Physics.SyncTransforms();
            }
        }
        
        /// <summary>
        /// Faces the body toward the target on the horizontal plane, samples the actor's shoot
        /// clip, makes sure the dummy holds only the selected weapon, then aims it with IK when the
        /// weapon asks for it.
        /// </summary>
        public void PlaceForShooting(Weapon selectedWeapon, Vector3 position, TacticalAbilityTarget target, bool activateColliders)
        {
            if (selectedWeapon == null)
            {
                Debug.LogError($"{Actor} is trying to place dummy for shooting, but no selected weapon provided. Target {target}", Actor);
            }

            Vector3 targetPoint = target.GetWorkingPosition();
            // Example: position (0,0,0) and target (3,5,4) flatten to (3,0,4), which normalizes to
            // (0.6,0,0.8).
            Vector3 directionToTarget = targetPoint - position;
            directionToTarget.y = 0;
            directionToTarget = Vector3.Normalize(directionToTarget);

            // A target straight above or below leaves a zero vector, so the actor's current
            // rotation is used.
            var orientation = directionToTarget.IsZero(0.00001f) ? Actor.Rot : Quaternion.LookRotation(directionToTarget, Vector3.up);

            var shootContext = TacActorShootAnimActionDef.MakeContext(Actor, selectedWeapon, target, position);
            AnimationClip idleClip = Actor.ActorAnimActions.GetAnimAction<TacActorShootAnimActionDef>(shootContext).ShootPose;

            // Looked up before placement: replication runs only if the weapon has no dummy copy
            // yet, and the lookup is repeated after it.
            var thisWeapon = (Weapon)_addonsReplicator.GetTarget(selectedWeapon);

            PlaceForClip(idleClip, "ShootShot", thisWeapon == null, position, orientation);

            thisWeapon = thisWeapon ?? (Weapon)_addonsReplicator.GetTarget(selectedWeapon);

            // Any other equipment marked VisibleWhenSelected is removed so only the weapon being
            // posed is shown.
            if (thisWeapon != _selectedEquipment && _selectedEquipment != null)
            {
                _addonsReplicator.DestroyTargetAddon(_selectedEquipment);
            }

            if (thisWeapon == null)
            {
                // First throws if no element of the dummy's root addon can fully take the weapon.
                var selectedSlot = _addonsReplicator.Target.RootAddon.First(a => selectedWeapon.CanAttachFullyTo(a));

                thisWeapon = (Weapon)_addonsReplicator.CreateTargetAddon(selectedWeapon, selectedSlot);
            }

            if (thisWeapon.IsForceAttached())
            {
                thisWeapon.ForceReattachMeTo(thisWeapon.FindSuitableAddonSlotsForMeAt(AddonsManager.RootAddon));
            }

            foreach (var equipment in _equipments)
            {
                // Only the posed weapon uses its shoot clip, sampled at the "ShootPose" event;
                // every other piece is posed idle.
                TargetDummyActivationPose pose = equipment == thisWeapon ? TargetDummyActivationPose.Shooting : TargetDummyActivationPose.Idle;
                var eventName =  (equipment == thisWeapon) ? "ShootPose" : null;

                if (equipment.SideAnimator != null)
                {
                    PlaceEquipmentForPose(equipment, pose, eventName);
                }
            }

            // The actor-side weapon decides whether IK is needed and sets the IK target, but the
            // aim transform comes from the dummy's copy.
            bool shouldUseAimIK = selectedWeapon.ShouldUseAimIK(position, targetPoint);
            //Set IK aim for shooting
            if (shouldUseAimIK 
                && _dummyAimIK)
            {
                selectedWeapon.SetAimIKTarget(_dummyAimIK, target);
                _dummyAimIK.solver.transform = thisWeapon.AimTransform;

                if (_dummyAimIK.solver.transform == null)
                {
                    Debug.LogError($"Trying to place target dummy of actor \"{Actor.name}\" for shooting, but could not find aim transform for equipment {thisWeapon}.", Actor);
                }
            }
            if (_dummyAimIKCharacterAiming != null)
            {
                _dummyAimIKCharacterAiming.ForceUpdate();
            }

            if (_dummyAimIK)
            {
                // The solver runs at once, so the aimed pose is in place before colliders are
                // enabled and physics is synced.
                _dummyAimIK.solver.IKPositionWeight = shouldUseAimIK ? 1 : 0;
                _dummyAimIK.UpdateSolverExternal();
            }

                if (activateColliders)
            {
                ActivateColliders();
                //This is needed to process colliders so that they can be raycasted against immediately instead of one frame later.
                Physics.SyncTransforms();
            }
        }

        /// <summary>
        /// Copies the actor's live pose onto the dummy without moving the rig root, which stays
        /// where it was last placed.
        /// </summary>
        public void PlaceForCurrentPose(bool  activateColliders = true)
        {
            if (_replicationNeeded)
            {
                _addonsReplicator.Replicate();
            }

            PosingModel.CopyPoseFromPrototype(Actor.AddonsManager.RigRoot);

            if (activateColliders)
            {
                ActivateColliders();
                //This is needed to process colliders so that they can be raycasted against immediately instead of one frame later.
                Physics.SyncTransforms();
            }
        }

        /// <summary>
        /// With an empty list, or when the first collider is already enabled, nothing is done.
        /// </summary>
        private void ActivateColliders()
        {
            if (_colliders.Count <= 0 || _colliders[0].enabled)
            {
                return; //Already activated
            }

            foreach (Collider collider in _colliders)
            {
                collider.enabled = true;
            }
        }

        /// <summary>
        /// Colliders are disabled only when no locks are held, but the rig reset and the IK
        /// clearing run every time.
        /// </summary>
        public void Deactivate()
        {
            if (_activationLocks == 0)
            {
                foreach (Collider collider in _colliders)
                {
                    // Colliders whose objects were destroyed compare equal to null and are
                    // skipped.
                    if (collider != null)
                    {
                        collider.enabled = false;
                    }
                }
            }

            // Puts the rig back at its local origin with the default rotation.
            AddonsManager.RigRoot.localPosition = Vector3.zero;
            AddonsManager.RigRoot.localRotation = Quaternion.identity;
            if (_dummyAimIK)
            {
                _dummyAimIK.solver.FixTransforms();
                _dummyAimIK.solver.IKPositionWeight = 0;
                _dummyAimIK.UpdateSolverExternal();
                _dummyAimIK.solver.transform = null;
            }
        }

        //Yes, this is dumb. No, it's not my fault - this must be done this way because CharacterAnimationController (vanilla one) does not fully sample
        //the animations that it's trying to sample unless you open animator panel.
        public float GetAimPointHeightForIdlePose(Vector3 gridPos)
        {
            // Poses at gridPos using the actor's current idle pose, without activating colliders.
            PlaceForIdle(gridPos, false, false);

            // Example: the first aim point at y 11.6 with gridPos at y 10 gives 1.6. First throws
            // when there are no aim points.
            float resultY = GetAimPoints().First().transform.position.y - gridPos.y;

            Deactivate();

            return resultY;
        }
    }

}
