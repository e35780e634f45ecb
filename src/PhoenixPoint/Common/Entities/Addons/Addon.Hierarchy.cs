/*
 * Navigation over two separate trees: the slot tree, linked upward by _parentSlot and its Owner
 * and downward by ProvidedSlots, and the main/sub-addon grouping, linked by MainAddon and
 * SubAddons. Enumerating an addon walks the slot tree breadth-first, including the addon itself.
 */
using System.Collections;
using System.Collections.Generic;

namespace PhoenixPoint.Common.Entities.Addons
{
	/// <summary>
	/// Hierarchy information. Useful for navigating through them.
	/// </summary>
	public partial class Addon : IEnumerable<Addon>
	{
		public AddonSlot ParentSlot => _parentSlot;
		public Addon MainAddon { get; private set; }
		public Addon[] SubAddons { get; private set; }

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Iterates all sub-addons recursively into one list (this is also included).
		/// </summary>
		/// <returns></returns>
		public IEnumerator<Addon> GetEnumerator()
		{
			// Each slot queues its strong addon before its weak addons; 20 is only an initial
			// capacity.
			Queue<Addon> queue = new Queue<Addon>(20);
			queue.Enqueue(this);

			while (queue.Count > 0)
			{
				Addon nextAddon = queue.Dequeue();
				yield return nextAddon;

				int tunelCount = nextAddon.ProvidedSlots.Count;
				for (int slotIndex = 0; slotIndex < tunelCount; slotIndex++)
				{
					AddonSlotImpl slot = nextAddon.ProvidedSlots[slotIndex];
					if (slot.StrongAddon != null)
					{
						queue.Enqueue(slot.StrongAddon);
					}

					for (int addonIndex = slot._weakAddons.Count, i = 0; i < addonIndex; i++)
					{
						queue.Enqueue(slot._weakAddons[i]);
					}
				}
			}
		}

		/// <summary>
		/// Goes through all its addons and their sub addons.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<Addon> GetAllSubaddons()
		{
			// Depth-first pre-order over the grouping, excluding this: with subs B and C, where B
			// has sub D, the order is B, D, C.
			foreach (Addon subAddon in SubAddons)
			{
				yield return subAddon;
				foreach (Addon recursive in subAddon.GetAllSubaddons())
				{
					yield return recursive;
				}
			}
		}

		/// <summary>
		/// Goes through all its main addons.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<Addon> GetAllMainAddons()
		{
			// Starts at MainAddon, so this is excluded and the sequence is empty when this is not
			// a sub-addon.
			Addon current = MainAddon;
			while (current != null)
			{
				yield return current;

				current = current.MainAddon;
			}
		}

		public IEnumerable<Addon> GetAllParents()
		{
			// For an addon in slot S of P, where P sits in slot T of R, this yields P then R;
			// GetAllParentSlots yields S then T.
			Addon current = this;
			while (current._parentSlot != null)
			{
				current = current._parentSlot.Owner;

				yield return current;
			}
		}

		public IEnumerable<AddonSlot> GetAllParentSlots()
		{
			Addon current = this;
			while (current._parentSlot != null)
			{
				yield return current._parentSlot;

				current = current._parentSlot.Owner;
			}
		}

		public Addon GetTopMainAddon()
		{
			Addon root = this;
			while (root.MainAddon != null)
			{
				root = root.MainAddon;
			}

			return root;
		}
	}
}
