/*
 * Shows the in-game encyclopedia screen. On entry it sets the UI layer, input and section bar,
 * clears the search field and initialises the module with the level's categories. It then gives
 * each section an ordering rule by category type and selects the first category. While the state
 * is active, selecting an entry clears its new flag, and editing the search text filters the
 * entries. ExitState removes both handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewControllers.Phoenixpedia;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
	public class UIStatePhoenixpedia : GeoscapeViewState
	{
		private UIModuleGeoSectionBar _sectionBarModule
		{
			get
			{
				return this._geoscapeModules.GeoSectionBarModule;
			}
		}

		private UIModulePhoenixpedia _phoenixpediaModule
		{
			get
			{
				return this._geoscapeModules.PhoenixpediaModule;
			}
		}

		protected override void EnterState()
		{
			this.Context.View.MainUILayer.SetActiveState("Phoenixpedia");
			this.Context.View.SetInputState("Phoenixpedia");
			Debug.Log("Geoscape UI State: UIStatePhoenixpedia");
			this._sectionBarModule.Init(this.Context, UIGeoSection.Phoenixpedia);
			PhoenixpediaCategory[] categories = this.Context.Level.Phoenixpedia.Categories;
			// The text is cleared before the change listener is added at the end of EnterState, so
			// this reset does not run OnSearchFieldChanged from this state.
			this._phoenixpediaModule.SearchField.text = string.Empty;
			this._phoenixpediaModule.Init(categories, this.Context.Input);
			foreach (PhoenixpediaSectionController element in this._phoenixpediaModule.Sections)
			{
				this.AssignSectionSorting(element);
			}
			// FirstOrDefault yields null when there are no categories, and that null is passed
			// straight to SelectCategory.
			PhoenixpediaCategory phoenixpediaCategory = Enumerable.FirstOrDefault<PhoenixpediaCategory>(this.Context.Level.Phoenixpedia.Categories);
			this._phoenixpediaModule.SelectCategory(phoenixpediaCategory);
			// Both subscriptions are undone in ExitState.
			this._phoenixpediaModule.EntrySelected += this.OnEntrySelected;
			this._phoenixpediaModule.SearchField.onValueChanged.AddListener(new UnityAction<string>(this.OnSearchFieldChanged));
		}

		protected override void ExitState()
		{
			this._phoenixpediaModule.EntrySelected -= this.OnEntrySelected;
			this._phoenixpediaModule.SearchField.onValueChanged.RemoveListener(new UnityAction<string>(this.OnSearchFieldChanged));
			this._sectionBarModule.Deinit();
		}

		/// <summary>
		/// A null element is ignored. Otherwise the entry's new flag is cleared in the level's
		/// Phoenixpedia.
		/// </summary>
		private void OnEntrySelected(PhoenixpediaEntryController element)
		{
			if (element != null)
			{
				this.Context.Level.Phoenixpedia.SetIsNewEntry(element.Entry, false);
			}
		}

		private void OnSearchFieldChanged(string text)
		{
			this._phoenixpediaModule.ApplyTextFilter(text);
		}

		/// <summary>
		/// Research, Aliens, Weapons, Armor, Equipment and Vehicles sections are sorted by
		/// localized title. For example, titles "Scarab" and "Armadillo" list Armadillo first.
		/// Guide, Lore and any other type get no order function.
		/// </summary>
		private void AssignSectionSorting(PhoenixpediaSectionController element)
		{
			switch (element.Category.Type)
			{
			case PhoenixpediaCategoryType.Guide:
				element.OrderFunction = null;
				return;
			case PhoenixpediaCategoryType.Research:
			case PhoenixpediaCategoryType.Aliens:
			case PhoenixpediaCategoryType.Weapons:
			case PhoenixpediaCategoryType.Armor:
			case PhoenixpediaCategoryType.Equipment:
			case PhoenixpediaCategoryType.Vehicles:
				element.OrderFunction = ((PhoenixpediaSectionController.OrderFunc)((IEnumerable<PhoenixpediaEntryController.LocalizedEntry> e) => from m in e
				orderby m.LocalizedTitle
				select m));
				return;
			case PhoenixpediaCategoryType.Lore:
				element.OrderFunction = null;
				return;
			default:
				element.OrderFunction = null;
				return;
			}
		}
	}
}
