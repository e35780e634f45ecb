using System.Collections.Generic;
using System.Linq;
using Base;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Common.Utils
{
	/// <summary>
	/// Character rules shared by geoscape and tactical (hands, proficiency, which body parts a
	/// new one replaces) and the showing of a character model in the menus.
	/// </summary>
	public static class CommonCharacterUtils
	{
		/// <summary>
		/// Whether wearing the item takes a hand: one of its abilities applies an unusable hand
		/// status.
		/// </summary>
		public static bool LoseHandOnEquip(ItemDef itemDef)
		{
			return itemDef.Abilities != null
				&& itemDef.Abilities.OfType<ApplyStatusAbilityDef>().Any(a => a.StatusDef is UnusableHandStatusDef);
		}

		/// <summary>
		/// An item without class tags, or one for all classes, suits everyone; otherwise the
		/// character needs one of the item's classes.
		/// </summary>
		public static bool IsActorProficientWithItem(GameTagsList characterTags, ItemDef itemDef, GameTagDef allClassesDef)
		{
			if (itemDef.Tags == null || (allClassesDef != null && itemDef.Tags.Contains(allClassesDef)))
			{
				return true;
			}

			List<ClassTagDef> classTags = itemDef.Tags.OfType<ClassTagDef>().ToList();
			return classTags.Count == 0 || characterTags.ContainsSubset(classTags.Cast<GameTagDef>());
		}

		/// <summary>
		/// The current items that putting the new item on would take off: those whose body parts
		/// need a slot the new item's parts take, and those left without the slot they hang from.
		/// Null when the new item finds no slot, or when it would take off a locked item. Weak
		/// addons share slots, so they are taken off only with replaceWeakAddons.
		/// </summary>
		public static List<ItemDef> CanSwapItem(AddonsManagerDef managerDef, ItemDef newItem, List<ItemDef> currentItems, IEnumerable<ItemDef> lockedItems, bool replaceWeakAddons)
		{
			HashSet<AddonSlotDef> takenSlots = new HashSet<AddonSlotDef>(StrongRequiredSlots(newItem, true));
			List<ItemDef> replaced = currentItems
				.Where(i => i != newItem && StrongRequiredSlots(i, replaceWeakAddons).Any(takenSlots.Contains))
				.ToList();

			// Items hanging from a slot that only a replaced item provided come off too.
			bool changed = true;
			while (changed)
			{
				HashSet<AddonSlotDef> provided = ProvidedSlots(managerDef, currentItems.Except(replaced).Append(newItem));
				List<ItemDef> orphaned = currentItems
					.Except(replaced)
					.Where(i => RequiredSlots(i).Any(s => !provided.Contains(s)))
					.ToList();
				replaced.AddRange(orphaned);
				changed = orphaned.Count > 0;
			}

			HashSet<AddonSlotDef> remainingSlots = ProvidedSlots(managerDef, currentItems.Except(replaced).Append(newItem));
			if (RequiredSlots(newItem).Any(s => !remainingSlots.Contains(s)))
			{
				return null;
			}
			if (lockedItems != null && lockedItems.Any(replaced.Contains))
			{
				return null;
			}

			return replaced;
		}

		private static IEnumerable<AddonSlotDef> RequiredSlots(AddonDef item)
		{
			return item.SelectMany(a => a.RequiredSlotBinds ?? new AddonDef.RequiredSlotBind[0])
				.Select(b => b.RequiredSlot)
				.Where(s => s != null)
				.Distinct();
		}

		private static IEnumerable<AddonSlotDef> StrongRequiredSlots(AddonDef item, bool includeWeak)
		{
			return item.Where(a => includeWeak || !a.WeakAddon)
				.SelectMany(a => a.RequiredSlotBinds ?? new AddonDef.RequiredSlotBind[0])
				.Select(b => b.RequiredSlot)
				.Where(s => s != null);
		}

		private static HashSet<AddonSlotDef> ProvidedSlots(AddonsManagerDef managerDef, IEnumerable<AddonDef> items)
		{
			IEnumerable<AddonDef> providers = items;
			if (managerDef?.SkeletonChassisAddonDef != null)
			{
				providers = providers.Append(managerDef.SkeletonChassisAddonDef);
			}

			return new HashSet<AddonSlotDef>(providers
				.SelectMany(p => p)
				.SelectMany(a => a.ProvidedSlots ?? new AddonDef.ProvidedSlotBind[0])
				.Select(b => b.ProvidedSlot)
				.Where(s => s != null));
		}

		/// <summary>
		/// Puts the builder on the class's rig. attachmentFound tells whether a new rig was
		/// attached, after which the character must be rebuilt. Returns the builder's animation
		/// actions, set to the class's.
		/// </summary>
		public static TacActorAnimActions DisplayCharacter(AddonsCharacterBuilder builder, TacUnitClassDef classDef, out bool attachmentFound)
		{
			attachmentFound = builder.UseAddonManager(classDef.GetAddonsMangerDef());
			TacActorAnimActions animActions = builder.GetComponent<TacActorAnimActions>();
			if (animActions == null)
			{
				animActions = builder.gameObject.AddComponent<TacActorAnimActions>();
			}
			animActions.TacActorAnimActionsDefOverride = (classDef as CharacterClassDef)?.AnimActions;
			return animActions;
		}

		/// <summary>
		/// Dresses the builder in the items, and the weapon when one is given.
		/// </summary>
		public static void RebuildCharacter(AddonsCharacterBuilder builder, IEnumerable<ItemDef> items, EquipmentDef weapon = null)
		{
			List<ItemDef> addons = items.ToList();
			if (weapon != null && !addons.Contains(weapon))
			{
				addons.Add(weapon);
			}

			builder.Addons.Clear();
			builder.Addons.AddRange(addons);
			builder.StartRebuildCharacter();
		}

		/// <summary>
		/// Plays the idle pose of the weapon held, or the class's default action without one.
		/// </summary>
		public static void UpdateCharacterAnimation(AddonsCharacterBuilder builder, TacActorAnimActions animActions, EquipmentDef weapon)
		{
			Animator animator = GetAnimator(builder);
			if (animator == null)
			{
				return;
			}

			AnimationClip clip = weapon?.TacticalItemAnimations?.IdlePose;
			if (clip == null && animActions != null && animActions.TacActorAnimActionsDef != null)
			{
				clip = animActions.TacActorAnimActionsDef.DefaultActionClip;
			}
			if (clip != null)
			{
				animator.Play(clip.name, 0, 0f);
			}
		}

		/// <summary>
		/// Restarts the animation playing.
		/// </summary>
		public static void ResetCharacterAnimation(AddonsCharacterBuilder builder)
		{
			Animator animator = GetAnimator(builder);
			if (animator != null)
			{
				animator.Play(animator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, 0f);
			}
		}

		private static Animator GetAnimator(AddonsCharacterBuilder builder)
		{
			Transform rigRoot = builder.AddonsManager?.RigRoot;
			return rigRoot != null ? rigRoot.GetComponent<Animator>() : null;
		}
	}
}
