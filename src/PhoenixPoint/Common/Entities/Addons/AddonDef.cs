/*
 * Defines an addon as a def asset. It lists the slots the addon needs, each with an optional tag
 * filter, and the slots it offers at named attachment points. It also holds sub-addons, a weak
 * flag with a hiding policy, tags and skin data. Enumerating an AddonDef yields the addon itself
 * and then each sub-addon's own enumeration in turn, so nested chains come out depth-first. Two
 * addons are compatible when any one of the first addon's required binds finds its slot among the
 * second addon's provided slots.
 */
using Base.Defs;
using PhoenixPoint.Common.Entities.GameTags;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
	[CreateAssetMenu(fileName = "AddonDef", menuName = "Defs/Characters/AddonDef")]
	public class AddonDef : BaseDef, IEnumerable<AddonDef>, IEnumerable
	{
		[Serializable]
		public struct RequiredSlotBind
		{
			public AddonSlotDef RequiredSlot;

			[Tooltip("Optional. Will attach only to addons which have this game tag")]
			public GameTagDef GameTagFilter;

			public bool IsCompatibleWith(AddonDef addonDef)
			{
				// A null host counts as compatible, so a bind with no addon to test against
				// passes.
				if (addonDef == null)
				{
					return true;
				}
				// The tag filter applies only when one is assigned. A host without that tag is
				// rejected before any slot is compared.
				if ((bool)GameTagFilter && !addonDef.Tags.Contains(GameTagFilter))
				{
					return false;
				}
				ProvidedSlotBind[] providedSlots = addonDef.ProvidedSlots;
				for (int i = 0; i < providedSlots.Length; i++)
				{
					if (providedSlots[i].ProvidedSlot == RequiredSlot)
					{
						return true;
					}
				}
				return false;
			}
		}

		[Serializable]
		public struct ProvidedSlotBind
		{
			public AddonSlotDef ProvidedSlot;

			public string AttachmentPointName;
		}

		[Serializable]
		public struct SubaddonBind
		{
			public AddonDef SubAddon;

			public string AttachmentPointName;
		}

		public enum HideMode
		{
			Show = 0,
			HideWeakOnTheSameSlot = 1,
			HideAllRecursively = 2
		}

		[Tooltip("Slot to be attached to. The first available slot will be used.")]
		public RequiredSlotBind[] RequiredSlotBinds;

		[Tooltip("Slots that this addon provides. Can be mapped to certain rig bone.")]
		public ProvidedSlotBind[] ProvidedSlots;

		[Tooltip("Sub addons behave as one whole with the main (this) addon. This means they are attached and detached together with the main addon ALWAYS!\nCan have sub addons chains, but it is not recommended.\n\nExample: 'Legs' addon has 'LeftLeg' & 'RightLeg' sub addons.")]
		public SubaddonBind[] SubAddons;

		[Tooltip("Weak addons require slots, but do not use them up. Can be hidden by a strong addon.")]
		public bool WeakAddon;

		[Tooltip("Selects hiding policy for strong addons:\n> Show - don't hide weak addons\n> Hide Weak On The Same Slot - hide weak addons on the same/attached slot only\n> Hide All Recursively - hide all addons recursively under attached slot.")]
		public HideMode HideWeakVisuals;

		public GameTagsList Tags;

		public AddonSkinDataBase SkinData;

		/// <summary>
		/// Yields this addon and then walks each sub-addon recursively. For example, Legs with
		/// LeftLeg and RightLeg yields Legs, LeftLeg, RightLeg.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			yield return this;
			SubaddonBind[] subAddons = SubAddons;
			int num;
			for (int i = 0; i < subAddons.Length; i = num + 1)
			{
				foreach (AddonDef item in (IEnumerable<AddonDef>)subAddons[i].SubAddon)
				{
					yield return item;
				}
				num = i;
			}
		}

		/// <summary>
		/// Same traversal as the non-generic enumerator; callers such as SelectMany over defs rely
		/// on this one to collect a def and all its sub-addons.
		/// </summary>
		IEnumerator<AddonDef> IEnumerable<AddonDef>.GetEnumerator()
		{
			yield return this;
			SubaddonBind[] subAddons = SubAddons;
			int num;
			for (int i = 0; i < subAddons.Length; i = num + 1)
			{
				foreach (AddonDef item in (IEnumerable<AddonDef>)subAddons[i].SubAddon)
				{
					yield return item;
				}
				num = i;
			}
		}

		/// <summary>
		/// True if at least one required bind accepts a slot offered by addonDef. A null addonDef
		/// passes whenever RequiredSlotBinds has any entry, and an empty array always gives false.
		/// </summary>
		public bool IsCompatibleWithSlotFrom(AddonDef addonDef)
		{
			return Array.Exists(RequiredSlotBinds, (RequiredSlotBind rb) => rb.IsCompatibleWith(addonDef));
		}

		/// <summary>
		/// Like the overload above, but only binds that ask for exactly slotDef are considered.
		/// </summary>
		public bool IsCompatibleWithSlotFrom(AddonSlotDef slotDef, AddonDef addonDef)
		{
			return Array.Exists(RequiredSlotBinds, (RequiredSlotBind rb) => rb.RequiredSlot == slotDef && rb.IsCompatibleWith(addonDef));
		}

		/// <summary>
		/// The same test seen from the host side: asks whether addonDef can sit on a slot that this
		/// addon offers.
		/// </summary>
		public bool ProvidesCompatibleSlotFor(AddonDef addonDef)
		{
			return addonDef.IsCompatibleWithSlotFrom(this);
		}

		public bool ProvidesCompatibleSlotFor(AddonSlotDef slotDef, AddonDef addonDef)
		{
			return addonDef.IsCompatibleWithSlotFrom(slotDef, this);
		}
	}
}
