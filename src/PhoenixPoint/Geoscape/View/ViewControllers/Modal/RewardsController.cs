/*
 * Fills a rewards panel from a faction reward. Resource amounts go into four fixed counters, while
 * items, vehicles, research, units and captured aliens each become child widgets under one scroll
 * list. SetReward drives the sequence: it clears old children and resets both sections to their
 * "none" placeholders, adds each reward kind in turn, and finally counts the active children to
 * decide whether the items section or its placeholder shows. The children of the scroll list are
 * the only state that the add methods and that final count share.
 */
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View.ViewControllers.Inventory;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class RewardsController : MonoBehaviour
	{
		[LinkableUIAsset]
		public GameObject Materials;

		[LinkableUIAsset]
		public Text MaterialsText;

		[LinkableUIAsset]
		public GameObject Tech;

		[LinkableUIAsset]
		public Text TechText;

		[LinkableUIAsset]
		public GameObject Supplies;

		[LinkableUIAsset]
		public Text SuppliesText;

		[LinkableUIAsset]
		public GameObject ResearchPoints;

		[LinkableUIAsset]
		public Text ResearchPointsText;

		[Tooltip("will be enabled if no resources are rewarded, invisible otherwise")]
		[LinkableUIAsset]
		public Text NoResourcesText;

		[Tooltip("will be enabled if there are resources rewarded, invisible otherwise")]
		[LinkableUIAsset]
		public GameObject ResourcesRewardsParentObject;

		[LinkableUIAsset]
		public UIGeoItemTooltip InventoryTooltip;

		[Tooltip("will be enabled if no items are rewarded, invisible otherwise")]
		[LinkableUIAsset]
		public Text NoItemsText;

		[Tooltip("will be enabled if there are items rewarded, invisible otherwise")]
		[LinkableUIAsset]
		public GameObject ItemRewardsParentObject;

		[Tooltip("rewarded items will be created as children of this object")]
		[LinkableUIAsset]
		public GameObject RewardsScrollList;

		[LinkableUIAsset]
		public GameObject RewardsLeftTriangle;

		[LinkableUIAsset]
		public GameObject RewardsRightTriangle;

		[Tooltip("used for equipments, ammunition, armor, mounted items")]
		[LinkableUIAsset]
		public UIInventorySlot ItemRewardPrefab;

		[Tooltip("used for researches, aircraft, vehicles, captired aliens")]
		[LinkableUIAsset]
		public Item_IconCountController NonItemRewardPrefab;

		[Tooltip("triangle buttons will be visible only if there are more items rewarded")]
		public int MaxItemsNoScroll = 6;


		public void SetReward(GeoFactionReward reward)
		{
			// Clears even when the reward is empty, so the early return below leaves both sections
			// on their "none" placeholders instead of showing the previous reward.
			Clean(true);
			if (!reward.HasRewards())
			{
				return;
			}
			SetResources(reward.ApplyResult.Resources);
			// Items, vehicles, research, units and captured aliens are all appended to the same
			// scroll list, and they appear in that order.
			SetItems(reward.ApplyResult.Items);
			SetStolenAircraft(reward.ApplyResult.Vehicles);
			SetStolenResearches(reward.ApplyResult.Research);
			// Units arrive wrapped, so only their inner GeoTacUnit is projected out; captured
			// aliens are already GeoTacUnits.
			ShowGeoTacUnits(from u in reward.ApplyResult.Units
									select u.Unit);
			ShowGeoTacUnits(reward.ApplyResult.CapturedAliens);
			// Has to run after every add call, because it counts the children those calls created.
			FixAddedUIElements();
		}

		/// <summary>
		/// Removes every reward widget; with cleanAll it also puts both sections back into their
		/// placeholder state.
		/// </summary>
		public void Clean(bool cleanAll = true)
		{
			foreach (Transform child in RewardsScrollList.transform)
			{
				// Object.Destroy only takes effect later in the frame, so the child is deactivated
				// first; otherwise FixAddedUIElements, which counts active children, would still
				// see it when SetReward runs in the same frame.
				child.gameObject.SetActive(false);
				Object.Destroy(child.gameObject);
			}
			if (cleanAll)
			{
				NoResourcesText.gameObject.SetActive(true);
				ResourcesRewardsParentObject.SetActive(false);
				NoItemsText.gameObject.SetActive(true);
				ItemRewardsParentObject.SetActive(false);
			}
		}

		/// <summary>
		/// Shows each of the four resource counters only when its rounded amount is non-zero, and
		/// swaps the "no resources" text for the resource row when at least one is. For example,
		/// 150 materials and nothing else shows only the materials counter with text 150, hides
		/// NoResourcesText and shows ResourcesRewardsParentObject; an all-zero pack hides all four
		/// counters and shows the placeholder.
		/// </summary>
		public void SetResources(ResourcePack reward)
		{
			ResourceUnit materialsReward = reward.ByResourceType(ResourceType.Materials);
			bool anyResource = false;
			if (materialsReward.RoundedValue == 0)
			{
				Materials.SetActive(false);
			}
			else
			{
				Materials.SetActive(true);
				MaterialsText.text = materialsReward.RoundedValue.ToString();
				anyResource = true;
			}
			ResourceUnit techReward = reward.ByResourceType(ResourceType.Tech);
			if (techReward.RoundedValue == 0)
			{
				Tech.SetActive(false);
			}
			else
			{
				Tech.SetActive(true);
				TechText.text = techReward.RoundedValue.ToString();
				anyResource = true;
			}
			ResourceUnit suppliesReward = reward.ByResourceType(ResourceType.Supplies);
			if (suppliesReward.RoundedValue == 0)
			{
				Supplies.SetActive(false);
			}
			else
			{
				Supplies.SetActive(true);
				SuppliesText.text = suppliesReward.RoundedValue.ToString();
				anyResource = true;
			}
			ResourceUnit researchReward = reward.ByResourceType(ResourceType.Research);
			if (researchReward.RoundedValue == 0)
			{
				ResearchPoints.SetActive(false);
			}
			else
			{
				ResearchPoints.SetActive(true);
				ResearchPointsText.text = researchReward.RoundedValue.ToString();
				anyResource = true;
			}
			NoResourcesText.gameObject.SetActive(!anyResource);
			ResourcesRewardsParentObject.SetActive(anyResource);
		}

		/// <summary>
		/// Creates one inventory slot per rewarded item from a list copy of the storage; section
		/// visibility is left to FixAddedUIElements afterwards.
		/// </summary>
		public void SetItems(ItemStorage itemRewards)
		{
			foreach (GeoItem rewardItem in itemRewards.ToList())
			{
				UIInventorySlot itemSlot = Object.Instantiate(ItemRewardPrefab, RewardsScrollList.transform);
				itemSlot.Item = rewardItem;
				// The handler reads the item from the slot at hover time and anchors the shared
				// InventoryTooltip to that slot's transform.
				itemSlot.OnPointerEnteredHandlers.AddUnique(delegate(UIInventorySlot slot)
				{
					GeoItem item = slot.Item as GeoItem;
					InventoryTooltip.ShowStats(item, slot.transform);
				});
				itemSlot.OnPointerExitedHandlers.AddUnique(delegate
				{
					InventoryTooltip.HideStats();
				});
			}
		}

		/// <summary>
		/// Decides the items section from what is actually under the scroll list: any active child
		/// of any reward kind counts, so a reward with only research or aircraft still shows the
		/// section.
		/// </summary>
		public void FixAddedUIElements()
		{
			int activeCount = 0;
			foreach (Transform child in RewardsScrollList.transform)
			{
				if (child.gameObject.activeSelf)
				{
					activeCount++;
				}
			}
			RewardsLeftTriangle.SetActive(false);
			RewardsRightTriangle.SetActive(false);
			bool hasItems = activeCount > 0;
			NoItemsText.gameObject.SetActive(!hasItems);
			ItemRewardsParentObject.SetActive(hasItems);
		}

		/// <summary>
		/// Each stolen aircraft gets a generic icon widget carrying the vehicle's small icon, with
		/// its description as the tooltip key.
		/// </summary>
		private void SetStolenAircraft(List<GeoVehicle> vehicleRewards)
		{
			foreach (GeoVehicle vehicleReward in vehicleRewards)
			{
				Item_IconCountController rewardIcon = Object.Instantiate(NonItemRewardPrefab, RewardsScrollList.transform);
				rewardIcon.Icon.sprite = vehicleReward.VehicleDef.ViewElement.SmallIcon;
				rewardIcon.Tooltip.TipKey = vehicleReward.VehicleDef.ViewElement.Description;
			}
		}

		private void SetStolenResearches(List<RewardResearchElement> itemRewards)
		{
			foreach (RewardResearchElement itemReward in itemRewards)
			{
				Item_IconCountController rewardIcon = Object.Instantiate(NonItemRewardPrefab, RewardsScrollList.transform);
				rewardIcon.Icon.sprite = itemReward.ReserachDef.ViewElementDef.SmallIcon;
				// Falls back to the owning faction's icon when the research has no small icon of
				// its own.
				if (rewardIcon.Icon.sprite == null)
				{
					rewardIcon.Icon.sprite = itemReward.ReserachDef.Faction.GeoFactionViewDef.FactionIcon;
				}
				rewardIcon.Tooltip.TipKey = itemReward.ReserachDef.ViewElementDef.DisplayName1;
				// Research has no quantity, so the amount label is hidden.
				rewardIcon.AmountLabel.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Shows each character by its class icons instead of a sprite, hiding the plain Icon so
		/// only the actor icon shows, and sets TipText to the display name rather than using a
		/// TipKey.
		/// </summary>
		private void ShowGeoCharacters(List<GeoCharacter> itemRewards)
		{
			foreach (GeoCharacter itemReward in itemRewards)
			{
				Item_IconCountController rewardIcon = Object.Instantiate(NonItemRewardPrefab, RewardsScrollList.transform);
				rewardIcon.ActorIcon.SetClassIcons(itemReward.GetClassViewElementDefs());
				rewardIcon.ActorIcon.gameObject.SetActive(true);
				rewardIcon.Icon.gameObject.SetActive(false);
				rewardIcon.Tooltip.TipText = itemReward.DisplayName;
			}
		}

		/// <summary>
		/// Uses the same layout as characters, but each unit supplies a single class icon taken
		/// from its own ViewElementDef.
		/// </summary>
		private void ShowGeoTacUnits(IEnumerable<GeoTacUnit> itemRewards)
		{
			foreach (GeoTacUnit itemReward in itemRewards)
			{
				Item_IconCountController rewardIcon = Object.Instantiate(NonItemRewardPrefab, RewardsScrollList.transform);
				rewardIcon.ActorIcon.SetClassIcons(new ViewElementDef[1]
				{
					itemReward.ViewElementDef
				});
				rewardIcon.ActorIcon.gameObject.SetActive(true);
				rewardIcon.Icon.gameObject.SetActive(false);
				rewardIcon.Tooltip.TipText = itemReward.GetName();
			}
		}
	}
}
