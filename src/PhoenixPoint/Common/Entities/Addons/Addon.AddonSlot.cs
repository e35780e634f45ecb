using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Defs;

namespace PhoenixPoint.Common.Entities.Addons
{
	public partial class Addon
	{
		/// <summary>
		/// Not the actual impl of the slot attachment (no provided tags) but a simple pointer to where the addon is attached,
		/// because the actual impl has repo and defs.
		/// The implementation determines the attching points and required tags for the whole hierarchy. All slots are always
		/// setup and stably define the tree structure that changes only by attaching/detaching actions.
		///
		/// Addon could exist without a slot, but it is not attached in this case.
		/// </summary>
		public class AddonSlotImpl : Defineable, AddonSlot
		{
			public Addon Owner { get; private set; }
			public AddonSlotDef SlotDef => (AddonSlotDef)BaseDef;

			public Addon StrongAddon { get; set; }
			public IEnumerable<Addon> WeakAddons => _weakAddons;
			public string AttachmentPointName { get; private set; }

			public bool HasAttachedAddons => StrongAddon != null || _weakAddons.Count > 0;

			/// <summary>
			/// Public so Addon can edit it; always change it through attach and detach to keep both
			/// sides in step.
			/// </summary>
			public List<Addon> _weakAddons = new List<Addon>();
			public BaseDef BaseDef { get; set; }

			public virtual void Init(BaseDef def, DefRepository repo)
			{
				BaseDef = def;
			}

			internal void SetupWithAddon(Addon owner, string attachmentPointName)
			{
				Owner = owner;
				AttachmentPointName = attachmentPointName;
			}

			public bool CanAttachDirectly(Addon addon)
			{
				if (!Owner.AddonDef.ProvidesCompatibleSlotFor(SlotDef, addon.AddonDef))
				{
					return false;
				}

				// A strong addon needs the slot free; a weak one only needs not to be there
				// already.
				if (!addon.AddonDef.WeakAddon && StrongAddon != null)
				{
					return false;
				}

				if (addon.AddonDef.WeakAddon && _weakAddons.Contains(addon))
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Tests if this can be slot is 'viable' with help of detacing other addons.
			/// Not comprehensive test on all possible positions, but should work in the most cases.
			/// </summary>
			/// <param name="addon">Tested addon</param>
			/// <param name="addonsToDetach">Addons that need to be detached for test to succeed.</param>
			/// <returns></returns>
			public bool CanForceAttachDirectly(Addon addon, HashSet<Addon> addonsToDetach)
			{
				// check correctness
				if (!Owner.AddonDef.ProvidesCompatibleSlotFor(SlotDef, addon.AddonDef))
				{
					return false;
				}

				// this logic allows to detach multiple addons causing an exponentially(?) attached cascade of slots and addons.
				// otherwise the logic needs to be becomes much complez as then we need to account for the slots that are toggles by hiding of other slots (strong addon)
				// not webbing the logic of 'force' (just setting it on no matter whether we compromise the position of other addons)
				if (!addon.AddonDef.WeakAddon && StrongAddon != null)
				{
					// An occupied slot is still counted as usable, and the occupant's blockers are
					// added for detachment.
					List<Addon> blockers = StrongAddon.GetDetachBlockers();
					addonsToDetach.AddRange(blockers);

					return true;
				}

				if (addon.AddonDef.WeakAddon && _weakAddons.Contains(addon))
				{
					return false;
				}

				return true;
			}

			public IEnumerable<Addon> GetAllDirectAddons()
			{
				if (StrongAddon != null)
				{
					yield return StrongAddon;
				}

				foreach (Addon addon in _weakAddons)
				{
					yield return addon;
				}
			}

			public void Clear()
			{
				if (StrongAddon != null)
				{
					StrongAddon.DetachDirectly(DetachMode.HideVisuals);
				}

				while (_weakAddons.Count > 0)
				{
					// DetachDirectly removes the addon from the list, so this loop ends once the
					// list is empty.
					_weakAddons[0].DetachDirectly(DetachMode.HideVisuals);
				}
			}

			public override string ToString()
				=> SlotDef.name;

			/// <summary>
			/// Triggered before a new addon is attached, visible or not.
			/// </summary>
			/// <param name="newAddon"></param>
			public virtual void OnAddonAttaching(Addon newAddon)
			{ }

			/// <summary>
			/// Triggered after a new addon is attached, visible or not.
			/// </summary>
			/// <param name="newAddon"></param>
			public virtual void OnAddonAttached(Addon newAddon)
			{ }

			/// <summary>
			/// Triggered before an addon is detached, visible or not.
			/// </summary>
			/// <param name="detachedAddon"></param>
			public virtual void OnAddonDetaching(Addon detachedAddon)
			{ }

			/// <summary>
			/// Triggered after an addon is detached, visible or not.
			/// </summary>
			/// <param name="detachedAddon"></param>
			public virtual void OnAddonDetached(Addon detachedAddon)
			{ }
		}
	}
}
