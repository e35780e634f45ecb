using Base;
using Base.Defs;
using Base.Utils;
using Base.Utils.Maths;
using System;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
	public partial class Addon
	{
		/// <summary>
		/// Moves the visual root to junk yard root. If called on a visual root, and visuals are hidden, they will be moved to junk yard.
		/// This is called from AddonsManager.
		/// On visuals show visual root is parented to its parent.
		/// </summary>
		public void RefreshJunkLocation()
		{
			// Nothing to move when no visuals were ever created.
			if (VisualRoot == null)
				return;

			// Visible visuals are parented in the scene and must not be junked.
			if (_visualRootGameObject.activeSelf)
				return;

			Transform junkyard = JunkyardContainer.transform;

			// assume visual root is not junked if we are not inside junkyard
			Transform p = VisualRoot;
			// Only roots already under the junkyard are regrouped; a hidden root elsewhere is left
			// as it is.
			while (p != junkyard)
			{
				p = p.parent;
				if (p == null)
				{
					return;
				}
			}

			// The old container is remembered so it can be destroyed if it ends up empty.
			Transform container = VisualRoot.parent;
			MoveToJunkyard();
			if (container.childCount == 0)
			{
				GameObject.Destroy(container.gameObject);
			}
		}

		private void MoveToJunkyard()
		{
			AddonsManager manager = GetAddonsManager();
			// Hidden visuals are grouped in the junkyard by rig container and rig root name, so
			// addons of the same character share a group.
			string junkyardVisualRootKey = manager != null
				? manager.RigRootContainer.name + "-" + manager.RigRoot.name
				: "_Unclaimed_";

			Transform containerForVisualRoot = UnityUtil.FindOrCreateTransform(JunkyardContainer, junkyardVisualRootKey);
			VisualRoot.parent = containerForVisualRoot;
		}

		/// <summary>
		/// Collects the top main addons of every addon attached below this one, and of those below
		/// them, each only once; the Contains check also ends recursion if the groups refer to each
		/// other.
		/// </summary>
		private void GetDetachBlockersImpl(List<Addon> blockers)
		{
			foreach (Addon addon in this)
			{
				var mainAddon = addon.MainAddon;
				while (mainAddon?.MainAddon != null)
				{
					mainAddon = mainAddon.MainAddon;
				}

				if (mainAddon != null)
				{
					if (!blockers.Contains(mainAddon))
					{
						blockers.Add(mainAddon);
						mainAddon.GetDetachBlockersImpl(blockers);
					}
				}
			}

			foreach (Addon subAddon in SubAddons)
			{
				subAddon.GetDetachBlockersImpl(blockers);
			}
		}

		/// <summary>
		/// Finds the suitable addon slot at target addon possibly target including
		/// padding addon and all direct and indirect parents.
		/// </summary>
		/// <param name="slotDef"></param>
		/// <returns></returns>
		public AddonSlot FindAddonSlot(AddonSlotDef slotDef)
		{
			// Breadth first search over this addon and its attached subtree; returns the first
			// match in that order.
			foreach (Addon addon in this)
			{
				foreach (AddonSlotImpl slot in addon.ProvidedSlots)
				{
					if (slot.SlotDef == slotDef)
					{
						return slot;
					}
				}
			}

			return null;
		}

		public IEnumerable<AddonSlot> FindAddonSlots(AddonSlotDef slotDef)
		{
			foreach (Addon addon in this)
			{
				foreach (AddonSlotImpl slot in addon.ProvidedSlots)
				{
					if (slot.SlotDef == slotDef)
					{
						yield return slot;
					}
				}
			}
		}

		/// <summary>
		/// Finds the suitable addon slot at target addon possibly target including
		/// padding addon and all direct and indirect parents.
		/// </summary>
		/// <param name="slotDefs"></param>
		/// <returns></returns>
		public AddonSlot FirstAddonSlot(IEnumerable<AddonSlotDef> slotDefs)
		{
			foreach (Addon addon in this)
			{
				foreach (AddonSlotImpl slot in addon.ProvidedSlots)
				{
					if (slotDefs.Contains(slot.SlotDef))
					{
						return slot;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Check if there are any slots that could be attached to children of target.
		/// The same logic is used for addon placement when applying. Virtually check if
		/// addon has placements for all target's sub-addons.
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		public bool HasSlotsFor(Addon target)
		{
			// check if we have an available slot provided by the target
			bool hasSlot = false;
			// Checks slot compatibility by def only; unlike CanAttachDirectly it does not care
			// whether the slot is already occupied.
			foreach (Addon addon in this)
			{
				foreach (AddonSlotImpl slot in addon.ProvidedSlots)
				{
					if (addon.AddonDef.ProvidesCompatibleSlotFor(slot.SlotDef, target.AddonDef))
					{
						hasSlot = true;
						break;
					}
				}

				if (hasSlot)
				{
					break;
				}
			}

			if (!hasSlot)
			{
				return false;
			}

			// recursively check whether nested subaddons can be attached
			Addon rootForSubaddons = GetRootAddon();
			foreach (Addon subAddon in target.SubAddons)
			{
				// A sub-addon can go either anywhere in this tree or inside the target itself.
				bool canBeAttachedPartially = rootForSubaddons.HasSlotsFor(subAddon);
				bool canBeAttachedNull = target.HasSlotsFor(subAddon);
				if (!canBeAttachedPartially && !canBeAttachedNull)
				{
					return false;
				}
			}

			// to attach self anywhere we need to control root of this tree (climbing down all slots)
			return true;
		}

		public AddonSlot FindSuitableAddonSlotsForMeAt(Addon parentAddon)
		{
			// check parent addon allows
			foreach (Addon parentOrCurrentAddon in parentAddon)
			{
				// Returns the first slot able to take the addon now, in breadth first order from
				// parentAddon; null if none.
				AddonSlotImpl slot = parentOrCurrentAddon.ProvidedSlots.FirstOrDefault(s => s.CanAttachDirectly(this));
				if (slot != null)
				{
					return slot;
				}
			}

			return null;
		}

		public Addon GetRootAddon()
		{
			Addon currentOrRoot = this;
			// The root is the first addon with no parent slot; that may be the manager root or a
			// detached addon.
			while (currentOrRoot._parentSlot != null)
			{
				currentOrRoot = currentOrRoot._parentSlot.Owner;
			}

			return currentOrRoot;
		}

		public bool IsParentOf(Addon addon)
		{
			// Climbs from the addon's parent, so an addon is never reported as its own parent.
			while (addon != null)
			{
				addon = addon.ParentSlot?.Owner;
				if (addon == this)
				{
					return true;
				}
			}

			return false;
		}

		private void AttachFullyTo(Addon parentAddon)
		{
			bool attached = false;
			// Picks the first free compatible slot in breadth first order, the same choice as
			// FindSuitableAddonSlotsForMeAt.
			foreach (Addon parentOrCurrentAddon in parentAddon)
			{
				AddonSlotImpl slot = parentOrCurrentAddon.ProvidedSlots.FirstOrDefault(s => s.CanAttachDirectly(this));
				if (slot != null)
				{
					AttachDirectlyTo(slot);
					attached = true;
					break;
				}
			}

			if (!attached)
			{
				Debug.LogError(
					$"Failed to attach {this} addon to {parentAddon}. Probably 2 or more sub-addons require the same slot.");

				return;
			}

			// Sub-addons attach against the whole tree, not only under this addon.
			Addon rootForSubaddons = parentAddon.GetRootAddon();
			foreach (Addon subAddon in SubAddons)
			{
				subAddon.AttachFullyTo(rootForSubaddons);
			}
		}

		/// <summary>
		/// Ensures proper detachment order and detaches all required addons to be able to detach this.
		/// If main addon is not also sub addon, it will point to the root addon.
		/// </summary>
		/// <returns>list of addons to re-attach proper addon will be the last. Will be empty if </returns>
		private List<Addon> DetachInternal(DetachMode mode)
		{
			// A sub-addon cannot be detached on its own; the main addon detaches it, or it must be
			// disconnected first.
			if (MainAddon != null)
			{
				Debug.LogError(
					$"Cannot detach/destroy sub addon {this} while still part of the main addon {MainAddon}! Disconnect me first if needed!",
					AddonDef);
				return new List<Addon>();
			}

			List<Addon> detachBlockers = GetDetachBlockers();

			// Detached from the deepest blocker to this addon's top main addon, so nothing is left
			// hanging from an addon that is gone.
			foreach (Addon blocker in detachBlockers)
			{
				blocker.DetachFully(mode);
			}

			// Reversed back so the list can be reattached in order, and this addon's top main
			// addon ends up last.
			detachBlockers.Reverse();
			return detachBlockers;
		}

		private void DetachFully(DetachMode mode)
		{
			// Sub-addons first, then the addon itself.
			foreach (Addon subAddon in SubAddons)
			{
				subAddon.DetachFully(mode);
			}

			DetachDirectly(mode);
		}

		private void AttachDirectlyTo(AddonSlotImpl parentSlot, bool forceReattach = false)
		{
			// check correctness
			if (parentSlot == _parentSlot)
			{
				Debug.LogWarning(
					$"Trying to attach addon {this} to {parentSlot.Owner} at slot {parentSlot} for a second time.");

				return;
			}

			// Only a forced reattach may change the slot; DetachDirectly has run before it.
			if (!forceReattach && _parentSlot != null)
			{
				Debug.LogError(
					$"Trying to attach addon {this} to {parentSlot.Owner} at slot {parentSlot}, but it is already attached to {_parentSlot} of {_parentSlot.Owner}");

				return;
			}

			if (!forceReattach && RequiredSlotBinds.All(sb => sb.RequiredSlot != parentSlot.SlotDef))
			{
				Debug.LogError(
					$"Trying to attach addon {this} to {parentSlot.Owner} at slot {parentSlot}, but slot isn't on the required slots list.");

				return;
			}

			if (!forceReattach && !AddonDef.IsCompatibleWithSlotFrom(parentSlot.SlotDef, parentSlot.Owner.AddonDef))
			{
				Debug.LogError(
					$"Trying to attach addon {this} to {parentSlot.Owner} at slot {parentSlot}, " +
					$"but {this} is not compatible with the slot. " +
					$"Requires owner tag: {AddonDef.RequiredSlotBinds.First(rb => rb.RequiredSlot == parentSlot.SlotDef).GameTagFilter}).");

				return;
			}

			AddonsManager manager = parentSlot.Owner.GetAddonsManager();

			// Slot and attach events fire before _parentSlot is set, so handlers still see the
			// addon unattached.
			parentSlot.OnAddonAttaching(this);
			Attaching?.Invoke(this);
			if (manager != null)
			{
				manager.AddonAttaching?.Invoke(this);
			}

			_parentSlot = parentSlot;

			// A slot holds any number of weak addons but at most one strong addon.
			if (AddonDef.WeakAddon)
			{
				if (parentSlot._weakAddons.Contains(this))
				{
					Debug.LogError(
						$"Trying to attach weak addon {this} to {parentSlot.Owner} at slot {parentSlot}, but addon is already present.");

					// Rolled back so the addon does not point at a slot that does not list it. The
					// Attaching events have already fired.
					_parentSlot = null;
					return;
				}

				parentSlot._weakAddons.Add(this);
			}
			else
			{
				if (parentSlot.StrongAddon != null)
				{
					Debug.LogError(
						$"Trying to attach strong addon {this} to {parentSlot.Owner} at slot {parentSlot}, but there is already strong addon there: {parentSlot.StrongAddon}");

					_parentSlot = null;
					return;
				}

				parentSlot.StrongAddon = this;
				// A newly attached strong addon hides the weak addons already in the slot, as its
				// HideWeakVisuals setting asks.
				HideVisualsUsingHidePolicy(manager, DetachMode.HideVisuals);
			}

			if (manager != null)
			{
				// Tags are merged for the whole subtree being attached, since its root now has a
				// manager.
				foreach (Addon tunnel in this)
				{
					tunnel.MergeTagsWithManager(manager);
				}
			}

			// update visuals
			TryAttachVisualsRecursively(manager, DetachMode.HideVisuals);

			_parentSlot.OnAddonAttached(this);
			Attached?.Invoke(this);
			if (manager != null)
			{
				manager.AddonAttached?.Invoke(this);
			}
		}


		/// <summary>
		/// Detaches from parent. Will not detach sub-addons and does not guarantee proper order!.
		/// </summary>
		private void DetachDirectly(DetachMode mode)
		{
			// Only an addon with neither a parent slot nor its own manager counts as detached.
			if (_parentSlot == null && _manager == null)
			{
				Debug.LogWarning($"Trying to detach addon {this} which is already detached.");

				return;
			}

			AddonsManager manager = GetAddonsManager();
			if (manager == null)
			{
				Debug.LogError($"Detaching {this} without any manager?", VisualRoot);
			}

			_parentSlot?.OnAddonDetaching(this);
			Detaching?.Invoke(this);
			if (manager != null)
			{
				manager.AddonDetaching?.Invoke(this);
			}

			// Visuals and merged tags are dropped for the whole subtree, while the slot links
			// below stay in place.
			foreach (Addon addon in this)
			{
				// detach all visuals, may be re-attached with a proper order if needed.
				addon.DetachVisuals(manager, mode);
				addon.ResetTags();
			}

			// detach for real
			if (_parentSlot != null)
			{
				if (AddonDef.WeakAddon)
				{
					if (!_parentSlot._weakAddons.Contains(this))
					{
						Debug.LogError(
							$"Trying to detach weak addon {this} from {_parentSlot.Owner} at slot {_parentSlot}, but the addon isn't found there.");

						return;
					}

					_parentSlot._weakAddons.Remove(this);
				}
				else
				{
					if (_parentSlot.StrongAddon != this)
					{
						Debug.LogError(
							$"Trying to detach strong addon {this} from {_parentSlot.Owner} at slot {_parentSlot}, but there is a different strong addon there: {_parentSlot.StrongAddon}");

						return;
					}

					_parentSlot.StrongAddon = null;

					// With the strong addon gone, the weak addons it hid are made visible again.
					if (AddonDef.HideWeakVisuals != AddonDef.HideMode.Show)
					{
						foreach (Addon weakAddon in _parentSlot._weakAddons)
						{
							weakAddon.TryAttachVisualsRecursively(manager, DetachMode.HideVisuals);
						}
					}
				}
			}

			// Cleared before the events below, so handlers see the addon detached. The old slot
			// is kept so it still receives OnAddonDetached.
			var detachedFromSlot = _parentSlot;
			_parentSlot = null;
			if (_manager != null)
			{
				_manager.__ClearRootAddon();
				_manager = null;
			}

			detachedFromSlot?.OnAddonDetached(this);
			Detached?.Invoke(this);
			if (manager != null)
			{
				manager.AddonDetached?.Invoke(this);
			}
		}

		/// <summary>
		/// True when another, strong addon in the same slot hides weak visuals.
		/// </summary>
		private bool IsHiddenByDirectStrongAddon =>
			_parentSlot != null &&
			_parentSlot.StrongAddon != null &&
			_parentSlot.StrongAddon != this &&
			_parentSlot.StrongAddon.AddonDef.HideWeakVisuals != AddonDef.HideMode.Show;

		private bool ShouldBeHiddenByParents()
		{
			if (IsHiddenByDirectStrongAddon)
			{
				return true;
			}

			Addon parentAddon = this;
			while (parentAddon._parentSlot != null)
			{
				Addon prevParentAddon = parentAddon;
				parentAddon = parentAddon._parentSlot.Owner;

				// Hides the addon when any slot on its way to the root has a strong addon, other
				// than the one on that path, set to HideAllRecursively.
				if (prevParentAddon._parentSlot?.StrongAddon?.AddonDef.HideWeakVisuals == AddonDef.HideMode.HideAllRecursively
				    && prevParentAddon._parentSlot.StrongAddon != prevParentAddon)
				{
					return true;
				}
			}

			return false;
		}

		private void TryAttachVisualsRecursively(AddonsManager manager, DetachMode mode)
		{
			// Without a manager, with rig processing off, or while a parent hides it, visuals are
			// hidden rather than attached.
			if (manager == null || !manager.ProcessRigAndVisuals || ShouldBeHiddenByParents())
			{
				HideVisualsUsingHidePolicy(manager, mode);
				return;
			}

			TryAttachVisualsRecursivelyImpl(manager, mode);
			// Joints are refreshed once after the whole subtree, not per addon.
			manager.__RefreshJointsIfNeeded();
		}

		private void TryAttachVisualsRecursivelyImpl(AddonsManager manager, DetachMode mode)
		{
			if (IsHiddenByDirectStrongAddon)
			{
				HideVisualsUsingHidePolicy(manager, mode);
				// HideAllRecursively also hides everything below, so the walk stops here.
				if (_parentSlot?.StrongAddon?.AddonDef.HideWeakVisuals == AddonDef.HideMode.HideAllRecursively)
				{
					return;
				}
			}

			if (!IsHiddenByDirectStrongAddon)
			{
				AttachVisuals(manager);
			}

			foreach (AddonSlot providedSlot in ProvidedSlots)
			{
				// Visible addons are skipped, and so are their children; this assumes a visible
				// addon already has its children in place.
				foreach (Addon addon in providedSlot.GetAllDirectAddons().Where(a => !a.IsVisible))
				{
					addon.TryAttachVisualsRecursivelyImpl(manager, mode);
				}
			}
		}

		private void HideVisualsUsingHidePolicy(AddonsManager manager, DetachMode mode)
		{
			switch (AddonDef.HideWeakVisuals)
			{
				case AddonDef.HideMode.HideWeakOnTheSameSlot:
					// Called only with a parent slot set; a strong addon hides only the weak
					// addons in its own slot.
					foreach (Addon weakAddon in _parentSlot._weakAddons)
					{
						weakAddon.DetachVisuals(manager, mode);
					}
					break;

				case AddonDef.HideMode.HideAllRecursively:
					foreach (Addon weakAddon in _parentSlot._weakAddons)
					{
						foreach (Addon recursivelyChildWeakAddon in weakAddon)
						{
							recursivelyChildWeakAddon.DetachVisuals(manager, mode);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Swaps the visual instance when the new tags select another prefab, and rebuilds it only
		/// if it was visible.
		/// </summary>
		public virtual void RefreshTags()
		{
			// A detached addon keeps only its own tags.
			AddonsManager manager = GetAddonsManager();
			if (manager == null)
			{
				ResetTags();
				return;
			}

			MergeTagsWithManager(manager);
			GameObject newVisualsSource = AddonDef.SkinData?.GetVisuals(this);
			if (newVisualsSource == VisualsSourcePrefab)
			{
				return;
			}

			// prepare to be reattached using new prefab.
			bool wasVisible = IsVisible;
			DetachVisuals(manager, DetachMode.DestroyVisuals);
			if (wasVisible)
			{
				AttachVisuals(manager, newVisualsSource);
				manager.__RefreshJointsIfNeeded();
			}
		}

		private void ResetTags() => GameTags.ReplaceRange(OwnTags);

		/// <summary>
		/// Merged tags are this addon's own tags plus the manager's shared tags.
		/// </summary>
		private void MergeTagsWithManager(AddonsManager manager) =>
			GameTags.ReplaceRange(OwnTags.Concat(manager.MergeWithAddonsTags));

		/// <summary>
		/// Creates visuals properly and attaches visual root to proper target.
		/// Skips if IsVisible is true - visuals are in place - so actually triggered on MakeVisible.
		/// Stores VisualsSourcePrefab, can be removed when DestroyVisuals is called.
		///
		/// Makes itself visible (visuals descends to rigRoot).
		/// </summary>
		private void AttachVisuals(AddonsManager manager, GameObject prefabVisual = null)
		{
			// A prefab that differs from the current one forces the old instance to be destroyed
			// first.
			prefabVisual = prefabVisual == null ? AddonDef.SkinData?.GetVisuals(this) : prefabVisual;
			if (prefabVisual != VisualsSourcePrefab && VisualsSourcePrefab != null)
			{
				DetachVisuals(manager, DetachMode.DestroyVisuals);
			}

			// No prefab means no visuals; the stored prefab is cleared to match.
			if (prefabVisual == null)
			{
				VisualsSourcePrefab = null;
				return;
			}

			bool wasVisible = IsVisible;
			bool prefabCloned = false;
			if (VisualRoot == null)
			{
				VisualsSourcePrefab = prefabVisual;
				VisualRoot = GameObject.Instantiate(VisualsSourcePrefab).transform;
				_visualRootGameObject = VisualRoot.gameObject;
				OwnedTransforms.Clear();
				OwnedTransforms.AddRange(_visualRootGameObject.GetComponentsInChildren<Transform>(true));

				InvalidateCollidersCache();
				prefabCloned = true;
				VisualsCreating?.Invoke(this);
				manager.AddonVisualsCreating?.Invoke(this);
			}
			else
			{
				// A reused instance may have been changed by physics, so transforms, rigidbodies
				// and joints are copied back from the prefab and the joints are reconnected to the
				// addon's own copies.
				if (manager.ProcessRigidbodiesAndJoints)
				{
					Dictionary<Transform, Transform> synchroPrefabToOwn = new Dictionary<Transform, Transform>();
					SynchWithPrefab(VisualRoot, VisualsSourcePrefab.transform, synchroPrefabToOwn);
					ReattachConnectedBodies(VisualRoot, synchroPrefabToOwn);
				}

				_visualRootGameObject.SetActive(true);
			}

			Transform attachTransform = GetAttachTransform(manager);
			// bone skinning moves all transforms using fast paths
			// later on visuals are just attached to the result transform
			if (AddonDef.SkinData.SkinsToRig)
			{
				Dictionary<Transform, Transform> equivalentBones = GetEquivalentBones(manager);

				// connect rigidbodies and joints
				if (manager.ProcessRigidbodiesAndJoints)
				{
					List<Component> tempComponents = CopyRigidbodiesJoints(manager, equivalentBones);

					// ensure we have a valid attachment per leaf: if no joint target was found, use last available one
					SetupJointConnections(attachTransform, equivalentBones);

					// The copies were only needed while connecting the joints.
					tempComponents.ForEach(GameObject.DestroyImmediate);

					// connect addons joints to Characters if not yet connected
					// if addon is within another structure that is somehow deactivated (e.g. belongs to the parent's visual at slot)
					// we want to fix it.
					ReconnectAllJointsIfNeeded(manager);
				}

				// move appropriate bones to their equivalent bones
				foreach (KeyValuePair<Transform, Transform> bonesPair in equivalentBones)
				{
					SkinBoneToRig(bonesPair.Key, bonesPair.Value);
				}
			}
			else if (_parentSlot != null && string.IsNullOrWhiteSpace(_parentSlot.AttachmentPointName))
			{
				Debug.LogError(
					$"{this} is not supposed to be skinned to the rig, but the parent slot {_parentSlot} at {_parentSlot.Owner} does not specify where to attach the visuals.",
					attachTransform);
			}

			// necessary to attach visual even in single bone skinned case
			VisualRoot.SetParent(attachTransform);
			UnityUtil.ResetTransform(VisualRoot);

			// Ragdoll state is applied only when the manager's mode differs from what was last
			// applied here.
			if (manager.CollidersRagdollMode != _collidersRagdollMode)
			{
				RefreshCollidersRagdoll(manager);
			}

			if (prefabCloned)
			{
				VisualsCreated?.Invoke(this);
				manager.AddonVisualsCreated?.Invoke(this);
			}

			if (wasVisible != IsVisible)
			{
				VisualsVisibilityChanged?.Invoke(this);
				manager.AddonVisibilityChanged?.Invoke(this);
			}
		}

		/// <summary>
		/// Detachment warrants for pure heriarrchical structure (even after Junkyard) without sugregators that are attached like Character.RigRoot (Characters container) to the hieriarchy directly.
		/// It also decouples the unadded addons from having toggle structure, not to be able to bind too soon.
		///
		/// Tree structure is valid so addons are ensured to be hidden whem removed.
		///
		/// Sub-addons are detached from the parent (rooted to rig, propagated transform changes).
		///
		/// Order in structure does not matter.
		///
		/// Sub-addons are not detached from the parent (if any).
		/// </summary>
		/// <param name="manager"></param>
		/// <param name="mode"></param>
		private void DetachVisuals(AddonsManager manager, DetachMode mode)
		{
			// Resets the applied mode so the next attach reapplies the ragdoll state.
			_collidersRagdollMode = CollidersRagdollActivationMode.Unmanaged;

			if (VisualRoot == null)
			{
				return;
			}

			bool wasVisible = IsVisible;
			if (mode == DetachMode.DestroyVisuals)
			{
				VisualsDestroying?.Invoke(this);
				manager?.AddonVisualsDestroying?.Invoke(this);
			}

			// detach visuals
			VisualRoot.parent = null;

			// restore parents, rigidbodies, joints
			Transform rigRoot = manager?.RigRoot;
			if (rigRoot != null)
			{
				// Iterates a copy because entries are removed inside the loop.
				foreach (KeyValuePair<Transform, Transform> skinned in _originalParents.ToList())
				{
					Transform childTransform = skinned.Key;
					Transform originalParent = skinned.Value;
					Transform newParent = childTransform.parent;
					// detect re-skins and do not restore if it failed
					if (childTransform.IsChildOf(rigRoot))
					{
						// detach rigidbody/joint
						if (manager.ProcessRigidbodiesAndJoints && manager.__UnregisterRigRigidbodyBone(this, newParent))
						{
							Rigidbody parentBody = newParent.GetComponent<Rigidbody>();
							if (parentBody)
							{
								// Destroys joints on other rig bones this addon registered that
								// are connected to the body being removed, unless another addon
								// still uses that bone.
								foreach (Joint joint in manager.GetRegisteredRigRigidbodyBones(this)
									.Where(t => !manager.HasRegisteredAddonsForRigRigidbodyBone(t))
									.Select(t => t.GetComponent<Joint>())
									.Where(joint => joint != null)
									.Where(joint => joint.connectedBody == parentBody))
								{
									GameObject.DestroyImmediate(joint);
								}
							}

							DestroyRigidbodyJoint(newParent);
						}

						// reparent and remove skinning
						AddonSkinnedToRigBone.SkinRule skinRule = GetSkinBoneRule(childTransform);
						if (skinRule == AddonSkinnedToRigBone.SkinRule.ReparentToEquivalentRigBone)
						{
							// Undoes the name marking done by SkinBoneToRig, using the rig bone's
							// name.
							childTransform.name = newParent.name;
						}

						childTransform.SetParent(originalParent);
						_originalParents.Remove(childTransform);

						if (skinRule == AddonSkinnedToRigBone.SkinRule.AddToCorrespondingRigParent)
						{
							CharacterJoint joint = childTransform.GetComponent<CharacterJoint>();
							if (joint)
							{
								joint.connectedBody = null;
							}

							// With physics off, the bone's pose is copied back from the prefab
							// instead.
							if (!manager.ProcessRigidbodiesAndJoints)
							{
								Transform source = UnityUtil.FindTransformInChildren(VisualsSourcePrefab.transform, childTransform.name);
								UnityUtil.CopyTransform(childTransform, source);
							}
						}
					}
				}
			}

			// destroy or hide visuals
			switch (mode)
			{
				case DetachMode.HideVisuals:
					// Hidden visuals keep their instance, so showing them again does not rebuild
					// it.
					_visualRootGameObject.SetActive(false);
					MoveToJunkyard();
					break;
				case DetachMode.DestroyVisuals:
					OwnedTransforms.Clear();
					_collidersCache.Clear();

					GameObject.Destroy(_visualRootGameObject);
					VisualRoot = null;
					_visualRootGameObject = null;
					_collidersRagdollMode = CollidersRagdollActivationMode.Unmanaged;
					VisualsDestroyed?.Invoke(this);
					manager?.AddonVisualsDestroyed?.Invoke(this);
					break;
			}

			if (wasVisible != IsVisible)
			{
				VisualsVisibilityChanged?.Invoke(this);
				manager.AddonVisibilityChanged?.Invoke(this);
			}
		}

		/// <summary>
		/// In case where AddonSlot specifies an attachTo addon this function gets
		/// the transform of that specified addon;
		/// Otherwise it returns the rig root transform.
		/// </summary>
		/// <param name="manager"></param>
		/// <returns></returns>
		private Transform GetAttachTransform(AddonsManager manager)
		{
			// Falls back to the rig root when there is no attach point or it cannot be found.
			Transform result = manager.RigRoot;
			if (_parentSlot == null || string.IsNullOrWhiteSpace(_parentSlot.AttachmentPointName))
			{
				return result;
			}

			string slotName = _parentSlot.AttachmentPointName;
			result = manager.FindTransform(slotName, false);

			if (result == null)
			{
				Debug.LogError(
					$"Trying to attach visuals of {this} to node {slotName} but none found as child of  {manager.RigRoot.name}",
					manager.RigRoot);

				result = manager.RigRoot;
			}

			return result;
		}

		/// <summary>
		/// Builds the pairs of visual skin bone transform key and its corresponding value rig transform
		/// based on the AddonSkinnedToRigBone components.
		///
		/// If skin rule is ReparentToCorrespondingRigBone then a search for a corresponding transform
		/// bone is performed, otherwise the clonedAddon's parent transform is stored as the value.
		/// </summary>
		private Dictionary<Transform, Transform> GetEquivalentBones(AddonsManager manager)
		{
			Dictionary<Transform, Transform> equivalentBonesAddonToRig = new Dictionary<Transform, Transform>();

			foreach (Transform ownBone in OwnedTransforms)
			{
				// Bones whose names start with "EXT_" are never matched to the rig.
				if (ownBone.name.StartsWith("EXT_"))
				{
					continue;
				}

				Transform rigEquivalentBone = null;

				AddonSkinnedToRigBone.SkinRule skinRule = GetSkinBoneRule(ownBone);
				switch (skinRule)
				{
					case AddonSkinnedToRigBone.SkinRule.ReparentToEquivalentRigBone:
						// Matched by name; the first rig bone with the same name wins.
						rigEquivalentBone = manager.GetAllRigOnlyBones().FirstOrDefault(bone => ownBone.name == bone.name);
						break;

					case AddonSkinnedToRigBone.SkinRule.AddToCorrespondingRigParent:
						rigEquivalentBone = manager.GetAllRigOnlyBones().FirstOrDefault(bone => ownBone.parent.name == bone.name);
						break;
				}

				if (rigEquivalentBone != null)
				{
					equivalentBonesAddonToRig.Add(ownBone, rigEquivalentBone);
				}
			}

			return equivalentBonesAddonToRig;
		}

		/// <summary>
		/// Bones without an AddonSkinnedToRigBone component use ReparentToEquivalentRigBone.
		/// </summary>
		private static AddonSkinnedToRigBone.SkinRule GetSkinBoneRule(Transform ownBone) =>
			ownBone.GetComponent<AddonSkinnedToRigBone>()?.Rule ?? AddonSkinnedToRigBone.SkinRule.ReparentToEquivalentRigBone;

		/// <summary>
		/// Rules:
		/// - ReparentToCorrespondingRigBone: reparents the skinned GO's transform to the newly found rigEquivalentBone
		/// and resets transform. For the class to be able to detach this, the name of the OwnBone transform is marked,
		/// prefixed with a constant.
		/// - AddToCorrespondingRigParent: consumes the transform state of the original transform, reparents the skinned GO's transform to
		/// the newly found rigEquivalentBone and reapplies the state.
		/// </summary>
		/// <param name="ownBone"></param>
		/// <param name="rigBone"></param>
		private void SkinBoneToRig(Transform ownBone, Transform rigBone)
		{
			AddonSkinnedToRigBone.SkinRule skinRule = GetSkinBoneRule(ownBone);

			if (skinRule == AddonSkinnedToRigBone.SkinRule.DontMove)
			{
				return;
			}

			Transform ownParent = ownBone.parent;
			// Saved for every moved bone so DetachVisuals can restore it.
			_originalParents[ownBone] = ownParent;

			if (skinRule == AddonSkinnedToRigBone.SkinRule.ReparentToEquivalentRigBone)
			{
				ownBone.SetParent(rigBone);
				UnityUtil.ResetTransform(ownBone);
				ownBone.name = string.Format(MovedBoneNameFormat, ownBone.name, AddonDef.name);
				return;
			}

			// AddToCorrespondingRigParent
			AddonsManager.TransformState boneState = new AddonsManager.TransformState(ownBone);
			ownBone.SetParent(rigBone);
			boneState.Reapply();
		}

		/// <summary>
		/// Copies the components from visuals moved to rig skeleton into equivalent rig skeleton bone.
		///
		/// Returns the temporary components created during the copy.
		/// </summary>
		/// <param name="manager"></param>
		/// <param name="equivalentBones"></param>
		/// <returns></returns>
		private List<Component> CopyRigidbodiesJoints(AddonsManager manager, Dictionary<Transform, Transform> equivalentBones)
		{
			List<Component> tempComponents = new List<Component>(equivalentBones.Count);
			foreach (KeyValuePair<Transform, Transform> bonesPair in equivalentBones)
			{
				// Only bones moved onto a matching rig bone take their rigidbody and joint with
				// them; each bone that gets one is registered for detach.
				if (GetSkinBoneRule(bonesPair.Key) == AddonSkinnedToRigBone.SkinRule.ReparentToEquivalentRigBone
				    && AddonUtil.CopyRigidBodyAndJoint(bonesPair.Key.gameObject, bonesPair.Value.gameObject, tempComponents))
				{
					manager.__RegisterRigRigidbodyBone(this, bonesPair.Value);
				}
			}

			return tempComponents;
		}

		private static void DestroyRigidbodyJoint(Transform bone)
		{
			CharacterJoint joint = bone.GetComponent<CharacterJoint>();
			if (joint)
			{
				GameObject.DestroyImmediate(joint);
			}

			Rigidbody rigidbody = bone.GetComponent<Rigidbody>();
			if (rigidbody)
			{
				GameObject.DestroyImmediate(rigidbody);
			}
		}

		/// <summary>
		/// Assembles the foundations for Joints connection.
		///
		/// Interpolation or prediction of the joints would be nice in some cases, but heavy to set up
		/// for most of the cases.
		///
		/// Theory:
		///
		/// Within the transform hierarchy joints are the most fit connecting rigidbody. But only in
		/// positive direction from root, as joint connection a affects the child rigidbody (e.g. parent-child).
		///
		/// They don't connect arbitrary addons as there is an imbalance both in mass and in transform hierarchy.
		///
		/// Makeup:
		///
		/// Visual model part.
		///
		/// <code>
		///     X           Mapping from original skeleton to model's skeleton
		///   / |           This is for reference, as not all transforms are skinned and transform names are used.
		///  A  R         In this case structure is preserved, but remapping is needed.
		///  | / |  \
		///  B A  G M      B-A, E-G, G-M connected
		/// </code>
		///
		/// Rigidbody original skeleton part.
		/// <code>
		///     *           #    defines connected rigidbody
		///   / |           X->* groupping
		///  #  *  *        *->X 'merging'
		///  | / |  \
		///  # #  * #       better mapping: X -> # ; *
		/// </code>
		///
		/// Details and rationale:
		///
		/// Visual model transforms are groupped together (failed rigidbodies are not skinned and effectively
		/// stripped out from the skeleton), so #s are direct approximations from copied rigidbodies:
		/// * if original skeleton rigidbody is skippen, the next rigidbody up in hierarchy is used.
		/// * if setup already has connected rigidbody X, we can only replace it if there is single rigidbody, e.g X is substituted
		/// to *, because connecting two addons to a single skinned bone or two skinned to a single seems unbalanced.
		/// * the final decision is to use target addon's parent rigidbody.
		/// * additionaly multiple joints can be connected to the same transform.
		///
		/// As a nice feature - detaching means destroying the connection so the joint is destroyed.
		/// All connected joint do have their rigidbodies as children (so they get attached by hierarchy).
		/// </summary>
		/// <remarks>Important:</remarks>
		/// <remarks>Joint structure should be established after rigidbodies are moved to new positions. </remarks>
		private void SetupJointConnections(Transform attachmentPoint, Dictionary<Transform, Transform> equivalentBones)
		{
			// Joints with no connected body are linked to the nearest rigidbody above them; joints
			// with one are remapped to the copied bodies.
			foreach (Transform ownBone in this.OwnedTransforms)
			{
				CharacterJoint ownJoint = ownBone.GetComponent<CharacterJoint>();
				if (ownJoint == null)
				{
					continue;
				}

				Transform equivalentBone = null;

				AddonSkinnedToRigBone.SkinRule skinRule = GetSkinBoneRule(ownBone);

				if (skinRule == AddonSkinnedToRigBone.SkinRule.DontMove)
				{
					// A joint on a DontMove bone throws and aborts the visual attach.
					throw new NotSupportedException("Skin rule DontMove is not yet supported");
				}
				else if (skinRule == AddonSkinnedToRigBone.SkinRule.ReparentToEquivalentRigBone)
				{
					if (equivalentBones.TryGetValue(ownBone, out equivalentBone))
					{
						// The joint now used is the copy on the rig bone, which may be missing.
						ownJoint = equivalentBone.GetComponent<CharacterJoint>();
					}
				}
				else
				{
					equivalentBone = ownBone;
				}

				Rigidbody originalTarget = ownJoint.connectedBody;

				// connect unset source bodies
				if (originalTarget == null)
				{
					Rigidbody targetRigidbody = null;

					// source body 'parent first' approach
					if (equivalentBone != null && equivalentBone.parent != null)
					{
						targetRigidbody = equivalentBone.parent.GetComponentInParent<Rigidbody>(true);
					}

					// parent addon body 'first' approach
					if (targetRigidbody == null)
					{
						// Falls back to a body above the attach point.
						targetRigidbody = attachmentPoint.GetComponentInParent<Rigidbody>(true);
					}

					if (targetRigidbody != null)
					{
						ownJoint.connectedBody = targetRigidbody;
					}
					else
					{
						if (_parentSlot != null)
						{
							Debug.LogError(
								$"No Rigidbody available for joint {ownJoint.name} of addon {this} at slot {_parentSlot}.", ownJoint);
						}

						if (skinRule == AddonSkinnedToRigBone.SkinRule.ReparentToEquivalentRigBone)
						{
							// addon cant have joints without rigidbodies
							GameObject.Destroy(ownJoint);
						}
					}
				}
				else
				{
					// remap connected bodies to their own copies
					if (equivalentBones.TryGetValue(originalTarget.transform, out Transform newTarget)
					    && GetSkinBoneRule(originalTarget.transform) != AddonSkinnedToRigBone.SkinRule.AddToCorrespondingRigParent)
					{
						Rigidbody newTargetBody = newTarget.GetComponent<Rigidbody>();
						ownJoint.connectedBody = newTargetBody;
					}
				}
			}
		}

		/// <summary>
		/// If rigidbodies are disabled, copied in non-rigidbody active gameobject and then moved back
		/// then their state causes joint destruction.
		///
		/// Same for RB being also disabled. Reconnect addon's joints in such cases,
		/// so when we plug it to the target.
		/// </summary>
		/// <param name="manager"></param>
		private void ReconnectAllJointsIfNeeded(AddonsManager manager)
		{
			// Passes null to get bones registered by any addon.
			foreach (Transform copiedBoneWithJoint in manager.GetRegisteredRigRigidbodyBones(null))
			{
				Joint joint = copiedBoneWithJoint.GetComponent<Joint>();
				if (!joint || joint.connectedBody != null)
				{
					continue;
				}

				joint.connectedBody =
					joint.transform.parent.GetComponentInParent<Rigidbody>(AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
				if (joint.connectedBody == null)
				{
					Debug.LogError(
						$"Joint {joint.name} could not find rigidbody to connect to, for {this} at {manager.RigRootContainer.name}", joint);
				}
			}
		}

		public IEnumerable<UnityEngine.Transform> FindTransforms(Func<Transform, bool> predicate) =>
			OwnedTransforms.Where(predicate);

		public IEnumerable<UnityEngine.Transform> FindTransforms(string name) => FindTransforms(x => x.name == name);

		public UnityEngine.Transform FindTransform(string name) => FindTransforms(x => x.name == name).FirstOrDefault();

		/// <summary>
		/// The predicate is applied twice; the result is the same first match.
		/// </summary>
		public UnityEngine.Transform FindTransform(Func<Transform, bool> predicate) =>
			FindTransforms(predicate).FirstOrDefault(predicate);

		public void InvalidateCollidersCache()
		{
			_collidersCache.Clear();
			foreach (Transform ownedTransform in OwnedTransforms)
			{
				_collidersCache.AddRange(ownedTransform.GetComponents<Collider>());
			}
		}

		public void DestroyColliders(UnityLayer layer)
		{
			// Iterates a copy because matching entries are removed.
			foreach (Collider collider in _collidersCache.ToList())
			{
				if (collider.gameObject.layer == layer.Index)
				{
					_collidersCache.Remove(collider);
					GameObject.Destroy(collider);
				}
			}
		}

		/// <summary>
		/// Enumerates compontents by type in the structure.
		///
		/// Enumeration order is not reliable.
		/// </summary>
		/// <typeparam name="T">Allows for Collider,Rigidbody,Joint,Transform types</typeparam>
		/// <returns>every component parented in this structure, including addon itself.</returns>
		public IEnumerable<T> GetAllComponents<T>() where T : Component
		{
			// Rigidbodies and joints can be not in the parent-child chain, so we need to track them from original copy to rig.
			// Colliders on the other hand are in the GO in the same hierarchy.
			if (typeof(Rigidbody).IsAssignableFrom(typeof(T)) || typeof(Joint).IsAssignableFrom(typeof(T)))
			{
				if (!VisualsReady)
				{
					Debug.LogError(
						$"Trying to get {typeof(T).Name} components while visuals not attached for {this}. This won't end well.",
						AddonDef);
				}

				foreach (T component in GetAllComponentsFromRig<T>())
				{
					yield return component;
				}
			}
			else if (typeof(Collider).IsAssignableFrom(typeof(T)))
			{
				foreach (Collider ownedComponent in _collidersCache)
				{
					T i = ownedComponent as T;
					if (i)
					{
						yield return i;
					}
				}
			}
			else
			{
				foreach (Transform ownedTransform in OwnedTransforms)
				{
					T[] components = ownedTransform.GetComponents<T>();
					foreach (T component in components)
					{
						yield return component;
					}
				}
			}
		}

		private IEnumerable<T> GetAllComponentsFromRig<T>() where T : Component
		{
			if (!IsVisible)
			{
				Debug.LogError(
					$"Trying to get {typeof(T).Name} while visuals not visible for {this}. This is not supported, list rigidbodies/joints might not be full.",
					AddonDef);
			}

			foreach (Transform ownedTransform in OwnedTransforms)
			{
				if (ownedTransform == null)
				{
					Debug.LogError($"{this} has missing owned transform! Please report this!");
				}

				T component = ownedTransform.GetComponent<T>();
				if (component)
				{
					yield return component;
				}
			}

			// Also yields components on the rig bones that skinned bones now hang from.
			foreach (KeyValuePair<Transform, Transform> pair in _originalParents)
			{
				T component = pair.Key.parent.GetComponent<T>();
				if (component)
				{
					yield return component;
				}
			}
		}

		public void RefreshCollidersRagdoll(AddonsManager manager)
		{
			// avoid enables semi-random 'physics' at construction
			// avoid enabling/disabling rigidbodies not in the ragdoll at all
			// delegate controlling to manager in this case
			CollidersRagdollActivationMode collidersRagdollMode = manager.CollidersRagdollMode;

			// Unmanaged mode leaves bodies and colliders as they are.
			if (manager.CollidersRagdollMode == CollidersRagdollActivationMode.Unmanaged)
			{
				_collidersRagdollMode = collidersRagdollMode;
				return;
			}

			if (!IsVisible)
			{
				_collidersRagdollMode = collidersRagdollMode;
				// we are disabled and unmanaged, bye
				return;
			}

			// Bodies only change when entering or leaving Ragdoll, or on first application.
			bool needsRagdollChange =
				   collidersRagdollMode == CollidersRagdollActivationMode.Ragdoll
				|| _collidersRagdollMode == CollidersRagdollActivationMode.Ragdoll
				|| _collidersRagdollMode == CollidersRagdollActivationMode.Unmanaged;

			// in case we are not managed, we need to update all of them to the current activation mode
			if (needsRagdollChange)
			{
				foreach (Rigidbody rigidbody in GetAllComponentsFromRig<Rigidbody>())
				{
					// enable/disable
					rigidbody.isKinematic = !(collidersRagdollMode == CollidersRagdollActivationMode.Ragdoll);
					// just copy
					rigidbody.useGravity = manager.RagdollUsesGravity;
				}
			}

			foreach (Collider collider in _collidersCache)
			{
				// naming and stuff does not help - better check as code
				int colliderLayer = collider.gameObject.layer;
				bool activateRagdolls =
					(UnityLayers.Ragdolls.Index == colliderLayer) &&
					(collidersRagdollMode == CollidersRagdollActivationMode.Ragdoll);

				bool activateCharacter =
					(UnityLayers.Characters.Index == colliderLayer) &&
					(collidersRagdollMode == CollidersRagdollActivationMode.Targeting);

				// A collider is on only when its layer matches the mode; every other collider is
				// turned off.
				collider.enabled = activateRagdolls || activateCharacter;
			}

			_collidersRagdollMode = collidersRagdollMode;
		}

		/// <summary>
		/// Recursive copying from prefab to visuals. Only public fields of transform, joint, rigidbody
		/// at the same name.
		/// </summary>
		/// <param name="ownTransform"></param>
		/// <param name="prefabTransform"></param>
		/// <param name="prefabToOwn"></param>
		private static void SynchWithPrefab(Transform ownTransform, Transform prefabTransform, Dictionary<Transform, Transform> prefabToOwn)
		{
			prefabToOwn[prefabTransform] = ownTransform;

			AddonUtil.CopyRigidBodyAndJoint(prefabTransform.gameObject, ownTransform.gameObject, null);
			UnityUtil.CopyTransform(ownTransform, prefabTransform);
			foreach (Transform prefabChildTransform in prefabTransform)
			{

				// Children are matched by name; a missing child is logged and its subtree skipped.
				Transform childTransform = ownTransform.Find(prefabChildTransform.name);
				if (childTransform == null)
				{
					Debug.LogError($"Could not find transform {prefabChildTransform.name} in own prefab {prefabChildTransform.transform.root.name}!!",
						ownTransform);
				}
				else
				{
					SynchWithPrefab(childTransform, prefabChildTransform, prefabToOwn);
				}
			}
		}

		/// <summary>
		/// After copying own structure we need to reestablish the connections based on who they connect in the prefab.
		/// </summary>
		/// <param name="ownTransform"></param>
		/// <param name="prefabToOwn"></param>
		private static void ReattachConnectedBodies(Transform ownTransform, Dictionary<Transform, Transform> prefabToOwn)
		{
			// joint on our side
			Joint ownJoint = ownTransform.GetComponent<Joint>();
			if (ownJoint != null)
			{
				// find original body bone matching the body we are copying
				Joint prefabJoint = prefabToOwn.First(pair => pair.Value == ownTransform).Key.GetComponent<Joint>();
				if (prefabJoint.connectedBody)
				{
					// remap connected bodies to their own copies
					ownJoint.connectedBody =
						prefabToOwn[prefabJoint.connectedBody.transform].GetComponent<Rigidbody>();
				}
			}
			foreach (Transform c in ownTransform)
			{
				ReattachConnectedBodies(c, prefabToOwn);
			}
		}
	}
}
