/*
 * Builds and samples the item loadouts an alien mutation class can spawn with.
 * GetAllPossibleCombinations combines standalone alien items across every slot of the skeleton
 * chassis and the slots its items provide, then prices, deduplicates and sorts the loadouts by
 * ascending cost into MutationBodyPartVariations. The GetAllVariations overloads rebuild that list
 * when it is empty and filter it by allowed items or by cost range. The GetRandomVariation
 * overloads draw uniformly from those filtered loadouts, and GetWeaponBudget depends on the list's
 * ascending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTagsSharedData;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Common.Entities
{
	[CreateAssetMenu(fileName = "AlienMutationClassDef", menuName = "Defs/Entities/AlienMutationClass")]
	[SerializeType(Embedded = true, InheritCustomCreateFrom = typeof(BaseDef))]
	public class AlienMutationClassDef : TacUnitClassDef
	{
		/// <summary>
		/// Cached loadouts, sorted by ascending DeploymentCost after generation; GetWeaponBudget
		/// reads the first and last entries as the cheapest and dearest.
		/// </summary>
		[Tooltip("REGENERATED, DO NOT MODIFY MANUALLY")]
		public List<MutationItemVariation> MutationBodyPartVariations;

		public float ChanceWeight = 1f;

		public int NumberOfVariationsToConsider = 100;

		public IEnumerable<ItemTypeTagDef> GetUsableWeaponTags()
		{
			// Flattens the item type tags of every class proficiency ability on the actor def;
			// class tags of other types are skipped.
			return from s in TacticalActorBaseDef.Abilities.OfType<ClassProficiencyAbilityDef>()
				from t in s.ClassTags.OfType<ItemTypeTagDef>()
				select t;
		}

		public IEnumerable<MutationItemVariation> GetAllVariations(IEnumerable<TacticalItemDef> filterItems)
		{
			if (MutationBodyPartVariations.Count == 0)
			{
				MutationBodyPartVariations = this.GetAllPossibleCombinations();
			}
			// Keeps loadouts whose every item is in filterItems, then returns up to
			// NumberOfVariationsToConsider of them, dearest first.
			return MutationBodyPartVariations.Where((MutationItemVariation var) => var.Items.All(filterItems.Contains)).OrderByDescending((MutationItemVariation t) => t.DeploymentCost)
				.Take(NumberOfVariationsToConsider);
		}

		public IEnumerable<MutationItemVariation> GetAllVariations(int minDeployment, int maxDeployment)
		{
			if (MutationBodyPartVariations.Count == 0)
			{
				MutationBodyPartVariations = this.GetAllPossibleCombinations();
			}
			// Both bounds are inclusive. The result is a lazy query, so a caller that counts it
			// and then indexes it runs the filter twice.
			return MutationBodyPartVariations.Where((MutationItemVariation t) => t.DeploymentCost <= maxDeployment && t.DeploymentCost >= minDeployment);
		}

		/// <summary>
		/// Throws when no loadout costs between minDeployment and maxDeployment; Random.Range with
		/// int arguments excludes the maximum, so every index from 0 to variationCount-1 can be drawn.
		/// </summary>
		public MutationItemVariation GetRandomVariation(int minDeployment, int maxDeployment)
		{
			IEnumerable<MutationItemVariation> allVariations = GetAllVariations(minDeployment, maxDeployment);
			int variationCount = allVariations.Count();
			if (variationCount == 0)
			{
				throw new Exception($"No alien mutation exists with deployment {minDeployment}-{maxDeployment}");
			}
			int index = UnityEngine.Random.Range(0, variationCount);
			return allVariations.ElementAt(index);
		}

		public MutationItemVariation GetRandomVariation(IEnumerable<TacticalItemDef> filterItems, IEnumerable<GeoAlienMutationClass> skipMutations = null)
		{
			// Materialised once because Contains runs on it for every item of every loadout.
			IEnumerable<TacticalItemDef> filterItemArray = filterItems as TacticalItemDef[] ?? filterItems.ToArray();
			List<MutationItemVariation> candidates = GetAllVariations(filterItemArray).ToList();
			int skippedCount = 0;
			if (skipMutations != null)
			{
				IEnumerable<GeoAlienMutationClass> geoAlienMutationClasses = skipMutations as GeoAlienMutationClass[] ?? skipMutations.ToArray();
				if (geoAlienMutationClasses != null && geoAlienMutationClasses.Any())
				{
					// A loadout is dropped when its items match a skip entry's BodyParts in the
					// same order; the same parts in another order are kept.
					candidates.RemoveAll((MutationItemVariation var) => geoAlienMutationClasses.Any((GeoAlienMutationClass skipMutation) => skipMutation.BodyParts.SequenceEqual(var.Items)));
				}
				// Counts the skip entries passed in, not the candidates removed; the count only
				// feeds the error message.
				skippedCount = geoAlienMutationClasses.Count();
			}
			int variationCount = candidates.Count();
			if (variationCount == 0)
			{
				throw new Exception("No alien mutation for '" + base.name + "' exists," + $"{skippedCount} mutation skipped, with items {string.Join(",", filterItemArray.Select((TacticalItemDef t) => t.name))}");
			}
			int index = UnityEngine.Random.Range(0, variationCount);
			return candidates.ElementAt(index);
		}

		public int GetWeaponBudget(int cost)
		{
			// Assumes the list is non-empty and sorted ascending. Example: cheapest 10, dearest
			// 50, cost 50 gives ((50-10)/50)^3 = 0.512, times 150 is 76.8, plus 15 is 91.8,
			// truncated to 91; a cost of 10 gives 15.
			int cheapestCost = MutationBodyPartVariations.First().DeploymentCost;
			int dearestCost = MutationBodyPartVariations.Last().DeploymentCost;
			return (int)(Mathf.Pow((float)(cost - cheapestCost) / dearestCost, 3f) * 150f + 15f);
		}

		public void SaveAllPossibleCombinations()
		{
			MutationBodyPartVariations = this.GetAllPossibleCombinations();
		}

		public List<MutationItemVariation> GetAllPossibleCombinations()
		{
			// Generation is meant for editor time; at runtime it still runs but logs an error.
			if (Application.isPlaying)
			{
				Debug.LogError("Generating item combinations for mutation " + base.name + " at runtime! This should not happen, report it!");
			}
			AddonDef skeletonChassisAddonDef = GetAddonsMangerDef().SkeletonChassisAddonDef;
			IEnumerable<TacticalItemDef> allItems = GetAllItems();
			List<MutationItemVariation> combinations = new List<MutationItemVariation>();
			skeletonChassisAddonDef.ProvidedSlots.Select((AddonDef.ProvidedSlotBind bind) => bind.ProvidedSlot as ItemSlotDef);
			// Each slot extends every existing loadout with each of its items. Example: slot A
			// {a1,a2}, then optional slot B {b1}, yields [a1], [a2], [a1,b1], [a2,b1].
			foreach (KeyValuePair<ItemSlotDef, List<TacticalItemDef>> itemsPerSlot in GetItemsPerSlot(skeletonChassisAddonDef, allItems))
			{
				List<MutationItemVariation> newCombinations = new List<MutationItemVariation>();
				// An optional slot also keeps the loadouts that leave it empty. On the first slot
				// there is nothing to keep, so each of its items starts its own loadout.
				if (itemsPerSlot.Key.Optional && combinations.Count > 0)
				{
					newCombinations.AddRange(combinations);
				}
				foreach (TacticalItemDef item in itemsPerSlot.Value)
				{
					if (combinations.Count > 0)
					{
						foreach (MutationItemVariation combination in combinations)
						{
							MutationItemVariation extended = new MutationItemVariation();
							extended.Items.AddRange(combination.Items);
							extended.Items.Add(item);
							newCombinations.Add(extended);
						}
					}
					else
					{
						newCombinations.Add(new MutationItemVariation
						{
							Items = new List<TacticalItemDef> { item }
						});
					}
				}
				// A slot with no compatible items produces nothing, so the previous loadouts are
				// kept rather than wiped.
				if (newCombinations.Count > 0)
				{
					combinations = new List<MutationItemVariation>(newCombinations);
				}
			}
			foreach (MutationItemVariation combination in combinations)
			{
				foreach (TacticalItemDef part in combination.Items)
				{
					// For each part, adds the DeploymentCost of the TacticalItemDef entries the
					// part yields when enumerated.
					combination.DeploymentCost += part.OfType<TacticalItemDef>().Sum((TacticalItemDef t) => t.DeploymentCost);
				}
			}
			// Deduplication runs before sorting, so among equal loadouts the first one in build
			// order survives.
			AlienMutationClassDef.DistinctMutationVariation(combinations);
			return combinations.OrderBy((MutationItemVariation t) => t.DeploymentCost).ToList();
		}

		private static void DistinctMutationVariation(List<MutationItemVariation> variations)
		{
			// Two loadouts count as equal only when they hold the same items at the same
			// positions; the later one is removed in place.
			for (int i = 0; i < variations.Count; i++)
			{
				MutationItemVariation earlier = variations[i];
				for (int j = i + 1; j < variations.Count; j++)
				{
					MutationItemVariation later = variations[j];
					if (earlier.Items.Count != later.Items.Count)
					{
						continue;
					}
					bool sameItems = true;
					for (int k = 0; k < earlier.Items.Count; k++)
					{
						if (!(earlier.Items[k] == later.Items[k]))
						{
							sameItems = false;
							break;
						}
					}
					if (sameItems)
					{
						variations.RemoveAt(j);
						// Stepping back re-checks the entry that shifted into index j after the
						// removal.
						j--;
					}
				}
			}
		}

		/// <summary>
		/// Maps each item slot the addon provides to its compatible parts, then adds each slot
		/// those parts provide, paired with the parts compatible with it. Only one level of nested
		/// slots is explored, and a slot that is already present keeps its first list.
		/// </summary>
		public static Dictionary<ItemSlotDef, List<TacticalItemDef>> GetItemsPerSlot(AddonDef addon, IEnumerable<TacticalItemDef> allParts)
		{
			Dictionary<ItemSlotDef, List<TacticalItemDef>> itemsPerSlot = new Dictionary<ItemSlotDef, List<TacticalItemDef>>();
			foreach (ItemSlotDef slot in addon.ProvidedSlots.Select((AddonDef.ProvidedSlotBind bind) => bind.ProvidedSlot).OfType<ItemSlotDef>())
			{
				List<TacticalItemDef> slotParts = allParts.Where((TacticalItemDef a) => a.IsCompatibleWithSlotFrom(slot, addon)).ToList();
				if (!itemsPerSlot.ContainsKey(slot))
				{
					itemsPerSlot.Add(slot, slotParts);
				}
				foreach (TacticalItemDef item in slotParts)
				{
					foreach (ItemSlotDef subSlot in item.ProvidedSlots.Select((AddonDef.ProvidedSlotBind bind) => bind.ProvidedSlot).OfType<ItemSlotDef>())
					{
						List<TacticalItemDef> subSlotParts = allParts.Where((TacticalItemDef a) => a.IsCompatibleWithSlotFrom(subSlot, item)).ToList();
						if (!itemsPerSlot.ContainsKey(subSlot))
						{
							itemsPerSlot.Add(subSlot, subSlotParts);
						}
					}
				}
			}
			return itemsPerSlot;
		}

		public static IEnumerable<TacticalItemDef> GetAllItems()
		{
			SharedGameTagsDataDef sharedGameTags = PhoenixPoint.Common.Core.CommonHelpers.GetSharedGameTags();
			
			var standaloneTag = sharedGameTags.StandaloneTag;
			var alienRaceTag = sharedGameTags.AlienTag;
			// A missing alien tag is only logged; the query still runs with it.
			if (alienRaceTag == null)
			{
				Debug.LogError("AlienRaceTag does not exist when generating an alien mutation");
			}
			return Base.Core.GameUtl.Game().GetComponent<DefRepository>().GetAllDefs<TacticalItemDef>()
				.Where((TacticalItemDef t) => t.Tags.Contains(standaloneTag) && t.Tags.Contains(alienRaceTag));
		}

		[Serializable]
		public class MutationItemVariation
		{
			public int DeploymentCost;

			public List<TacticalItemDef> Items = new List<TacticalItemDef>();
		}
	}
}
