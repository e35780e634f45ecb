/*
 * Test harness for a character built from addons: on start it gives the rig's animator a one-clip
 * dummy controller, overrides that clip with the chosen clip, and starts either animating or in
 * ragdoll mode. Public methods then switch ragdoll mode, push force into body parts and toggle
 * gravity on the rig's rigidbodies. All of this goes through the builder's addons manager, so the
 * builder must be assigned or found in Awake before Start runs.
 */
using System;
using System.Linq;
using Base.Entities.Abilities;
using Base.Entities.Animations;
using Base.Utils;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace UnityTools
{
	public class RagdollTester : MonoBehaviour
	{
		public AddonsCharacterBuilder CharacterBuilder;
		public Animator CharacterAnimator { get; private set; }
		public AnimatorClipOverrides AnimatorOverrides { get; private set; }
		
		public RuntimeAnimatorController DummyAnimator;
		public AnimationClip Clip;
		public Transform ForceDirection;
		private AnimationClip _dummyClip;

		public bool PlayAnimationOnStart = true;
		public bool IsGravityEnabled { get; private set; } = true;

		/// <summary>
		/// Unity's implicit bool conversion, applied twice, gives false for a missing or destroyed
		/// builder.
		/// </summary>
		public bool IsActive => !!CharacterBuilder && CharacterBuilder.gameObject.activeSelf;
		
		private void Awake()
		{
			if (CharacterBuilder == null)
			{
				CharacterBuilder = GetComponent<AddonsCharacterBuilder>();
			}
		}

		private void Start()
		{
			// Without a builder nothing is set up, so AnimatorOverrides stays null and Update does
			// nothing.
			if (CharacterBuilder == null)
			{
				return;
			}
			
			CharacterAnimator = AddonsManager.RigRoot.GetComponent<Animator>();

			// When no clip is assigned, the clip currently playing on layer 0 becomes the test
			// clip.
			if (CharacterAnimator && Clip == null)
			{
				var clipInfo = CharacterAnimator.GetCurrentAnimatorClipInfo(0);
				if (clipInfo.Length > 0)
				{
					Clip = clipInfo[0].clip;
				}
			}
			
			if (CharacterAnimator)
			{
				CharacterAnimator.runtimeAnimatorController = DummyAnimator;

				// character animator has 1 clip that is dummy one
				_dummyClip = DummyAnimator.animationClips[0];
				AnimatorOverrides = AnimatorClipOverrides.CreateAnimatorClipOverrides(CharacterAnimator);
				AnimatorOverrides[_dummyClip] = Clip;
				AnimatorOverrides.ApplyOverrides();
			}

			// Playing the animation on start means ragdoll mode starts off, and the reverse.
			ActivateRagdoll(!PlayAnimationOnStart);

			AddonsManager.RigRoot.gameObject.AddComponent<AnimEventReceiver>();

			var aimIk = AddonsManager.RigRoot.GetComponent<RootMotion.FinalIK.AimIK>();
			if (aimIk)
			{
				aimIk.enabled = false;
			}
		}

		private void Update()
		{
			// continues testing animation playing
			if (AnimatorOverrides != null && AnimatorOverrides[_dummyClip] != Clip)
			{
				AnimatorOverrides[_dummyClip] = Clip;
				AnimatorOverrides.ApplyOverrides();
				CharacterAnimator.Play(0, -1, 0);
			}
		}

		public AddonsManager AddonsManager => CharacterBuilder.AddonsManager;

		public void ActivateRagdoll(bool activate)
		{
			if (CharacterAnimator)
			{
				// The animator is disabled while ragdolling so it does not drive the bones.
				CharacterAnimator.enabled = !activate;
			}
			
			AddonsManager.SetRagdollMode(activate ? CollidersRagdollActivationMode.Ragdoll : CollidersRagdollActivationMode.InactiveAll);
		}

		public bool IsRagdollActive()
		{
			return AddonsManager.CollidersRagdollMode == CollidersRagdollActivationMode.Ragdoll;
		}

		public void AddRagdollForce(Vector3 impactForce)
		{
			// Only tactical items marked as body parts contribute their body-part aspects.
			var bodyParts = AddonsManager.RootAddon
				.OfType<TacticalItem>()
				.Where(item => item.IsBodyPart)
				.Select(item => item.BodyPartAspect);

			RagdollDieAbility.AddRagdollForce(impactForce, bodyParts);
		}

		public void EnableGravity(bool enable)
		{
			// The early return keeps drag changes balanced: disabling adds 10 to drag and angular
			// drag of each rigidbody on visible addons, and enabling subtracts 10, so repeated
			// calls with the same value don't stack.
			if (enable == IsGravityEnabled)
			{
				return;
			}

			IsGravityEnabled = enable;

			foreach (var addon in AddonsManager.RootAddon.Where(a => a.IsVisible))
			{
				foreach (var body in addon.GetAllComponents<Rigidbody>())
				{
					body.useGravity = enable;
					body.angularDrag += enable ? -10 : 10;
					body.drag += enable ? -10 : 10;
				}
			}
		}

		private void CopyCharactedJoint(CharacterJoint source, CharacterJoint destination)
		{
			Rigidbody connectedBody = destination.connectedBody;

			destination.connectedBody = connectedBody;
		}

		private void CopyRigidbody(Rigidbody source, Rigidbody destination)
		{
			var isKinematic = destination.isKinematic;
			var useGravity = destination.useGravity;
			destination.isKinematic = isKinematic;
			destination.useGravity = useGravity;
		}

		private void ApplyChangesToPrefab(CharacterJoint joint, Rigidbody rigidBody, 
			GameObject prefabToModify, string prefabPath)
		{
			Transform bodyPart = null;
			var path = prefabPath;
			// Leading path segments are stripped until a child is found: "A/B/C" tries "A/B/C",
			// then "B/C", then "C"; if none match, bodyPart stays null and nothing is copied.
			while (bodyPart == null && path.Length > 0)
			{
				bodyPart = prefabToModify.transform.Find(path);
				if (bodyPart != null)
				{
					break;
				}

				var index = path.IndexOf('/');
				if (index < 0)
				{
					path = "";
				}
				else
				{
					path = path.Substring(index + 1);
				}
			}

			var prefabCharJoint = bodyPart?.GetComponent<CharacterJoint>();
			var prefabRigidBody = bodyPart?.GetComponent<Rigidbody>();
			if (prefabCharJoint != null)
			{
				CopyCharactedJoint(joint, prefabCharJoint);
			}

			if (prefabRigidBody != null)
			{
				CopyRigidbody(rigidBody, prefabRigidBody);
			}
		}

		public void SavePrefabs()
		{
		}
	}
}
