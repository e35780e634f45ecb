/*
 * Fills a tooltip from a facility definition rather than a built facility, so it shows capacities
 * and costs instead of live state. Show activates the object, sets the localized title and
 * description, and then runs three helpers. One helper sets the soldier slot capacity, one sets
 * construction time, materials and tech, and one sets power cost. The helpers keep no state
 * between calls; each Show rewrites only the parts it controls.
 */
using System.Linq;
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase
{
	public class UIFacilityTooltip : MonoBehaviour
	{
		public void Show(PhoenixFacilityDef facility)
		{
			base.gameObject.SetActive(true);
			this.Title.GetComponent<Localize>().SetTerm(facility.ViewElementDef.DisplayName1?.LocalizationKey);
			this.Description.GetComponent<Localize>().SetTerm(facility.ViewElementDef.Description?.LocalizationKey);
			// Only the first soldier-use component definition is considered; null when the
			// definition has none, which the slot helper treats as no slots.
			this.SetSoldierSlots(facility.GeoFacilityComponentDefs.OfType<UseSoldiersFacilityComponentDef>().FirstOrDefault<UseSoldiersFacilityComponentDef>());
			this.SetConstructionRequirements(facility);
			this.SetOperationRequirements(facility);
		}

		private void SetSoldierSlots(UseSoldiersFacilityComponentDef soldierComponent)
		{
			// A zero count hides both the slot row and its title, and zero indicators are
			// requested, so nothing from a previous Show remains visible.
			bool hasUserSlots = soldierComponent != null && soldierComponent.UserSlots > 0;
			bool hasWorkerSlots = soldierComponent != null && soldierComponent.WorkerSlots > 0;
			this.UserSlotsContainer.gameObject.SetActive(hasUserSlots);
			this.WorkerSlotsContainer.gameObject.SetActive(hasWorkerSlots);
			this.UserSlotsTitleContainer.gameObject.SetActive(hasUserSlots);
			this.WorkerSlotsTitleContainer.gameObject.SetActive(hasWorkerSlots);
			UIUtil.EnsureActiveComponentsInContainer<UIColorController>(this.UserSlotsContainer, this.UserSlotPrefab, hasUserSlots ? soldierComponent.UserSlots : 0);
			UIUtil.EnsureActiveComponentsInContainer<UIColorController>(this.WorkerSlotsContainer, this.WorkerSlotPrefab, hasWorkerSlots ? soldierComponent.WorkerSlots : 0);
		}

		private void SetConstructionRequirements(PhoenixFacilityDef facility)
		{
			// The time is shown as a bare number of days with no unit added here.
			this.TimeRequirement.SetText(string.Format("{0}", facility.ConstructionTimeDays), true);
			// Materials and tech are always shown, even when a cost is zero.
			this.MaterialRequirement.SetResource(ResourceType.Materials, facility.ResourceCost.ByResourceType(ResourceType.Materials).Value, true);
			this.TechRequirement.SetResource(ResourceType.Tech, facility.ResourceCost.ByResourceType(ResourceType.Tech).Value, true);
		}

		private void SetOperationRequirements(PhoenixFacilityDef facility)
		{
			// When the cost is 0 the row is hidden without clearing its text, so it keeps the
			// previous facility's value until shown again.
			bool showPower = facility.PowerCost > 0;
			this.PowerRequirement.gameObject.SetActive(showPower);
			if (showPower)
			{
				this.PowerRequirement.SetImageAndText(this.PowerIcon, facility.PowerCost.ToString(), true);
			}
		}

		public void Hide()
		{
			base.gameObject.SetActive(false);
		}

		[Header("UI elements")]
		[LinkableUIAsset]
		public Text Title;

		[LinkableUIAsset]
		public Text Description;

		[LinkableUIAsset]
		public RectTransform UserSlotsContainer;

		[LinkableUIAsset]
		public RectTransform UserSlotsTitleContainer;

		[LinkableUIAsset]
		public RectTransform WorkerSlotsContainer;

		[LinkableUIAsset]
		public RectTransform WorkerSlotsTitleContainer;

		[Header("UI prefabs")]
		[LinkableUIAsset]
		public UIColorController UserSlotPrefab;

		[LinkableUIAsset]
		public UIColorController WorkerSlotPrefab;

		/// <summary>
		/// The sprite shown beside the power cost in the power requirement row.
		/// </summary>
		public Sprite PowerIcon;

		[LinkableUIAsset]
		public ResourceIconContainer PowerRequirement;

		[LinkableUIAsset]
		public ResourceIconContainer TimeRequirement;

		[LinkableUIAsset]
		public ResourceIconContainer MaterialRequirement;

		[LinkableUIAsset]
		public ResourceIconContainer TechRequirement;

		[LinkableUIAsset]
		public RectTransform RequirementContainer;

		[LinkableUIAsset]
		public ResourceIconContainer RequirementPrefab;
	}
}
