using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
	/// <summary>
	/// Owns the rig of a character or item and the tree of addons attached to it. The rig is an
	/// instance of the def's rig prefab under a container; addon visuals hang from its bones.
	/// The manager's own tags that addons take part in (see
	/// <see cref="AddonMergeGameTagsWithManagerAttribute"/>) are merged into every attached addon.
	/// </summary>
	public class AddonsManager : Defineable
	{
		/// <summary>
		/// A transform's local position, rotation and scale, to be put back later.
		/// </summary>
		public class TransformState
		{
			public readonly Transform Transform;
			public readonly Vector3 LocalPosition;
			public readonly Quaternion LocalRotation;
			public readonly Vector3 LocalScale;

			public TransformState(Transform transform)
			{
				Transform = transform;
				LocalPosition = transform.localPosition;
				LocalRotation = transform.localRotation;
				LocalScale = transform.localScale;
			}

			public void Reapply()
			{
				Transform.localPosition = LocalPosition;
				Transform.localRotation = LocalRotation;
				Transform.localScale = LocalScale;
			}
		}

		public BaseDef BaseDef { get; set; }
		public AddonsManagerDef AddonsManagerDef => (AddonsManagerDef)BaseDef;
		public DefRepository Repo { get; private set; }

		/// <summary>
		/// The addon at the root of the tree; set and cleared by the addon itself.
		/// </summary>
		public Addon RootAddon { get; private set; }

		public Transform RigRootContainer { get; private set; }
		public Transform RigRoot { get; private set; }
		public Transform RootMotionNode { get; private set; }
		public AddonsHotTransforms RigHotTransforms { get; private set; }

		public GameTagsList GameTags { get; } = new GameTagsList();

		/// <summary>
		/// The manager's tags that attached addons merge with their own.
		/// </summary>
		public IEnumerable<GameTagDef> MergeWithAddonsTags =>
			GameTags.Where(t => AddonMergeGameTagsWithManagerAttribute.ShouldAddonMergeTagsWithAddonManager(t.GetType()));

		/// <summary>
		/// Off for a manager that only keeps the addon tree, with no visuals shown.
		/// </summary>
		public bool ProcessRigAndVisuals { get; set; } = true;
		public bool ProcessRigidbodiesAndJoints { get; set; } = true;
		public bool RagdollUsesGravity { get; private set; } = true;

		/// <summary>
		/// Off leaves joints that lost their body as they are until ReinitializeJoints is called.
		/// </summary>
		public bool AutoReinitializeJoints { get; set; } = true;
		public CollidersRagdollActivationMode CollidersRagdollMode { get; private set; }

		public Addon.AddonEventHandler AddonAttaching;
		public Addon.AddonEventHandler AddonAttached;
		public Addon.AddonEventHandler AddonDetaching;
		public Addon.AddonEventHandler AddonDetached;
		public Addon.AddonEventHandler AddonVisualsCreating;
		public Addon.AddonEventHandler AddonVisualsCreated;
		public Addon.AddonEventHandler AddonVisualsDestroying;
		public Addon.AddonEventHandler AddonVisualsDestroyed;
		public Addon.AddonEventHandler AddonVisibilityChanged;

		/// <summary>
		/// Raised when the first addon moves a rigidbody onto a rig bone.
		/// </summary>
		public event Action<Transform> RegisteringRigidbodyBoneFirst;

		/// <summary>
		/// Raised when the last addon takes its rigidbody off a rig bone.
		/// </summary>
		public event Action<Transform> UnregisteringRigidbodyBoneLast;

		private readonly Dictionary<Transform, HashSet<Addon>> _rigidbodyBones = new Dictionary<Transform, HashSet<Addon>>();
		private List<Transform> _rigOnlyBones = new List<Transform>();
		private bool _jointsDirty;

		public void Init(BaseDef def, DefRepository repo)
		{
			BaseDef = def;
			Repo = repo;
			if (AddonsManagerDef.Tags != null)
			{
				GameTags.AddRange(AddonsManagerDef.Tags);
			}
			GameTags.Changed += OnGameTagsChanged;
		}

		/// <summary>
		/// Attached addons take the manager's new tags, which may change their visuals.
		/// </summary>
		private void OnGameTagsChanged()
		{
			if (RootAddon == null)
			{
				return;
			}

			foreach (Addon addon in RootAddon)
			{
				addon.RefreshTags();
			}
		}

		/// <summary>
		/// Takes the def's rig under the container (a new object when none is given): a rig of that
		/// name already there that no manager uses, or else, and always with InstantiateRig, a new
		/// instance of it. Then sets up the components the rig's bones are found by. The rig's
		/// animator runs only when processAnimations is set.
		/// </summary>
		public void SetupRig(Transform container, bool processAnimations = true, bool InstantiateRig = false)
		{
			if (container == null)
			{
				container = new GameObject(AddonsManagerDef.name).transform;
			}
			RigRootContainer = container;

			GameObject rig = InstantiateRig ? null : FindFreeRig(container);
			if (rig == null)
			{
				rig = AddonsManagerDef.Rig != null
					? UnityEngine.Object.Instantiate(AddonsManagerDef.Rig, container)
					: new GameObject("Rig");
				rig.transform.SetParent(container, false);
				rig.name = AddonsManagerDef.Rig != null ? AddonsManagerDef.Rig.name : rig.name;
			}
			RigRoot = rig.transform;
			_rigOnlyBones = RigRoot.GetComponentsInChildren<Transform>(true).ToList();

			RootMotionNode = string.IsNullOrEmpty(AddonsManagerDef.RootMotionNodeName)
				? RigRoot
				: _rigOnlyBones.FirstOrDefault(t => t.name == AddonsManagerDef.RootMotionNodeName) ?? RigRoot;

			Animator animator = rig.GetComponent<Animator>();
			if (animator != null)
			{
				animator.enabled = processAnimations;
			}

			RigHotTransforms = rig.GetComponent<AddonsHotTransforms>() ?? rig.AddComponent<AddonsHotTransforms>();
			AddonsProviderMonoBehaviour provider = rig.GetComponent<AddonsProviderMonoBehaviour>() ?? rig.AddComponent<AddonsProviderMonoBehaviour>();
			provider.Init(this);
			if (ProcessRigAndVisuals && ProcessRigidbodiesAndJoints)
			{
				AddonPhysicsCrashHackFix crashFix = rig.GetComponent<AddonPhysicsCrashHackFix>() ?? rig.AddComponent<AddonPhysicsCrashHackFix>();
				crashFix.Init(this);
			}
		}

		private GameObject FindFreeRig(Transform container)
		{
			if (AddonsManagerDef.Rig == null)
			{
				return null;
			}

			for (int i = 0; i < container.childCount; i++)
			{
				Transform child = container.GetChild(i);
				AddonsProviderMonoBehaviour provider = child.GetComponent<AddonsProviderMonoBehaviour>();
				if (child.name == AddonsManagerDef.Rig.name && (provider == null || provider.AddonsManager == null))
				{
					return child.gameObject;
				}
			}

			return null;
		}

		/// <summary>
		/// The bones of the rig itself, without the addon visuals that hang from them.
		/// </summary>
		public IEnumerable<Transform> GetAllRigOnlyBones()
		{
			return _rigOnlyBones.Where(t => t != null);
		}

		/// <summary>
		/// A transform of that name under the rig, visuals hanging from it included; with
		/// searchAddons, the attached addons' own transforms are searched as well.
		/// </summary>
		public Transform FindTransform(string name, bool searchAddons = true)
		{
			if (RigRoot != null)
			{
				foreach (Transform t in RigRoot.GetComponentsInChildren<Transform>(true))
				{
					if (t.name == name)
					{
						return t;
					}
				}
			}

			if (searchAddons && RootAddon != null)
			{
				foreach (Addon addon in RootAddon)
				{
					Transform t = addon.FindTransform(name);
					if (t != null)
					{
						return t;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// An empty manager takes the addon as its root; otherwise the addon is attached into the
		/// tree, and nothing changes when it does not fit.
		/// </summary>
		public bool TryAttachAddon(Addon addon)
		{
			if (RootAddon == null)
			{
				addon.TransferToEmpty(this);
				return RootAddon == addon;
			}

			return addon.TryAttachTo(RootAddon);
		}

		/// <summary>
		/// Attaches the addons into the tree; false when any could not be attached.
		/// </summary>
		public bool SetupAddons(IEnumerable<Addon> addons, bool reportErrors)
		{
			if (RootAddon == null)
			{
				return !addons.Any();
			}

			return RootAddon.BulkAttachAddons(addons, reportErrors);
		}

		public void SetRagdollMode(CollidersRagdollActivationMode mode)
		{
			CollidersRagdollMode = mode;
			if (RootAddon == null)
			{
				return;
			}

			foreach (Addon addon in RootAddon)
			{
				addon.RefreshCollidersRagdoll(this);
			}
		}

		/// <summary>
		/// Rigidbodies of the addons shown take the setting when their ragdoll state is applied.
		/// </summary>
		public void SetRagdollUsesGravity(bool useGravity)
		{
			RagdollUsesGravity = useGravity;
			if (RootAddon == null)
			{
				return;
			}

			foreach (Addon addon in RootAddon)
			{
				addon.RefreshCollidersRagdoll(this);
			}
		}

		/// <summary>
		/// Destroys the addon tree and the rig.
		/// </summary>
		public void Destroy()
		{
			RootAddon?.DestroyAll();
			RootAddon = null;
			if (RigRoot != null)
			{
				UnityEngine.Object.Destroy(RigRoot.gameObject);
			}
			RigRoot = null;
			RootMotionNode = null;
			RigHotTransforms = null;
			_rigOnlyBones.Clear();
			_rigidbodyBones.Clear();
		}

		/// <summary>
		/// Connects every joint on a rig bone that lost its body to the nearest body above it.
		/// </summary>
		public void ReinitializeJoints()
		{
			_jointsDirty = false;
			foreach (Transform bone in _rigidbodyBones.Keys.Where(b => b != null))
			{
				Joint joint = bone.GetComponent<Joint>();
				if (joint != null && joint.connectedBody == null && bone.parent != null)
				{
					joint.connectedBody = bone.parent.GetComponentInParent<Rigidbody>();
				}
			}
		}

		/// <summary>
		/// Rig bones that hold a rigidbody moved there by the addon, or by any addon when null.
		/// </summary>
		public IEnumerable<Transform> GetRegisteredRigRigidbodyBones(Addon addon)
		{
			return _rigidbodyBones.Where(p => addon == null || p.Value.Contains(addon)).Select(p => p.Key).ToList();
		}

		public bool HasRegisteredAddonsForRigRigidbodyBone(Transform bone)
		{
			return _rigidbodyBones.TryGetValue(bone, out HashSet<Addon> addons) && addons.Count > 0;
		}

		public void __SetRootAddon(Addon addon)
		{
			RootAddon = addon;
		}

		public void __ClearRootAddon()
		{
			RootAddon = null;
		}

		public void __RegisterRigRigidbodyBone(Addon addon, Transform bone)
		{
			if (!_rigidbodyBones.TryGetValue(bone, out HashSet<Addon> addons))
			{
				addons = new HashSet<Addon>();
				_rigidbodyBones.Add(bone, addons);
			}

			if (addons.Add(addon))
			{
				_jointsDirty = true;
				if (addons.Count == 1)
				{
					RegisteringRigidbodyBoneFirst?.Invoke(bone);
				}
			}
		}

		/// <summary>
		/// False when the addon had not registered the bone.
		/// </summary>
		public bool __UnregisterRigRigidbodyBone(Addon addon, Transform bone)
		{
			if (!_rigidbodyBones.TryGetValue(bone, out HashSet<Addon> addons) || !addons.Contains(addon))
			{
				return false;
			}

			if (addons.Count == 1)
			{
				UnregisteringRigidbodyBoneLast?.Invoke(bone);
			}
			addons.Remove(addon);
			if (addons.Count == 0)
			{
				_rigidbodyBones.Remove(bone);
			}
			_jointsDirty = true;
			return true;
		}

		public void __RefreshJointsIfNeeded()
		{
			if (_jointsDirty && AutoReinitializeJoints)
			{
				ReinitializeJoints();
			}
		}
	}
}
