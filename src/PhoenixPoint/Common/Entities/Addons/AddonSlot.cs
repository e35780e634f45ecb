using System.Collections.Generic;
using System.Diagnostics;

namespace PhoenixPoint.Common.Entities.Addons
{
	/// <summary>
	/// Instanced (runtime) slot on an item.
	/// </summary>
	public interface AddonSlot
	{
		/// <summary>
		/// Reference to item which owns this slot.
		/// </summary>
		Addon Owner { [DebuggerStepThrough] get; }

		/// <summary>
		/// Reference to slot definition.
		/// </summary>
		AddonSlotDef SlotDef { [DebuggerStepThrough] get; }

		/// <summary>
		/// Strong addon attached to this slot, or null.
		/// </summary>
		Addon StrongAddon { [DebuggerStepThrough] get; }

		/// <summary>
		/// All weakly attached addons attached to this slot.
		/// </summary>
		IEnumerable<Addon> WeakAddons { [DebuggerStepThrough] get; }

		/// <summary>
		/// Get-only like the other slot members; it names where this slot attaches.
		/// </summary>
		string AttachmentPointName { [DebuggerStepThrough] get; }

		/// <summary>
		/// Tells if an addon can be directly attached. Does not check the inner slots.
		/// </summary>
		/// <param name="addon">Addon to attach.</param>
		/// <returns>True if the addon can be directly attached.</returns>
		bool CanAttachDirectly(Addon addon);

		/// <summary>
		/// Return all directly attached addons.
		/// </summary>
		/// <returns>All directly attached addons.</returns>
		IEnumerable<Addon> GetAllDirectAddons();
	}

	/// <summary>
	/// Unmanaged is the zero value, so a default-initialised mode is Unmanaged.
	/// </summary>
	public enum CollidersRagdollActivationMode
	{
		Unmanaged,
		Ragdoll,
		Targeting,
		InactiveAll
	}

	/// <summary>
	/// Normal is zero, so a default-initialised addon state is Normal, not Disabled.
	/// </summary>
	public enum EAddonState
	{
		Normal,
		Disabled
	}
}
