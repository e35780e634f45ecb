/*
 * Builds the data shown in item tooltips: stat rows, ability rows and the name and description
 * panel. GetItemData collects an item's stats through SetStats, SetWeaponStats, SetTacItemStats
 * and SetStat into a shared ordered dictionary keyed by localization key. It can fill a second
 * item's values into the same rows, computes per-row differences, and returns the rows sorted by
 * display priority. Init must run first so InitPriorities fills the priority table. SetupPanel
 * fills a panel's texts and abilities and briefly holds the item whose abilities GetValue uses to
 * resolve interpolation keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using Base;
using Base.Entities.Abilities;
using Base.Input;
using Base.Localization;
using Base.UI;
using Base.Utils;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
	/// <summary>
	/// Holds one item's value for a stat row. value is what is displayed; compareValue, when not
	/// null, is used instead of value for the numeric comparison; icon is optional.
	/// </summary>
	public class StatData
	{
		public StatData(object valueData, object comparisonData, Sprite iconData)
		{
			this.value = valueData;
			this.compareValue = comparisonData;
			this.icon = iconData;
		}

		public void Clear()
		{
			this.value = null;
			this.compareValue = null;
			this.icon = null;
		}

		public bool IsEmpty()
		{
			// compareValue is ignored here, so data carrying only a compare value counts as empty.
			return this.value == null && this.icon == null;
		}

		public object value;

		public object compareValue;

		public Sprite icon;
	}

	public class ComparableData
	{
		/// <summary>
		/// Stays -1 for stats with no entry in the priority table, such as damage keywords, which
		/// then sort ahead of every prioritised stat.
		/// </summary>
		public int DisplayOrder = -1;

		public StatData primaryData;

		public StatData comparisonData;

		public LocalizedTextBind localization;

		/// <summary>
		/// The comparison item's value minus this item's value. It stays 0 when either side is
		/// missing or the two values are not both int or both float.
		/// </summary>
		public float ComparisonResult;
	}

	public class ItemAbilityTooltipData
	{
		public Sprite AbilityIcon;

		public LocalizedTextBind AbilityName;

		public LocalizedTextBind AbilityDescription;

		/// <summary>
		/// The ability itself, kept so the description's parameters can be filled from it.
		/// </summary>
		public IInterpolatableObject AbilityDescriptionInerpolatable;
	}

	public abstract class UIItemTooltip : MonoBehaviour, ILocalizationParamHandler, IInterpolatableObject
	{
		/// <summary>
		/// These accessors read from TooltipSettings, which must be assigned before any of them is
		/// used. Their localization keys also serve as stat row keys and priority keys.
		/// </summary>
		public LocalizedTextBind RoundBurstStatName
		{
			get
			{
				return this.TooltipSettings.RoundBurstStatName;
			}
		}

		public LocalizedTextBind SingleBurstStatName
		{
			get
			{
				return this.TooltipSettings.SingleBurstStatName;
			}
		}

		public LocalizedTextBind MeleeBurstStatName
		{
			get
			{
				return this.TooltipSettings.MeleeBurstStatName;
			}
		}

		public LocalizedTextBind RangeStatName
		{
			get
			{
				return this.TooltipSettings.RangeStatName;
			}
		}

		public LocalizedTextBind BlastRadiusStatName
		{
			get
			{
				return this.TooltipSettings.BlastRadiusStatName;
			}
		}

		public LocalizedTextBind ActionCostStatName
		{
			get
			{
				return this.TooltipSettings.ActionCostStatName;
			}
		}

		public LocalizedTextBind AmmoCapacityStatName
		{
			get
			{
				return this.TooltipSettings.AmmoCapacityStatName;
			}
		}

		public LocalizedTextBind HandsToUseStatName
		{
			get
			{
				return this.TooltipSettings.HandsToUseStatName;
			}
		}

		public LocalizedTextBind WeightStatName
		{
			get
			{
				return this.TooltipSettings.WeightStatName;
			}
		}

		public LocalizedTextBind ArmorStatName
		{
			get
			{
				return this.TooltipSettings.ArmorStatName;
			}
		}

		public LocalizedTextBind SpeedModStatName
		{
			get
			{
				return this.TooltipSettings.SpeedModStatName;
			}
		}

		public LocalizedTextBind PerceptionName
		{
			get
			{
				return this.TooltipSettings.PerceptionName;
			}
		}

		public LocalizedTextBind StealthName
		{
			get
			{
				return this.TooltipSettings.StealthName;
			}
		}

		public LocalizedTextBind AccuracyName
		{
			get
			{
				return this.TooltipSettings.AccuracyName;
			}
		}

		public LocalizedTextBind PercentageString
		{
			get
			{
				return this.TooltipSettings.PercentageString;
			}
		}

		public LocalizedTextBind XoutOfY
		{
			get
			{
				return this.TooltipSettings.XoutOfY;
			}
		}

		public GameTagDef MeleeWeaponTag
		{
			get
			{
				return this.TooltipSettings.MeleeWeaponTag;
			}
		}

		public float FadeInDelay
		{
			get
			{
				return this.TooltipSettings.FadeInDelay;
			}
		}

		public float FadeInDuration
		{
			get
			{
				return this.TooltipSettings.FadeInDuration;
			}
		}

		public AnimationCurve FadeInCurve
		{
			get
			{
				return this.TooltipSettings.FadeInCurve;
			}
		}

		/// <summary>
		/// InitPriorities must run before GetItemData, or every row gets DisplayOrder -1. Canvas
		/// and CanvasGroup are looked up on this same GameObject.
		/// </summary>
		public virtual void Init(InputController input)
		{
			this.InitPriorities();
			this._canvas = base.GetComponent<Canvas>();
			this._canvasGroup = base.GetComponent<CanvasGroup>();
		}

		public virtual void Uninit()
		{
		}

		protected bool CanCompareItems(ICommonItem item1, ICommonItem item2)
		{
			if (item1 == null || item2 == null)
			{
				return false;
			}
			// Items are comparable only when their definitions have exactly the same runtime type,
			// so a subclass does not match its base.
			Type firstType = item1.ItemDef.GetType();
			Type secondType = item2.ItemDef.GetType();
			return firstType == secondType;
		}

		protected void SetupPanel(ItemDef item, UIInventoryTooltipItemPanel panel, bool isProfficient = false)
		{
			// The panel is cleared and hidden for a null item, so passing null blanks it.
			panel.Clear();
			panel.SetActive(item != null);
			if (item == null)
			{
				return;
			}
			// While this is set, GetValue resolves interpolation keys from this item's abilities.
			// It is reset below once the name and description terms are assigned, so outside this
			// window GetValue returns null.
			this._currentlySetItem = item;
			LocalizedTextBind namebind = item.GetDisplayName();
			if (panel.ItemNameTextComp != null)
			{
				if (!string.IsNullOrEmpty((namebind != null) ? namebind.LocalizationKey : null))
				{
					panel.ItemNameTextComp.GetComponent<Localize>().SetTerm(namebind.LocalizationKey);
					panel.ItemNameTextComp.gameObject.SetActive(true);
				}
				else
				{
					panel.ItemNameTextComp.gameObject.SetActive(false);
				}
			}
			if (panel.ItemDescriptionTextComp != null)
			{
				panel.ItemDescriptionTextComp.gameObject.SetActive(false);
				Localize localize = LocalizationsTools.GetLocalizeComponent(panel.ItemDescriptionTextComp.gameObject, delegate()
				{
					this.DefaultLocalize();
				});
				// The vehicle short descriptions below are assigned after this term, so for
				// vehicles they replace the normal description.
				if (!string.IsNullOrEmpty(item.ViewElementDef.Description.LocalizationKey))
				{
					localize.Term = item.ViewElementDef.Description.LocalizationKey;
					panel.ItemDescriptionTextComp.gameObject.SetActive(true);
				}
				VehicleItemDef vehicle = item as VehicleItemDef;
				if (vehicle != null)
				{
					if (vehicle.ShortDescription != null)
					{
						localize.Term = vehicle.ShortDescription.LocalizationKey;
						panel.ItemDescriptionTextComp.gameObject.SetActive(true);
					}
				}
				else
				{
					GroundVehicleItemDef groundVehicle = item as GroundVehicleItemDef;
					if (groundVehicle != null && groundVehicle.ShortDescription != null)
					{
						localize.Term = groundVehicle.ShortDescription.LocalizationKey;
						panel.ItemDescriptionTextComp.gameObject.SetActive(true);
					}
				}
			}
			this._currentlySetItem = null;
			if (panel.StatsLayoutGroup != null)
			{
				// Non-proficient items push the stats down by NoProfficiencyLayoutOffset, leaving
				// room for the warning enabled below.
				if (isProfficient)
				{
					panel.StatsLayoutGroup.padding.top = 0;
				}
				else
				{
					panel.StatsLayoutGroup.padding.top = panel.NoProfficiencyLayoutOffset;
				}
			}
			if (panel.NoProficiencyWarningComp != null)
			{
				panel.NoProficiencyWarningComp.gameObject.SetActive(!isProfficient);
			}
			if (panel.NoProffieciencyRoot != null)
			{
				panel.NoProffieciencyRoot.gameObject.SetActive(!isProfficient);
			}
			panel.SetAbilities(this.GetAbilityData(item));
		}

		private void InitPriorities()
		{
			// Runs once per instance: the table is filled on the first call and kept.
			if (this._displayPriorities.Count > 0)
			{
				return;
			}
			// Keys get increasing ranks from 0 to 13 in this listed order, which becomes the
			// on-screen row order; for example, Range gets 3 and Weight gets 13.
			int order = 0;
			this._displayPriorities[this.RoundBurstStatName.LocalizationKey] = order;
			order++;
			this._displayPriorities[this.MeleeBurstStatName.LocalizationKey] = order;
			order++;
			this._displayPriorities[this.SingleBurstStatName.LocalizationKey] = order;
			order++;
			this._displayPriorities[this.RangeStatName.LocalizationKey] = order;
			order++;
			this._displayPriorities[this.BlastRadiusStatName.LocalizationKey] = order;
			order++;
			this._displayPriorities[this.ActionCostStatName.LocalizationKey] = order;
			order++;
			this._displayPriorities[this.AmmoCapacityStatName.LocalizationKey] = order;
			order++;
			this._displayPriorities[this.ArmorStatName.LocalizationKey] = order;
			order++;
			this._displayPriorities[this.SpeedModStatName.LocalizationKey] = order;
			order++;
			this._displayPriorities[this.PerceptionName.LocalizationKey] = order;
			order++;
			this._displayPriorities[this.StealthName.LocalizationKey] = order;
			order++;
			this._displayPriorities[this.AccuracyName.LocalizationKey] = order;
			order++;
			this._displayPriorities[this.HandsToUseStatName.LocalizationKey] = order;
			order++;
			this._displayPriorities[this.WeightStatName.LocalizationKey] = order;
			order++;
		}

		public List<ComparableData> GetItemData(ItemDef item, ItemDef comparedItem = null)
		{
			// Each call starts from an empty row set, so rows from a previous item never leak into
			// this result.
			this._orderedStatsDictionary.Clear();
			List<ComparableData> data = new List<ComparableData>();
			this.SetStats(item, false);
			if (comparedItem != null)
			{
				this.SetStats(comparedItem, true);
				this.ComparePanelStats();
			}
			// Rows are sorted by ascending DisplayOrder. LINQ orderby is stable, so rows sharing
			// an order, such as all damage keyword rows at -1, keep their insertion order.
			foreach (object row in from r in this._orderedStatsDictionary.Cast<DictionaryEntry>()
			orderby (r.Value as ComparableData).DisplayOrder
			select r)
			{
				DictionaryEntry dictionaryEntry = (DictionaryEntry)row;
				data.Add(dictionaryEntry.Value as ComparableData);
			}
			return data;
		}

		public List<ItemAbilityTooltipData> GetAbilityData(ItemDef item)
		{
			List<ItemAbilityTooltipData> data = new List<ItemAbilityTooltipData>();
			// Sub-addon abilities are gathered recursively first, so they appear before this
			// item's own abilities.
			foreach (AddonDef.SubaddonBind subaddon in item.SubAddons)
			{
				ItemDef subitem = subaddon.SubAddon as ItemDef;
				if (!(subitem == null))
				{
					data.AddRange(this.GetAbilityData(subitem));
				}
			}
			foreach (PhoenixPoint.Tactical.Entities.Abilities.TacticalAbilityDef ability in item.Abilities)
			{
				// Only abilities flagged ShowInInventoryItemTooltip get a row.
				if (ability != null && ability.ViewElementDef.ShowInInventoryItemTooltip)
				{
					data.Add(new ItemAbilityTooltipData
					{
						AbilityIcon = ability.ViewElementDef.SmallIcon,
						AbilityName = ability.ViewElementDef.DisplayName1,
						AbilityDescription = ability.ViewElementDef.Description,
						AbilityDescriptionInerpolatable = ability
					});
				}
			}
			return data;
		}

		protected void SetStats(ItemDef item, bool secondObject = false)
		{
			// SetWeaponStats skips non-weapons and SetTacItemStats skips non-tactical items, so
			// any ItemDef is accepted.
			this.SetWeaponStats(item, secondObject);
			PhoenixPoint.Tactical.Entities.Equipments.TacticalItemDef tacItemDef = item as PhoenixPoint.Tactical.Entities.Equipments.TacticalItemDef;
			this.SetTacItemStats(tacItemDef, secondObject);
		}

		protected void SetWeaponStats(ItemDef item, bool secondObject)
		{
			PhoenixPoint.Tactical.Entities.Weapons.WeaponDef weapon = item as PhoenixPoint.Tactical.Entities.Weapons.WeaponDef;
			if (weapon == null)
			{
				return;
			}
			if (weapon.DamagePayload != null)
			{
				foreach (PhoenixPoint.Tactical.Entities.DamageKeywords.DamageKeywordPair damageKeyword in weapon.DamagePayload.DamageKeywords)
				{
					// Each damage keyword becomes its own row, keyed by the keyword's display
					// name, with the same value both displayed and compared.
					this.SetStat(damageKeyword.DamageKeywordDef.Visuals.DisplayName1, secondObject, damageKeyword.Value, damageKeyword.Value, null);
				}
			}
			bool isMeleeWeapon = weapon.Tags.Contains(this.MeleeWeaponTag);
			bool isAreaWeapon = !float.IsInfinity(weapon.AreaRadius);
			Sprite topIcon = weapon.DamagePayload.GetTopPriorityDamageType().Visuals?.SmallIcon;
			// Total projectiles per attack: 8 shots of 1 projectile gives 8 and a Round Burst row.
			// Otherwise the weapon gets a melee or single-shot row with blank text and compare
			// value 1.
			if (weapon.DamagePayload.AutoFireShotCount * weapon.DamagePayload.ProjectilesPerShot > 1)
			{
				this.SetStat(this.RoundBurstStatName, secondObject, weapon.DamagePayload.AutoFireShotCount * weapon.DamagePayload.ProjectilesPerShot, null, null);
			}
			else if (isMeleeWeapon)
			{
				this.SetStat(this.MeleeBurstStatName, secondObject, string.Empty, 1, null);
			}
			else
			{
				this.SetStat(this.SingleBurstStatName, secondObject, string.Empty, 1, null);
			}
			// Melee weapons always show range 1.
			int range = 1;
			if (!isMeleeWeapon)
			{
				range = weapon.EffectiveRange;
			}
			this.SetStat(this.RangeStatName, secondObject, range, null, null);
			if (isAreaWeapon)
			{
				this.SetStat(this.BlastRadiusStatName, secondObject, weapon.AreaRadius, null, null);
			}
			// The displayed cost is the fractional cost times 4, truncated, so 0.5 shows "2". The
			// compare value is the negated cost, so a cheaper compared weapon yields a positive
			// result: 0.25 against 0.5 gives -0.25 - (-0.5) = 0.25.
			this.SetStat(this.ActionCostStatName, secondObject, string.Format("{0}", (int)(weapon.FractActionPointCost * 4f)), -weapon.FractActionPointCost, null);
		}

		protected void SetTacItemStats(PhoenixPoint.Tactical.Entities.Equipments.TacticalItemDef tacItemDef, bool secondObject)
		{
			if (tacItemDef != null)
			{
				// Ammo capacity is shown only when there is more than one charge.
				if (tacItemDef.ChargesMax > 1)
				{
					this.SetStat(this.AmmoCapacityStatName, secondObject, tacItemDef.ChargesMax, null, null);
				}
				PhoenixPoint.Tactical.Entities.Equipments.BodyPartAspectDef bodyPartAspectDef = tacItemDef.BodyPartAspectDef;
				if (bodyPartAspectDef != null)
				{
					// Armor is truncated to int so it can be compared as an int.
					this.SetStat(this.ArmorStatName, secondObject, (int)tacItemDef.GetCorrectedArmor(), null, null);
					// Speed, perception, stealth and accuracy display formatted text but compare
					// on the raw aspect value.
					this.SetStat(this.SpeedModStatName, secondObject, UIUtil.StatsWithSign(bodyPartAspectDef.Speed), bodyPartAspectDef.Speed, null);
					this.SetStat(this.PerceptionName, secondObject, UIUtil.StatsWithSign(bodyPartAspectDef.Perception), bodyPartAspectDef.Perception, null);
					this.SetStat(this.StealthName, secondObject, UIUtil.PercentageStat(bodyPartAspectDef.Stealth, this.PercentageString.Localize(null)), bodyPartAspectDef.Stealth, null);
					this.SetStat(this.AccuracyName, secondObject, UIUtil.PercentageStat(bodyPartAspectDef.Accuracy, this.PercentageString.Localize(null)), bodyPartAspectDef.Accuracy, null);
				}
				if (tacItemDef.HandsToUse > 0)
				{
					// Hands and weight compare on negated values, so fewer hands or less weight in
					// the compared item gives a positive result.
					this.SetStat(this.HandsToUseStatName, secondObject, tacItemDef.HandsToUse, -tacItemDef.HandsToUse, null);
				}
				int weight = tacItemDef.CombinedWeight();
				if (weight > 0)
				{
					this.SetStat(this.WeightStatName, secondObject, weight, -weight, null);
				}
			}
		}

		protected void SetStat(LocalizedTextBind statLocalization, bool secondObject, object statValue, object statCompareValue = null, Sprite statIcon = null)
		{
			// Rows are keyed by localization key, so the same stat from the primary and compared
			// items shares one row. The second item fills comparisonData and the first fills
			// primaryData; a stat present on only one item leaves the other side null.
			ComparableData statComparableData = null;
			int order = -1;
			if (this._displayPriorities.ContainsKey(statLocalization.LocalizationKey))
			{
				order = this._displayPriorities[statLocalization.LocalizationKey];
			}
			if (this._orderedStatsDictionary.Contains(statLocalization.LocalizationKey))
			{
				statComparableData = (this._orderedStatsDictionary[statLocalization.LocalizationKey] as ComparableData);
			}
			else
			{
				statComparableData = new ComparableData();
				statComparableData.localization = statLocalization;
				statComparableData.DisplayOrder = order;
				this._orderedStatsDictionary[statLocalization.LocalizationKey] = statComparableData;
			}
			if (secondObject)
			{
				statComparableData.comparisonData = new StatData(statValue, statCompareValue, statIcon);
				return;
			}
			statComparableData.primaryData = new StatData(statValue, statCompareValue, statIcon);
		}

		private void ComparePanelStats()
		{
			foreach (object row in this._orderedStatsDictionary.Values)
			{
				ComparableData comparableData = (ComparableData)row;
				if (comparableData.primaryData != null && comparableData.comparisonData != null)
				{
					// compareValue takes precedence when set; otherwise the displayed value is
					// used.
					object primaryVal = comparableData.primaryData.compareValue ?? comparableData.primaryData.value;
					object compareVal = comparableData.comparisonData.compareValue ?? comparableData.comparisonData.value;
					// The boxed types must match exactly. Int against float, or any string value,
					// leaves the result unchanged.
					if (primaryVal is int && compareVal is int)
					{
						comparableData.ComparisonResult = (float)((int)compareVal - (int)primaryVal);
					}
					else if (primaryVal is float && compareVal is float)
					{
						comparableData.ComparisonResult = (float)compareVal - (float)primaryVal;
					}
				}
			}
		}

		public object GetValue(string key)
		{
			// Returns the first non-null value that any of the item's interpolatable abilities
			// gives for the key, checking abilities in order.
			if (this._currentlySetItem != null)
			{
				foreach (AbilityDef ability in this._currentlySetItem.Abilities)
				{
					if (ability is IInterpolatableObject)
					{
						object result = (ability as IInterpolatableObject).GetValue(key);
						if (result != null)
						{
							return result;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Shared by SetStat, ComparePanelStats and GetItemData, and rebuilt on each GetItemData
		/// call.
		/// </summary>
		protected OrderedDictionary _orderedStatsDictionary = new OrderedDictionary();

		private Dictionary<string, int> _displayPriorities = new Dictionary<string, int>();

		public TooltipSettingsDef TooltipSettings;

		protected Canvas _canvas;

		protected CanvasGroup _canvasGroup;

		private ItemDef _currentlySetItem;
	}
}
