/*
 * Shows a contextual menu of abilities for a geoscape site, placed next to a given screen
 * position. SetMenuItems fills a fixed pool of button items, found once among the children of
 * ButtonsHolder on the first call. It filters the abilities, lists usable ones before unusable
 * ones, and sorts each group by descending DisplayPriority. Hovering an item opens DescriptionBox
 * with the ability's description or disabled state and its resource cost. Clicking an item raises
 * ItemSelected with that ability. SelectedSite and IsContextualMenuVisible hold the menu's current
 * state until HideContextualMenu or the next SetMenuItems call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Abilities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleSiteContextualMenu : UIModuleBehavior
    {
        /// <summary>
        /// CenterXOffset and CenterYOffset are added to the position passed to SetMenuItems to
        /// place the button container.
        /// </summary>
        public int CenterXOffset = 150;

        public int CenterYOffset = 50;

        public int DescriptionTooltipOffset = 50;

        public Action<GeoAbility> ItemSelected;

        public GameObject MenuButtonsContainer;

        public GameObject ButtonsHolder;

        public SiteContextualMenuDescriptionController DescriptionBox;

        private List<SiteContextualMenuItem> _menuItems;

        /// <summary>
        /// Set together with the active state of MenuButtonsContainer in SetMenuItems and
        /// HideContextualMenu.
        /// </summary>
        public bool IsContextualMenuVisible;

        public GeoSite SelectedSite;

        public UINavigationalElementsHolder NavigationHolder;

        /// <summary>
        /// Applied before any other rule in SetMenuItems; when null, every raw ability is
        /// considered.
        /// </summary>
        public Func<GeoAbility, bool> AbilityFilter;

        public void SetMenuItems(GeoSite site, List<GeoAbility> rawAbilities, Vector3 position, bool isSiteInRange)
        {
            // Finds the item pool lazily, so the event handlers are subscribed only once.
            if (_menuItems == null)
            {
                InitMenuItems();
            }
            RectTransform containerTransform = MenuButtonsContainer.gameObject.GetComponent<RectTransform>();
            // With the default offsets, a position of (400, 300) puts the container at (550, 350,
            // 0).
            containerTransform.position = new Vector3(position.x + CenterXOffset, position.y + CenterYOffset, 0f);
            foreach (SiteContextualMenuItem menuItem in _menuItems)
            {
                // Hides every pooled item first, so items left from a previous site stay hidden
                // unless reused below.
                menuItem.gameObject.SetActive(value: false);
            }
            IsContextualMenuVisible = true;
            MenuButtonsContainer.gameObject.SetActive(IsContextualMenuVisible);
            // The description box opens only on hover.
            DescriptionBox.gameObject.SetActive(value: false);
            SelectedSite = site;
            List<GeoAbility> abilities = new List<GeoAbility>();
            List<GeoAbility> unusableAbilities = new List<GeoAbility>();
            IEnumerable<GeoAbility> filteredAbilities = ((AbilityFilter != null) ? rawAbilities.Where((GeoAbility a) => AbilityFilter(a)) : rawAbilities);
            foreach (GeoAbility ability in filteredAbilities)
            {
                bool usable = false;
                // Vehicle moves count as usable when the site is in range; every other ability
                // uses HasValidTargets.
                usable = ((!(ability is MoveVehicleAbility)) ? ability.HasValidTargets : isSiteInRange);
                // Encounter triggers are listed only for a non-null site with an active encounter.
                if (ability is TriggerEncounterAbility && ((site != null && !site.HasActiveEncounter) || site == null))
                {
                    continue;
                }
                // An unusable enter-base ability is dropped entirely instead of being shown
                // disabled.
                if (ability is EnterBaseAbility && !usable)
                {
                    continue;
                }
                if (!(ability is HavenDetailsAbility))
                {
                    if (usable)
                    {
                        abilities.Add(ability);
                    }
                    else
                    {
                        unusableAbilities.Add(ability);
                    }
                }
                else if (site.GetInspected(site.GeoLevel.ViewerFaction))
                {
                    if (usable)
                    {
                        abilities.Add(ability);
                    }
                    else
                    {
                        unusableAbilities.Add(ability);
                    }
                }
            }
            SortAbilities(abilities);
            SortAbilities(unusableAbilities);
            // Unusable abilities follow all usable ones, so the enabled buttons come first.
            abilities.AddRange(unusableAbilities);
            for (int index = 0; index < abilities.Count; index++)
            {
                SiteContextualMenuItem menuItem = _menuItems[index];
                menuItem.ItemText.text = abilities[index].GeoscapeAbilityDef.ViewElementDef.DisplayName1.Localize();
                menuItem.Ability = abilities[index];
                menuItem.gameObject.SetActive(value: true);
                // A button is interactable only if its ability is not in the unusable list.
                menuItem.Button.SetInteractable(unusableAbilities.IndexOf(abilities[index]) <= -1);
            }
            NavigationHolder.RefreshInteractableList();
        }

        private void SortAbilities(List<GeoAbility> abilities)
        {
            // Descending order: with priorities 3 and 7, the ability with 7 comes first.
            abilities.Sort((GeoAbility x, GeoAbility y) => y.DisplayPriority - x.DisplayPriority);
        }

        public void HideContextualMenu()
        {
            IsContextualMenuVisible = false;
            MenuButtonsContainer.gameObject.SetActive(IsContextualMenuVisible);
            DescriptionBox.gameObject.SetActive(value: false);
        }

        private void InitMenuItems()
        {
            _menuItems = new List<SiteContextualMenuItem>();
            // The order of child transforms sets the order of menu slots; children without the
            // item component are skipped.
            foreach (object child in ButtonsHolder.transform)
            {
                SiteContextualMenuItem menuItem = ((Transform)child).GetComponent<SiteContextualMenuItem>();
                if (menuItem != null)
                {
                    _menuItems.Add(menuItem);
                    menuItem.AbilitySelected += OnAbilitySelected;
                    menuItem.AbilityHover += OnAbilityHover;
                }
            }
        }

        private void OnAbilitySelected(GeoAbility ability)
        {
            ItemSelected?.Invoke(ability);
        }

        private void OnAbilityHover(bool isHovered, SiteContextualMenuItem menuItem)
        {
            if (isHovered)
            {
                ResourcePack resourceCost = menuItem.Ability.GetResourceCost();
                bool hasValidTargets = menuItem.Ability.HasValidTargets;
                // No tooltip for an ability that is usable, free and has no description key.
                if (hasValidTargets && resourceCost.IsEmpty && string.IsNullOrEmpty(menuItem.Ability.GeoscapeAbilityDef.ViewElementDef.Description.LocalizationKey))
                {
                    return;
                }
                if (menuItem.Ability is MoveVehicleAbility)
                {
                    return;
                }
                DescriptionBox.gameObject.SetActive(value: true);
                string description = string.Empty;
                // Paired with OnDeselect when the hover ends.
                menuItem.Ability.OnSelect();
                // Disabled abilities show their disabled state instead of the localized
                // description.
                description = ((!hasValidTargets) ? menuItem.Ability.GetDisabledState(null).ToString() : menuItem.Ability.GeoscapeAbilityDef.ViewElementDef.Description.Localize());
                DescriptionBox.SetDescription(description, !resourceCost.IsEmpty, hasValidTargets);
                if (!resourceCost.IsEmpty)
                {
                    // Rounded costs are passed in the order Tech, Materials, Supplies.
                    DescriptionBox.SetResources(resourceCost.ByResourceType(ResourceType.Tech).RoundedValue, resourceCost.ByResourceType(ResourceType.Materials).RoundedValue, resourceCost.ByResourceType(ResourceType.Supplies).RoundedValue);
                }
            }
            else
            {
                DescriptionBox.gameObject.SetActive(value: false);
                menuItem.Ability.OnDeselect();
            }
        }
    }
}
