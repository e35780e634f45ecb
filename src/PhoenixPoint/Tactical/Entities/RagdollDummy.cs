/*
 * Drives a hidden physics copy of a tactical actor's rig that makes the actor flinch when hit and
 * then blends its bones back. When the actor initializes, a second addons manager builds a
 * gravity-free ragdoll rig under it. On entering play, a replicator mirrors the actor's addon tree
 * into that rig, and registration events pair each dummy rigidbody with the actor rigidbody of the
 * same name. AddFlinch activates the dummy, pushes the matching dummy body and extends a blend
 * window. LateUpdate then pulls each actor bone toward its dummy bone along a curve and
 * deactivates the dummy once the window ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Levels;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.AI.Actions;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
	/// <summary>
	/// The component's enabled flag is its active state, so LateUpdate runs only while a flinch is
	/// in progress.
	/// </summary>
	public class RagdollDummy : DefineableBehavior, IActorLifecycleListener
	{
		public RagdollDummyDef RagdollDummyDef
		{
			get
			{
				return this.Def<RagdollDummyDef>();
			}
		}

		public TacticalActor Actor { get; private set; }

		public bool IsActive
		{
			get
			{
				return base.enabled;
			}
		}

		public void OnActorInitialized(ActorComponent actor)
		{
			this.Actor = (TacticalActor)actor;
			// The dummy gets its own addons manager built from the actor body's def, so its rig
			// matches the actor's but lives apart; bodies act as ragdoll colliders without gravity
			// and move only from applied forces and the leash.
			this._addonsManager = this.Actor.Repo.Instantiate<AddonsManager>(this.Actor.BodyState.CharacterAddonsManagerDef, null, null, null, false);
			this._addonsManager.AutoReinitializeJoints = false;
			this._addonsManager.SetRagdollMode(CollidersRagdollActivationMode.Ragdoll);
			this._addonsManager.SetRagdollUsesGravity(false);
			this._addonsManager.SetupRig(this.Actor.transform, false);
			this._addonsManager.RigRoot.name = "RagdollDummy";
			UnityUtil.FilterInComponents(this._addonsManager.RigRoot.gameObject, new Type[]
			{
				typeof(AddonsProviderMonoBehaviour),
				typeof(AddonsHotTransforms),
				typeof(AddonPhysicsCrashHackFix)
			});
			// Records the starting local state of the actor's own rig-only bones, not the dummy's;
			// AddFlinch uses these keys to decide which hit rigidbody is a rig bone, and
			// RestoreRigBones resets positions from them.
			foreach (Transform rigBone in this.Actor.AddonsManager.GetAllRigOnlyBones())
			{
				this._rigTransforms.Add(rigBone, new AddonsManager.TransformState(rigBone));
			}
			((CharacterAddonsManager)this._addonsManager).Intent = CharacterAddonsManager.AddonManagerIntent.Dummy;
		}

		public void OnActorEnteredPlay(ActorComponent actor)
		{
			// RefreshDummy calls Replicate, so the replicator must exist before the refresh below.
			this._addonReplicator = new AddonsTreeReplicator(this.Actor.AddonsManager, this._addonsManager);
			this._addonsManager.AddonVisualsCreated += this.OnVisualsCreated;
			this._addonsManager.RegisteringRigidbodyBoneFirst += this.OnRegisteringRigidbodyBoneFirst;
			this._addonsManager.UnregisteringRigidbodyBoneLast += this.OnUnregisteringRigidbodyBoneLast;
			// Changes on the actor side only flag the dummy for a resync in the next LateUpdate.
			this.Actor.AddonsManager.RegisteringRigidbodyBoneFirst += this.OnActorRigidbodiesChanged;
			this.Actor.AddonsManager.UnregisteringRigidbodyBoneLast += this.OnActorRigidbodiesChanged;
			if (this.RagdollDummyDef.UseLeash)
			{
				this.SetupLeash();
			}
			this.RefreshDummy();
			// Starts hidden, and false skips restoring bones because nothing has been blended yet.
			this.SetActive(false, false);
		}

		public void OnActorExitedPlay(ActorComponent actor)
		{
			this._addonsManager.AddonVisualsCreated -= this.OnVisualsCreated;
			this._addonsManager.RegisteringRigidbodyBoneFirst -= this.OnRegisteringRigidbodyBoneFirst;
			this._addonsManager.UnregisteringRigidbodyBoneLast -= this.OnUnregisteringRigidbodyBoneLast;
			this.Actor.AddonsManager.RegisteringRigidbodyBoneFirst -= this.OnActorRigidbodiesChanged;
			this.Actor.AddonsManager.UnregisteringRigidbodyBoneLast -= this.OnActorRigidbodiesChanged;
			this._addonReplicator = null;
		}

		private void OnVisualsCreated(Addon targetAddon)
		{
			if (RagdollDummy._filterInComponents == null)
			{
				RagdollDummy._filterInComponents = new Type[]
				{
					typeof(Collider),
					typeof(Joint),
					typeof(Rigidbody),
					typeof(AddonSkinnedToRigBone)
				};
			}
			// Each replicated addon keeps only physics and skinning components; colliders outside
			// the Ragdolls layer are then destroyed, and the collider cache is invalidated because
			// it predates the removals.
			targetAddon.OwnedTransforms.ForEach(delegate(Transform t)
			{
				UnityUtil.FilterInComponents(t.gameObject, false, RagdollDummy._filterInComponents);
			});
			foreach (Collider collider in targetAddon.GetAllComponents<Collider>())
			{
				if (collider.gameObject.layer != UnityLayers.Ragdolls.Index)
				{
					UnityEngine.Object.Destroy(collider);
				}
			}
			targetAddon.InvalidateCollidersCache();
		}

		private void OnRegisteringRigidbodyBoneFirst(Transform rigBone)
		{
			Rigidbody rigidbody = rigBone.GetComponent<Rigidbody>();
			// If no actor body with the same name exists, an error is logged but the pair is still
			// stored with a null value, which LateUpdate reports and RestoreRigBones skips.
			Rigidbody sourceBody = (from t in this.Actor.AddonsManager.GetRegisteredRigRigidbodyBones(null)
			select t.GetComponent<Rigidbody>()).FirstOrDefault((Rigidbody r) => r.name == rigidbody.name);
			if (sourceBody == null)
			{
				Debug.LogError("Ragdoll dummy at " + this.Actor.name + " could not find source rigidbody " + rigidbody.name + ". Should not happen?", rigidbody);
			}
			// A negative override keeps the body's own drag.
			if (this.RagdollDummyDef.OverrideDrag >= 0f)
			{
				rigidbody.drag = this.RagdollDummyDef.OverrideDrag;
			}
			if (this.RagdollDummyDef.OverrideAngularDrag >= 0f)
			{
				rigidbody.angularDrag = this.RagdollDummyDef.OverrideAngularDrag;
			}
			// Add throws if the same dummy body registers twice.
			this._rigidbodyBindsByRigidbody.Add(rigidbody, sourceBody);
		}

		private void OnUnregisteringRigidbodyBoneLast(Transform rigBone)
		{
			Rigidbody key = rigBone.GetComponent<Rigidbody>();
			this._rigidbodyBindsByRigidbody.Remove(key);
		}

		private void OnActorRigidbodiesChanged(Transform bone)
		{
			// While inactive the flag is not needed, because activation refreshes anyway.
			if (this.IsActive)
			{
				this._actorChanged = true;
			}
		}

		private void SetupLeash()
		{
			// The leash is a kinematic anchor body with a spring joint under the dummy rig root,
			// kept inactive until a primary hit.
			GameObject leashObject = new GameObject("Ragdoll Leash");
			leashObject.transform.parent = this._addonsManager.RigRoot;
			leashObject.AddComponent<Rigidbody>().isKinematic = true;
			this._leash = leashObject.AddComponent<SpringJoint>();
			this._leash.spring = this.RagdollDummyDef.LeashSpring;
			this._leash.damper = this.RagdollDummyDef.LeashDamper;
			this._leash.maxDistance = this.RagdollDummyDef.LeashMaxDistance;
			// With auto-configure off and the connected anchor at zero, the spring pulls toward
			// the connected body's origin, limited by LeashMaxDistance.
			this._leash.autoConfigureConnectedAnchor = false;
			this._leash.connectedAnchor = Vector3.zero;
			this._leash.enablePreprocessing = false;
			leashObject.SetActive(false);
		}

		private void PinLeashToRig()
		{
			if (this._leash == null)
			{
				return;
			}
			// Takes the first rigidbody under any rig root child other than the leash; if none is
			// found the connected body is cleared and the leash stays where it is.
			foreach (object child in this._addonsManager.RigRoot)
			{
				Transform childTransform = (Transform)child;
				if (!(this._leash.gameObject == childTransform.gameObject))
				{
					this._leashedBody = childTransform.GetComponentInChildren<Rigidbody>(AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
					if (this._leashedBody)
					{
						break;
					}
				}
			}
			this._leash.connectedBody = this._leashedBody;
			if (this._leashedBody)
			{
				this._leash.transform.position = this._leashedBody.transform.position;
			}
		}

		public void SetActive(bool active)
		{
			this.SetActive(active, false);
		}

		private void SetActive(bool active, bool restoreRigBones)
		{
			// A repeated call with the same state returns early and leaves the blend timer
			// untouched.
			if (base.enabled == active)
			{
				return;
			}
			if (active)
			{
				this.RefreshDummy();
				// The dummy is first posed from the def's reference rig and its root toggled
				// before the final state is set; once active, it copies the actor's current pose
				// so physics starts where the actor stands.
				UnityUtil.CopyPoseFrom(this._addonsManager.RigRoot, this._addonsManager.AddonsManagerDef.Rig.transform, null);
				this._addonsManager.RigRoot.gameObject.SetActive(true);
				this._addonsManager.RigRoot.gameObject.SetActive(false);
			}
			this._addonsManager.RigRoot.gameObject.SetActive(active);
			base.enabled = active;
			if (active)
			{
				UnityUtil.CopyPoseFrom(this._addonsManager.RigRoot, this.Actor.AddonsManager.RigRoot, null);
			}
			else
			{
				if (this._leash)
				{
					this._leash.gameObject.SetActive(false);
				}
				if (restoreRigBones)
				{
					this.RestoreRigBones();
				}
			}
			// Each real transition restarts the blend clock with zero length, and AddFlinch then
			// adds to that length.
			this._ragdollBlendTimeStart = Time.time;
			this._ragdollBlendTimeTotal = 0f;
		}

		public void AddFlinch(Vector3 force, CastHit hit)
		{
			bool isPrimaryHit = false;
			if (!this.IsActive)
			{
				this.SetActive(true);
				if (this._leash && this._leashedBody)
				{
					this._leash.transform.position = this._leashedBody.transform.position;
					this._leash.gameObject.SetActive(true);
				}
				isPrimaryHit = true;
			}
			// Windows accumulate: a primary hit at time 10 with FlinchTimeout 0.6 gives 0.6; a
			// secondary hit with FlinchTimeoutSecondary 0.2 grows it to 0.8 without moving the
			// start, so the blend ends at 10.8.
			this._ragdollBlendTimeTotal += (isPrimaryHit ? this.RagdollDummyDef.FlinchTimeout : this.RagdollDummyDef.FlinchTimeoutSecondary);
			Rigidbody hitRigidbody = UnityUtil.GetComponentInParent<Rigidbody>(hit.Collider, AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
			// Climbs from the hit collider through parent rigidbodies until one is an actor
			// rig-only bone, passing over addon bodies that are not rig bones.
			while (hitRigidbody != null && !this._rigTransforms.ContainsKey(hitRigidbody.transform))
			{
				hitRigidbody = UnityUtil.GetComponentInParent<Rigidbody>(hitRigidbody.transform.parent, AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
			}
			if (hitRigidbody == null)
			{
				Debug.LogError(string.Concat(new string[]
				{
					"No rig rigidbody found for hit ",
					UnityUtil.GetFindPath(this.Actor.transform, hit.Collider.transform),
					" at ",
					this.Actor.name
				}), hit.Collider);
				return;
			}
			// Reverse lookup by value, a linear scan for the dummy body bound to the hit actor
			// body.
			Rigidbody dummyBody = this._rigidbodyBindsByRigidbody.FirstOrDefault((KeyValuePair<Rigidbody, Rigidbody> r) => r.Value == hitRigidbody).Key;
			if (dummyBody == null)
			{
				Debug.LogError(string.Concat(new string[]
				{
					"Ragdoll dummy at ",
					this.Actor.name,
					" could not find match for hit rigidbody ",
					hitRigidbody.name,
					"."
				}), hitRigidbody);
				return;
			}
			// The force goes into the dummy; the actor follows only through the blend in
			// LateUpdate.
			dummyBody.AddForce(force * (isPrimaryHit ? this.RagdollDummyDef.FlinchForceMultiplier : this.RagdollDummyDef.FlinchForceMultiplierSecondary));
		}

		private void RestoreRigBones()
		{
			foreach (KeyValuePair<Rigidbody, Rigidbody> rigidbodyBind in this._rigidbodyBindsByRigidbody)
			{
				if (!(rigidbodyBind.Value == null))
				{
					// Only local positions are reset; the animator is then updated with zero delta
					// so it writes a fresh pose at once.
					AddonsManager.TransformState transformState = this._rigTransforms[rigidbodyBind.Value.transform];
					transformState.Transform.localPosition = transformState.LocalPosition;
				}
			}
			this.Actor.Animator.Update(0f);
		}

		private void RefreshDummy()
		{
			// Leash pinning is retried on each refresh until a body has been found.
			this._addonReplicator.Replicate();
			if (this._leashedBody == null)
			{
				this.PinLeashToRig();
			}
			this._actorChanged = false;
		}

		private void LateUpdate()
		{
			if (this._actorChanged)
			{
				this.RefreshDummy();
			}
			float elapsed = Time.time - this._ragdollBlendTimeStart;
			// Normalized time feeds the curve: an elapsed 0.3 of a 0.6 window evaluates it at 0.5.
			// The result t moves each actor bone that fraction of the way from its current pose
			// toward its dummy bone; LateUpdate runs after the Animator, so this overrides the
			// animated pose.
			float t = this.RagdollDummyDef.FlinchBlendCurve.Evaluate(elapsed / this._ragdollBlendTimeTotal);
			foreach (KeyValuePair<Rigidbody, Rigidbody> rigidbodyBind in this._rigidbodyBindsByRigidbody)
			{
				Transform dummyBone = rigidbodyBind.Key.transform;
				if (rigidbodyBind.Value == null)
				{
					Debug.LogError(string.Concat(new string[]
					{
						"RagdollDummy: Actor ",
						this.Actor.name,
						" rigidbody ",
						dummyBone.name,
						" has been destroyed."
					}), dummyBone);
				}
				else
				{
					Transform actorBone = rigidbodyBind.Value.transform;
					actorBone.localPosition = Vector3.Lerp(actorBone.localPosition, dummyBone.localPosition, t);
					actorBone.localRotation = Quaternion.Lerp(actorBone.localRotation, dummyBone.localRotation, t);
				}
			}
			// When the window has passed, the dummy disables itself and resets actor bone
			// positions.
			if (elapsed >= this._ragdollBlendTimeTotal)
			{
				this.SetActive(false, true);
			}
		}

		/// <summary>
		/// Maps each dummy rigidbody to the actor rigidbody with the same name; the value may be
		/// null.
		/// </summary>
		private readonly Dictionary<Rigidbody, Rigidbody> _rigidbodyBindsByRigidbody = new Dictionary<Rigidbody, Rigidbody>();

		/// <summary>
		/// Initial local states of the actor's rig-only bones, keyed by the actor transform.
		/// </summary>
		private Dictionary<Transform, AddonsManager.TransformState> _rigTransforms = new Dictionary<Transform, AddonsManager.TransformState>();

		/// <summary>
		/// Null until PinLeashToRig finds a body, which keeps RefreshDummy retrying.
		/// </summary>
		private Rigidbody _leashedBody;

		private SpringJoint _leash;

		private float _ragdollBlendTimeStart;

		/// <summary>
		/// Length in seconds of the blend started at _ragdollBlendTimeStart.
		/// </summary>
		private float _ragdollBlendTimeTotal;

		private AddonsManager _addonsManager;

		private AddonsTreeReplicator _addonReplicator;

		/// <summary>
		/// Set by actor rigidbody changes while active and cleared by RefreshDummy.
		/// </summary>
		private bool _actorChanged;

		private static Type[] _filterInComponents;
	}
}
