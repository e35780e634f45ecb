/*
 * Fills an item tooltip panel with stat rows taken from a reusable pool, and with ability entries
 * from a fixed list. Init puts the existing stat children into the pool once. LinkToData hides the
 * pool and turns on one row per stat through GetStatObject, which moves a shared cursor and adds
 * rows from StatPrefab when the pool runs out. Clear hides the rows and abilities, and
 * SetAbilities shows the abilities again at the end of the sibling order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
	public class UIInventoryTooltipItemPanel : MonoBehaviour
	{
		public void Init()
		{
			// This guard lets Init run only once, since a second call would add the same children
			// to the pool again.
			if (this._statObjects.Count > 0)
			{
				return;
			}
			foreach (UIInventoryTooltipItemStat componentsInChild in this.StatEntries.GetComponentsInChildren<UIInventoryTooltipItemStat>(true))
			{
				componentsInChild.gameObject.SetActive(false);
				this._statObjects.Add(componentsInChild);
			}
		}

		public void SetActive(bool active)
		{
			base.gameObject.SetActive(active);
		}

		public bool IsActive()
		{
			return base.gameObject.activeSelf;
		}

		public void LinkToData(List<ComparableData> itemStats, bool secondItem)
		{
			// Setting the cursor back to -1 makes the first GetStatObject call reuse pool slot 0.
			this._lastVisibleObject = -1;
			foreach (UIInventoryTooltipItemStat stat in this._statObjects)
			{
				stat.gameObject.SetActive(false);
			}
			foreach (ComparableData comparableData in itemStats)
			{
				UIInventoryTooltipItemStat statObject = this.GetStatObject();
				// For the second item, a row shows the comparison data and the comparison result;
				// otherwise it shows only the primary data.
				if (secondItem)
				{
					statObject.SetData(comparableData.comparisonData, comparableData.localization);
					statObject.SetComparisonResult(comparableData.ComparisonResult);
				}
				else
				{
					statObject.SetData(comparableData.primaryData, comparableData.localization);
				}
			}
		}

		public void Clear()
		{
			foreach (UIInventoryTooltipItemStat stat in base.GetComponentsInChildren<UIInventoryTooltipItemStat>(false))
			{
				stat.gameObject.SetActive(false);
			}
			this.AbilitiesHeader?.gameObject.SetActive(false);
			foreach (UIInventoryTooltipItemAbility ability in this.AbilitiesObjects)
			{
				ability.gameObject.SetActive(false);
			}
		}

		public void SetAbilities(List<ItemAbilityTooltipData> abilityData)
		{
			if (abilityData.Count > 0)
			{
				this.AbilitiesHeader?.gameObject.SetActive(true);
				this.AbilitiesHeader?.transform.SetAsLastSibling();
				// AbilitiesObjects must hold at least abilityData.Count entries, because ability
				// entries are not created on demand and the list indexer throws otherwise.
				for (int i = 0; i < abilityData.Count; i++)
				{
					this.AbilitiesObjects[i].SetData(abilityData[i].AbilityIcon, abilityData[i].AbilityName, abilityData[i].AbilityDescription, abilityData[i].AbilityDescriptionInerpolatable);
					this.AbilitiesObjects[i].transform.SetAsLastSibling();
				}
			}
		}

		private UIInventoryTooltipItemStat GetStatObject()
		{
			this._lastVisibleObject++;
			// For example, with 3 pooled rows and a fourth stat, the cursor becomes 3, and since 3
			// <= 3 a new row is made under StatEntries and added at index 3.
			if (this._statObjects.Count <= this._lastVisibleObject)
			{
				UIInventoryTooltipItemStat newStat = UnityEngine.Object.Instantiate<GameObject>(this.StatPrefab.gameObject, this.StatEntries).GetComponent<UIInventoryTooltipItemStat>();
				this._statObjects.Add(newStat);
			}
			this._statObjects[this._lastVisibleObject].gameObject.SetActive(true);
			return this._statObjects[this._lastVisibleObject];
		}

		public Text ItemNameTextComp;

		public Text ItemDescriptionTextComp;

		public Text NoProficiencyWarningComp;

		public int NoProfficiencyLayoutOffset = 75;

		public GameObject NoProffieciencyRoot;

		public Transform StatEntries;

		public UIInventoryTooltipItemStat StatPrefab;

		public UIInventoryTooltipItemAbility AbilityPrefab;

		public VerticalLayoutGroup StatsLayoutGroup;

		public UIInventoryTooltipItemAbility AbilitiesHeader;

		public List<UIInventoryTooltipItemAbility> AbilitiesObjects;

		/// <summary>
		/// This pool of stat rows is kept and reused across LinkToData calls.
		/// </summary>
		private List<UIInventoryTooltipItemStat> _statObjects = new List<UIInventoryTooltipItemStat>();

		private int _lastVisibleObject = -1;
	}
}
