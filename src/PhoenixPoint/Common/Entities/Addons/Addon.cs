using Base;
using PhoenixPoint.Common.Core;
using Base.Defs;
using System.Collections.Generic;
using System.Linq;
using Base.Utils;
using Base.Utils.Maths;
using System;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Utils;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
	/// <summary>
	/// Root of an Addon in the hierarchy.
	/// 
	/// Addons are complex structures, but hidden behind a simple interface.
	///
	/// An Addon is composed of multiple structures:
	/// - In-memory representation in a tree, for easier traversal of slots, addons, hierarchy, game tags, etc.
	/// - Visuals: company transforms, renderers, etc.
	/// 
	/// The in-memory structures are created when the BaseDef is set an the <see cref="AddonsManager"/> is initialized.
	/// 
	/// A structure is called attached, when it is part of in-memory tree structure and has all prerequisites to become
	/// visible if it has visuals; e.g. if all parents are attached, have tags, beginning from the manager structure,
	/// which is always attached and resolved.
	/// </summary>
	/// <remarks> Implementation details
	/// -----------------------------
	/// In memory structures.
	///
	/// The <see cref="AddonsManager"/> is the foundation of the hierarchy, it has a root who's visuals are container
	/// to the rig.
	///
	/// Every <see cref="Addon"/> belongs to the hierarchy through a slot <see cref="_parentSlot"/>, except for sub-addons who are attached
	/// to a root <see cref="MainAddon"/>. If it is not attached to a manager, the very first sub-addon must remember the previous
	/// (now removed) slot so they can be attached later with the proper requirements.
	///
	/// Slots live as part of the Addon. There is a _virtual_ 'tunnel' structure type with 1 slot defined
	/// to be visible through the <see cref="ProvidedSlots"/> - in code this is mentioned as 'Strong addon' and
	/// addons with it as 'Weak addon'. Instead of providing a set of addons, the 'tunnel' slot provides
	/// only one, so, no matter the implementation limit this slot to 1 addon.
	///
	/// The <see cref="AddonSlot"/> class is designed abstract and really barebone just presenting the slot.
	/// There are many implementations as it is used alot. These are defined _mostly_ in code under
	/// the <see cref="Addon.AddonSlotImpl"/> related classes. This relationship is 1..1.
	///
	/// SlotDef is represented by <see cref="PhoenixPoint.Common.Entities.Addons.AddonSlotDef"/> which is only
	/// metadata for the expected slot.
	///
	/// To let addons give the slots to put other addons there is <see cref="PhoenixPoint.Common.Entities.Addons.AddonDef.ProvidedSlotBind"/>.
	///
	/// In memory structures contain information whether they are attached (reachable from the hierarchy) and whether
	/// they are compatible with the slots.
	///
	/// -----------------------------
	/// Visual structures.
	///
	/// Here most of the functions belong, because of it's performance needs.
	///
	/// The <see cref="AddonsManager"/> has a root attach point as it defines foundations from which gameObjects
	/// of addons hang by direct parent-child relationship.
	///
	/// The most important task is to attach and detach visuals properly as they are used for many things under the hood.
	/// Every time this happens, any physics, skeleton, pieces need refresh which can be discarded if performance is an issue.
	/// Batch functions (e.g. bulk attach) exist for this reason.
	///
	/// Other important aspect are additional colliders, again operations defined in <see cref="AddonsManager"/> here
	/// refresh they must be called by the consumer of the addon/manager.
	///
	/// To <see cref="AddonSkinnedToRigBone"/> and all bone-related code:
	/// As visual structure represents visuals, these structures must be attached for it to be valid. Some work can be done
	/// without them, but mostly it should be taken into consideration.
	///
	/// Visuals are a cached prefab.
	///
	/// There are configurable settings within the <see cref="PhoenixPoint.Common.Entities.Addons.AddonDef.SkinData"/>,
	/// which contain the visual representation of the addon.
	///
	/// The prefab gets created if it is needed or refreshed with a new instance or changed prefab. At this
	/// time in fact need (created either with addon attach or lazy when visuals are shown).
	///
	/// To not keep the root visual hierarchy (see below) it is added directly to <see cref="UnityEngine.SceneManagement.Scene"/> if it is not needed.
	/// Sadly unity forces hierarchical structure so junkyard does exist.
	///
	/// -----------------------------
	/// Visual structures hierarchy.
	///
	/// Addons must respect unity hierarchy and be attached to the hierarchy to be visible.
	///
	/// To do that, addons, do not usually need visuals to be created, becase most functionality is
	/// self-sufficient without it. So creating it is skipped if possible. If there is a need to show it, the hierarchy is created.
	///
	/// The hierarchy is separate from the in-memory structure. But it is impotant to it. The visual source and
	/// in-memory structures need to be the same in shape for the visual behaviours to work properly.
	/// -----------------------------
	/// </remarks>
	public partial class Addon : Defineable, IGameTagsProvider, IEnumerable<Addon>
	{
		/// <summary>
		/// Name given to a bone moved onto the rig by SkinBoneToRig; {0} is the bone's own name and
		/// {1} the addon def name, so a bone "Spine" of def "Vest" becomes "#Spine_Addon =&gt;
		/// Vest" and DetachVisuals renames it back to its rig bone's name on detach.
		/// </summary>
		const string MovedBoneNameFormat = "#{0}_Addon => {1}";

		/// <summary>
		/// Slots provided as holes for other addons.
		/// </summary>
		public readonly List<AddonSlotImpl> ProvidedSlots = new List<AddonSlotImpl>();

		/// <summary>
		/// Addon's tags (pure from definition and manual changes).
		/// </summary>
		public GameTagsList OwnTags { get; } = new GameTagsList();

		/// <summary>
		/// Addon's game tags.
		/// </summary>
		public GameTagsList GameTags { get; } = new GameTagsList();

		/// <summary>
		/// Temporary hierarchy of GO skinned to the main model. Created and destroyed when attached/detached.
		/// </summary>
		public readonly List<Transform> OwnedTransforms = new List<Transform>();

		/// <summary>
		/// Maps each bone moved onto the rig to the parent it had inside the visual root, so
		/// DetachVisuals can put it back; entries exist only while the bone is skinned.
		/// </summary>
		Dictionary<Transform, Transform> _originalParents = new Dictionary<Transform, Transform>();
		/// <summary>
		/// Filled by InvalidateCollidersCache from OwnedTransforms; cleared when visuals are
		/// destroyed, so it is empty whenever there is no visual root.
		/// </summary>
		List<Collider> _collidersCache = new List<Collider>();
		/// <summary>
		/// Cached GameObject of VisualRoot; null means no instance exists, which is what IsVisible
		/// and VisualsReady test.
		/// </summary>
		GameObject _visualRootGameObject;
		/// <summary>
		/// Set only on the addon that is the root of a manager (via TransferToEmpty); every other
		/// addon finds its manager by climbing parent slots to the root.
		/// </summary>
		AddonsManager _manager;
		AddonSlotImpl _parentSlot;
		/// <summary>
		/// Last ragdoll mode applied to this addon's rigidbodies and colliders; Unmanaged means
		/// nothing was applied yet, which forces a full refresh next time.
		/// </summary>
		CollidersRagdollActivationMode _collidersRagdollMode;

		public BaseDef BaseDef { get; set; }
		public AddonDef AddonDef => (AddonDef)BaseDef;

		public AddonDef.RequiredSlotBind[] RequiredSlotBinds => AddonDef.RequiredSlotBinds;

		public Transform VisualRoot { get; private set; }
		public GameObject VisualsSourcePrefab { get; private set; }


		#region Attching events
		/// <summary>
		/// Delegate for simple addon events.
		/// </summary>
		/// <param name="addon"></param>
		public delegate void AddonEventHandler(Addon addon);

		/// <summary>
		/// Triggered before the event happens. On main addon attach happens before slot's.
		/// </summary>
		public event AddonEventHandler Attaching;

		/// <summary>
		/// Triggered after the event happens. On main addon attach happens after slot's.
		/// </summary>
		public event AddonEventHandler Attached;

		/// <summary>
		/// Triggered before the event happens. On main addon attach happens before slot's.
		/// </summary>
		public event AddonEventHandler Detaching;

		/// <summary>
		/// Triggered after the event happens. On main addon attach happens after slot's.
		/// </summary>
		public event AddonEventHandler Detached;

		/// <summary>
		/// Triggered before the event happens. On main addon attach happens before slot's.
		/// </summary>
		public event AddonEventHandler VisualsCreating;

		/// <summary>
		/// Triggered after the event happens. On main addon attach happens after slot's.
		/// Triggered only once per addon. Visuals still can be removed afterwards.
		/// </summary>
		public event AddonEventHandler VisualsCreated;

		/// <summary>
		/// Triggered before the event happens. On main addon attach happens before slot's.
		/// </summary>
		public event AddonEventHandler VisualsDestroying;

		/// <summary>
		/// Triggered after the event happens. On main addon attach happens after slot's.
		/// Triggerred only after final removal, since visuals could be removed temporarily.
		/// </summary>
		public event AddonEventHandler VisualsDestroyed;

		/// <summary>
		/// Triggered every time on visibility change.
		/// </summary>
		public event AddonEventHandler VisualsVisibilityChanged;
		#endregion

		#region Attachment checks

		/// <summary>
		/// Walks up the parent slots on every call, so the cost grows with the depth of the tree.
		/// </summary>
		public bool IsAttachedToManager => GetAddonsManager() != null;

		/// <summary>
		/// An addon with no SkinData never gets visuals, so it counts as ready without a visual
		/// root.
		/// </summary>
		private bool VisualsReady
			=> _visualRootGameObject != null || AddonDef.SkinData == null;

		#endregion

		#region Visibility property checks
		public bool IsVisible => _visualRootGameObject != null && _visualRootGameObject.activeSelf;
		#endregion

		private static GameObject _junkyardContainer;

		/// <summary>
		/// Everything that is not displayed or attached under the in-game hierarchy.
		/// </summary>
		private static GameObject JunkyardContainer
		{
			// The container is looked up or created lazily and recreated if Unity destroyed it,
			// since a destroyed object compares equal to null.
			get
			{
				if (_junkyardContainer == null)
				{
					_junkyardContainer = UnityUtil.FindOrCreate("/Addons_Junkyard");
				}

				return _junkyardContainer;
			}
		}

		/// <summary>
		/// How far DetachVisuals goes: KeepVisuals leaves the instance where it is, HideVisuals
		/// deactivates it and parks it in the junkyard, DestroyVisuals destroys it and raises the
		/// destroyed events.
		/// </summary>
		private enum DetachMode
		{
			KeepVisuals,
			HideVisuals,
			DestroyVisuals
		};

		/// <summary>
		/// Builds the in-memory structure from the def: one slot instance per provided slot bind
		/// and one addon instance per sub-addon bind. Nothing is attached and no visuals are
		/// created here.
		/// </summary>
		public virtual void Init(BaseDef def, DefRepository repo)
		{
			BaseDef = def;

			foreach (AddonDef.ProvidedSlotBind slotBind in AddonDef.ProvidedSlots)
			{
				AddonSlotImpl slot = repo.Instantiate<AddonSlotImpl>(slotBind.ProvidedSlot);
				slot.SetupWithAddon(this, slotBind.AttachmentPointName);
				ProvidedSlots.Add(slot);
			}

			// Collected into a list first and stored as an array, because
			// ForceDisconnectFromMainAddon replaces the whole array rather than editing it.
			List<Addon> subAddons = new List<Addon>();
			foreach (AddonDef.SubaddonBind subAddonBind in AddonDef.SubAddons)
			{
				Addon subAddon = repo.Instantiate<Addon>(subAddonBind.SubAddon);
				subAddon.MainAddon = this;
				subAddons.Add(subAddon);
			}

			SubAddons = subAddons.ToArray();

			// setup initial tags
			OwnTags.AddRange(AddonDef.Tags, GameTagAddMode.ErrorOnExistingExclusive);
			// Subscribed after the initial AddRange so that loading def tags does not fire
			// RefreshTags; later changes to OwnTags re-merge tags and may swap the visual prefab.
			OwnTags.Changed += RefreshTags;
			ResetTags();
		}

		/// <summary>
		/// Root of the hierarchical tree of this subaddon instance.
		/// Lazy searches the tree from this addon.
		/// </summary>
		public AddonsManager GetAddonsManager() => GetRootAddon()._manager;

		/// <summary>
		/// Tries to attach addons to each-other. Addons that fail to attach are retried after each successful attach; the result might still be attached partially.
		/// If all addons need to be reattached, run again after this method, because it will detach all addons causing visuals to be recreated.
		/// Attaching in not fixed order. Use sub addons if order matters or to attach all addons at the same time.
		/// </summary>
		/// <param name="addons">addons to attach to this</param>
		/// <param name="reportErrors">log errors on console window</param>
		/// <returns>true if all attached; false if any of the addons could not be attached.</returns>
		public bool BulkAttachAddons(IEnumerable<Addon> addons, bool reportErrors = true)
		{
			// Works on a copy so the caller's sequence is never changed.
			List<Addon> notAttachedAddons = new List<Addon>(addons);
			for (int i = 0; i < notAttachedAddons.Count; i++)
			{
				if (notAttachedAddons[i].TryAttachTo(this))
				{
					notAttachedAddons.RemoveAt(i);
					// Restarts the scan after each success, because a newly attached addon may
					// provide the slot an earlier, failed addon needed. With n addons this is up
					// to O(n²) attach attempts.
					i = -1;
				}
			}

			if (!reportErrors)
			{
				return notAttachedAddons.Count == 0;
			}

			foreach (Addon notAttachedAddon in notAttachedAddons)
			{
				// Only for the error message: shows the first slot in this tree matching any
				// required slot def, and what occupies it.
				AddonSlot slot = FirstAddonSlot(notAttachedAddon.RequiredSlotBinds.Select(sb => sb.RequiredSlot));
				string occupyingAddons = slot != null
					? string.Join(",", slot.GetAllDirectAddons()) : "None";
				// An empty occupant list means the slot was free, so the failure was the tag
				// filter rather than an occupied slot.
				string slotInfo = occupyingAddons.IsNullOrEmpty()
					? $"Requires tag: {notAttachedAddon.RequiredSlotBinds.FirstOrDefault(rs => rs.RequiredSlot == slot?.SlotDef).GameTagFilter}"
					: $"Occupied by: {occupyingAddons}";
				Debug.LogError($"Could not attach addon {notAttachedAddon}. Matching slot: {slot?.SlotDef.name}. {slotInfo}");
			}

			if (notAttachedAddons.Count > 0)
			{
				string existingAddonsTree = string.Join(",", this.Select(a => a.AddonDef.name));
				Debug.LogError($"The resulting addons tree is: {existingAddonsTree}");
			}

			return notAttachedAddons.Count == 0;
		}


		/// <summary>
		/// Same as <see cref="CanForceAttachTo"/>, but all at once.
		/// </summary>
		/// <param name="addons">Addons to attach.</param>
		/// <param name="toRemove">Addons to detach for the process to succed.</param>
		/// <returns></returns>
		public bool TestForceBulkAttachAddons(IEnumerable<Addon> addons, HashSet<Addon> toRemove)
		{
			// Same restart-on-success scan as BulkAttachAddons, but nothing is attached; toRemove
			// only collects the addons that would have to be detached.
			List<Addon> notAttachedAddons = new List<Addon>(addons);
			for (int i = 0; i < notAttachedAddons.Count; i++)
			{
				if (notAttachedAddons[i].CanForceAttachTo(this, toRemove))
				{
					notAttachedAddons.RemoveAt(i);
					i = -1;
				}
			}

			foreach (Addon notAttachedAddon in notAttachedAddons)
			{
				Debug.LogError($"Could not attach addon {notAttachedAddon}.");
			}

			return notAttachedAddons.Count == 0;
		}

		/// <summary>
		/// Tries to attach addon and all sub-addons to this (in any order).
		/// If addon can only be partially attached it will not be attached.
		/// </summary>
		/// <param name="parentAddon"></param>
		/// <returns></returns>
		public bool TryAttachTo(Addon parentAddon)
		{
			// Guards against attaching an addon to itself, which would make GetRootAddon loop
			// forever.
			if (this == parentAddon)
			{
				Debug.LogError($"You're trying to attach addon {this} to itself! Are you nuts?!?!?!");

				return false;
			}

			// Attachment is all-or-nothing: the whole sub-addon tree is checked before anything
			// changes.
			if (!CanAttachFullyTo(parentAddon))
			{
				return false;
			}
			AttachFullyTo(parentAddon);

			return true;
		}

		/// <summary>
		/// Force reattach to another slot. To be used only when the addon is already attach, but you need to stablish new parent!
		/// </summary>
		/// <param name="slot"></param>
		public void ForceReattachMeTo(AddonSlot slot)
		{
			// Reattaching to the current slot would detach and then hit the "attach a second time"
			// check, so it is rejected up front.
			if (_parentSlot == slot)
			{
				Debug.LogError(
					$"You're trying to force re-attach addon {this} to the same slot it is already attached {slot}! Are you insane?!?!?!");

				return;
			}

			// Detach keeps visuals, so moving across managers would leave rig-skinned bones tied
			// to the wrong rig.
			if (slot.Owner.GetAddonsManager() != GetAddonsManager())
			{
				Debug.LogError(
					$"You're trying to force re-attach addon {this} to the slot {slot}, but that slot is controlled by another AddonsManager! Are you crazy?!?!?!");

				return;
			}

			if (ParentSlot == null)
			{
				Debug.LogError(
					$"Force re-attach works only with already attached addons. {this} is not attached.");

				return;
			}

			// KeepVisuals avoids destroying and recreating the visual instance; AttachDirectlyTo
			// with force skips the required-slot and compatibility checks.
			DetachDirectly(DetachMode.KeepVisuals);
			AttachDirectlyTo((AddonSlotImpl)slot, true);
		}

		/// <summary>
		/// Tests whether the addon was force attached to the manager incompatibly.
		/// </summary>
		/// <returns></returns>
		public bool IsForceAttached()
			=> _parentSlot != null &&
			   !AddonDef.IsCompatibleWithSlotFrom(_parentSlot.SlotDef, _parentSlot.Owner.AddonDef);

		/// <summary>
		/// Force disconnects a sub addon from main - but be sure ot attach it to something else!
		/// </summary>
		public void ForceDisconnectFromMainAddon()
		{
			// Only sub-addons have a main addon; a root addon has nothing to disconnect.
			if (MainAddon == null)
			{
				Debug.LogError(
					$"You're trying to force disconnect sub addon {this}, but it appears that it is not sub addon.",
					AddonDef);

				return;
			}

			// Rebuilds the main addon's array without this one. The caller must attach it
			// elsewhere, since nothing else now keeps it in the tree.
			Addon[] subAddons = MainAddon.SubAddons.Where(a => a != this).ToArray();
			MainAddon.SubAddons = subAddons;
			MainAddon = null;
		}

		/// <summary>
		/// Makes this addon the root of newManager, then tries to reattach to the new root every
		/// addon that had to be detached first. Returns false if any of them could not be
		/// reattached.
		/// </summary>
		public bool TransferToEmpty(AddonsManager newManager)
		{
			IEnumerable<Addon> toReattach = _parentSlot != null
				? DetachInternal(DetachMode.KeepVisuals)
				: Enumerable.Empty<Addon>();
			// The manager must be set before the events, tag merge and visual attach below,
			// because they all look the manager up through GetRootAddon.
			this._manager = newManager;
			_manager.__SetRootAddon(this);

			Attaching?.Invoke(this);
			_manager?.AddonAttaching?.Invoke(this);
			MergeTagsWithManager(_manager);
			TryAttachVisualsRecursively(_manager, DetachMode.HideVisuals);
			// Sub-addons attach to the manager's root, which is now this addon.
			foreach (Addon subAddon in SubAddons)
			{
				subAddon.AttachFullyTo(_manager.RootAddon);
			}

			Attached?.Invoke(this);
			_manager.AddonAttached?.Invoke(this);

			bool allAttached = true;
			foreach (Addon slotAddon in toReattach)
			{
				// The detached list ends with this addon, and the new root is this addon, so it is
				// skipped here.
				if (slotAddon != _manager.RootAddon)
				{
					if (!slotAddon.TryAttachTo(_manager.RootAddon))
					{
						allAttached = false;
					}
				}
			}

			return allAttached;
		}

		/// <summary>
		/// Detaches all addons (in a proper chain), return the list of them.
		/// May hide visuals.
		/// </summary>
		public List<Addon> Detach() => DetachInternal(DetachMode.HideVisuals);

		/// <summary>
		/// Destroys all addons (in a proper chain), return the list of them.
		/// </summary>
		/// <returns></returns>
		public virtual List<Addon> Destroy()
		{
			// Use detaching to destroy visuals, so everything is detached properly
			if (IsAttachedToManager)
			{
				// DetachInternal returns the blockers with this addon last; it is removed so the
				// caller only gets the other addons that were destroyed with it.
				List<Addon> detachedAddons = DetachInternal(DetachMode.DestroyVisuals);
				detachedAddons.RemoveLast();
				return detachedAddons;
			}

			// For recursive destruction of unattached addons, destroy all visuals detached
			foreach (Addon addon in this)
			{
				// Without a manager there is no rig to restore, so visuals are destroyed with a
				// null manager.
				addon.DetachVisuals(null, DetachMode.DestroyVisuals);
			}

			return new List<Addon>();
		}

		/// <summary>
		/// Destroys all addons (in a proper chain).
		/// If called on a sub-addon, default unity behaviour is not to detach from the rest of the hierarchy, beware.
		/// </summary>
		/// <returns></returns>
		public void DestroyAll()
		{
			// Destroy returns the blockers, which are destroyed in turn; each of those can return
			// further addons of its own.
			foreach (Addon attachedAddon in Destroy())
			{
				attachedAddon.Destroy();
			}
		}

		/// <summary>
		/// Unlike CanAttachMeTo, this also requires every sub-addon to fit, either under this addon
		/// or anywhere in the parent's tree.
		/// </summary>
		public bool CanAttachFullyTo(Addon parentAddon)
		{
			if (this == parentAddon)
			{
				return false;
			}

			if (!CanAttachMeTo(parentAddon))
			{
				return false;
			}


			// Subaddons can be attached fully or attached if the parent is completed.
			// This allows to group subaddons making the structure as flat or as deep as needed.
			// Be wise - there could be endless recursion for malformed structure.
			Addon rootForSubaddons = parentAddon.GetRootAddon();
			foreach (Addon subAddon in SubAddons)
			{
				// Only the checks are recursive here; the attach itself (AttachFullyTo) places
				// sub-addons from the root of the parent's tree only.
				bool canBeAttachedPartially = subAddon.CanAttachFullyTo(this);
				bool canBeAttachedNull = subAddon.CanAttachFullyTo(rootForSubaddons);
				if (!canBeAttachedPartially && !canBeAttachedNull)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Tests whether this addon can be attached to target addon and all possible slot in it.
		/// </summary>
		/// <param name="parentAddon">Could be root(last addon) or any slot with existing addon</param>
		/// <returns></returns>
		public bool CanAttachMeTo(Addon parentAddon)
		{
			// Enumerating an addon yields it and every addon below it, so any slot in the parent's
			// subtree is a candidate.
			foreach (Addon parentOrCurrentAddon in parentAddon)
			{
				foreach (AddonSlotImpl slot in parentOrCurrentAddon.ProvidedSlots)
				{
					if (slot.CanAttachDirectly(this))
					{
						return true;
					}
				}
			}

			return false;
		}

		public bool CanAttachDirectlyTo(AddonSlot parentSlot) => parentSlot.CanAttachDirectly(this);

		/// <summary>
		/// Tests if this can be attached with help of detacing other addons.
		/// Not comprehensive test on all possible positions, but should work in the most cases.
		/// netural to how addo was created - e.g. even if the addon was bulk attached with force attach this method will provide false.
		/// </summary>
		/// <param name="parentAddon">Could be root(last addon) or any slot with existing addon</param>
		/// <param name="addonsToDetach">Addons that need to be detached for test to succeed.</param>
		/// <returns></returns>
		public bool CanForceAttachTo(Addon parentAddon, HashSet<Addon> addonsToDetach)
		{
			if (this == parentAddon)
			{
				return false;
			}

			// Also fills addonsToDetach as it goes, so a false result may still leave entries
			// added by slots that were checked before the failure.
			if (!CanForceAttachMeTo(parentAddon, addonsToDetach))
			{
				return false;
			}

			// Subaddons can be attached fully or attached if the parent is completed.
			// This allows to group subaddons making the structure as flat or as deep as needed.
			// Be wise - there could be endless recursion for malformed structure.
			Addon rootForSubaddons = parentAddon.GetRootAddon();
			foreach (Addon subAddon in SubAddons)
			{
				bool canBeAttachedPartially = subAddon.CanForceAttachTo(this, addonsToDetach);
				bool canBeAttachedNull = subAddon.CanForceAttachTo(rootForSubaddons, addonsToDetach);
				if (!canBeAttachedPartially && !canBeAttachedNull)
				{
					return false;
				}
			}

			return true;
		}


		/// <summary>
		/// Mechanism to not attach addoons on top of each-other. Addon could be attached on position that does not need
		/// detachment, but require detachment on some position (because of being incompatible) in relation to other already
		/// attached addons.
		/// </summary>
		/// <param name="parentAddon"></param>
		/// <param name="addonsToDetach"></param>
		/// <returns></returns>
		public bool CanForceAttachMeTo(Addon parentAddon, HashSet<Addon> addonsToDetach)
		{
			foreach (Addon parentOrCurrentAddon in parentAddon)
			{
				foreach (AddonSlotImpl slot in parentOrCurrentAddon.ProvidedSlots)
				{
					if (slot.CanForceAttachDirectly(this, addonsToDetach))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Retrieves alist of main addons that if removed will disconnect this one.
		/// </summary>
		/// <returns></returns>
		public List<Addon> GetDetachBlockers()
		{
			// Blockers are top main addons whose detachment forces this one off too; the list
			// starts with this addon's own top main addon.
			List<Addon> detachBlockers = new List<Addon>();

			Addon prevMainAddon = this;

			// climb to the top addon
			while (prevMainAddon.MainAddon != null)
			{
				prevMainAddon = prevMainAddon.MainAddon;
			}

			detachBlockers.Add(prevMainAddon);

			// get all blockers
			prevMainAddon.GetDetachBlockersImpl(detachBlockers);

			// return chronological order of attachments
			detachBlockers.Reverse();
			// After the reverse, the top main addon of this addon is last, and blockers found
			// deeper come first.
			return detachBlockers;
		}

		public override string ToString()
			=> AddonDef.name;
	}
}
