/*
 * Shows a world-anchored menu of an actor's tactical abilities, with step-by-step hover navigation
 * and a description box for the hovered entry. SetMenuItems collects the button children and
 * registers the tracker on first use. It then fills buttons in order: abilities that pass the
 * validity check, then those that fail it (non-interactable), then an optional info button. Hover
 * state lives in _hoveredItemIndex, which OnAbilityHover sets or clears and HoveredAbility reads.
 * Clicks are forwarded through ItemSelected.
 */
using Base;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.View.ViewControllers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.View.ViewModules
{
	[RequireComponent(typeof(UIObjectTracker))]
	public class UIModuleTacticalContextualMenu : UIModuleBehavior
	{
		public enum ContextualMenuType
		{
			Move,
			FriendlyCharacter,
			EnemyCharacter
		}

		public Action<TacticalAbility> ItemSelected;
		
		[LinkableUIAsset] 
		public GameObject MenuButtonsContainer;

		[LinkableUIAsset] 
		public TacticalContextualMenuDescriptionController DescriptionBox;

		[LinkableUIAsset] 
		public GameObject ActionBarAnchor;

		public SelectionInfo SelectionInfo;

		public ContextualMenuType MenuType { get; private set; }

		public bool IsContextualMenuVisible = true;

		public LocalizedTextBind InfoButtonLocalizedText;
		public LocalizedTextBind AttackButtonLocalizedText;

		public bool EnterFPSMode;

		/// <summary>
		/// When set, only abilities for which it returns true are listed.
		/// </summary>
		public Func<TacticalAbility, bool> AbilityFilter;

		public bool IsMoveMenuType => MenuType == ContextualMenuType.Move;

		/// <summary>
		/// Null when nothing is hovered, and also when the info button is hovered, since that item
		/// holds no ability.
		/// </summary>
		public TacticalAbility HoveredAbility
		{
			get
			{
				if (_hoveredItemIndex >= 0)
				{
					return _menuItems[_hoveredItemIndex].Ability;
				}

				return null;
			}
		}

		private UIObjectTracker _UIObjectTracker;
		private List<TacticalContextualMenuItem> _menuItems;

		/// <summary>
		/// -1 means no item is hovered; OnAbilityHover keeps this in step.
		/// </summary>
		private int _hoveredItemIndex = -1;
		/// <summary>
		/// Movement distance used for the hovered ability's AP estimate and enabled check; reset to
		/// 0 when the menu hides.
		/// </summary>
		private float _pathLength = 0;

		private void Awake()
		{
			_UIObjectTracker = this.GetComponent<UIObjectTracker>();
		}


		public void SetMenuItems(SelectionInfo selectionInfo, List<TacticalAbility> rawAbilities, bool isTargetValid, bool addInfoButton, float pathLength)
		{
			// On the first call, if selectionInfo.Actor is null, rawAbilities needs at least one
			// entry so its owner can reach the map's tracker controller.
			if (_menuItems == null)
			{
				InitMenuItems();
				InitUIObjectTracker(selectionInfo.Actor ?? rawAbilities[0].TacticalActorBase);
			}

			_pathLength = pathLength;

			foreach (TacticalContextualMenuItem item in _menuItems)
				item.gameObject.SetActive(false);

			IsContextualMenuVisible = true;

			MenuButtonsContainer.gameObject.SetActive(IsContextualMenuVisible);
			DescriptionBox.gameObject.SetActive(false);

			this.SelectionInfo = selectionInfo;

			EvaluateMenuType();
			SetWorldPosition(selectionInfo.ActionGridPos);

			var enabledAbilities = new List<TacticalAbility>();
			var disabledAbilities = new List<TacticalAbility>();

			IEnumerable<TacticalAbility> abilities = rawAbilities;
			if (AbilityFilter != null)
				abilities = rawAbilities.Where(a => AbilityFilter(a));

			foreach (TacticalAbility ability in abilities)
			{
				bool validityCheck = false;

				// These four types use the caller's check for the current target; every other
				// ability uses its own HasValidTargets.
				if (ability is MoveAbility || ability is ShootAbility || ability is BashAbility || ability is ReloadAbility)
					validityCheck = isTargetValid;
				else
					validityCheck = ability.HasValidTargets;

				if (validityCheck)
				{
					enabledAbilities.Add(ability);
				}
				else
				{
					disabledAbilities.Add(ability);
				}
			}

			// Example: a valid shot and a second ability without targets fill slot 0
			// (interactable) and slot 1 (greyed out); the info button, if requested, takes slot 2.
			enabledAbilities.AddRange(disabledAbilities);

			for (int i = 0; i < enabledAbilities.Count; ++i)
			{
				TacticalContextualMenuItem menuItem = _menuItems[i];
				menuItem.ItemText.text = enabledAbilities[i] is IAttackAbility ? AttackButtonLocalizedText.Localize() : enabledAbilities[i].TacticalAbilityDef.ViewElementDef.DisplayName1.Localize();
				menuItem.Ability = enabledAbilities[i];
				menuItem.InfoButton = false;
				menuItem.gameObject.SetActive(true);

				menuItem.Button.SetInteractable(disabledAbilities.IndexOf(enabledAbilities[i]) <= -1);
			}

			if (addInfoButton)
			{
				int infoButtonIndex = enabledAbilities.Count;

				TacticalContextualMenuItem menuItem = _menuItems[infoButtonIndex];
				menuItem.ItemText.text = InfoButtonLocalizedText.Localize();
				menuItem.Ability = null;
				menuItem.InfoButton = true;
				menuItem.gameObject.SetActive(true);
				menuItem.Button.SetInteractable(true);
			}

			// Hovering slot 0 also opens its description box.
			SetHoveredItem(0);
		}

		private void SetWorldPosition(Vector3 pos)
		{
			_UIObjectTracker.WorldPosition = pos;
		}

		public void HoverNextItem()
		{
			SetHoveredItem(_hoveredItemIndex + 1);
		}

		public void HoverPreviousItem()
		{
			SetHoveredItem(_hoveredItemIndex - 1);
		}

		private void SetHoveredItem(int targetIndex)
		{
			// Unhovering the old item resets _hoveredItemIndex to -1 before the new slot is
			// chosen.
			if (_hoveredItemIndex >= 0)
			{
				OnAbilityHover(false, _menuItems[_hoveredItemIndex]);
			}

			int activeItemCount = _menuItems.Count(item => item.gameObject.activeSelf);
			if (activeItemCount == 0)
			{
				return;
			}

			// Active items are filled from slot 0 without gaps, so clamping by their count lands
			// on a shown button. With 3 active items, moving next from 2 stays at 2, and from -1
			// it lands on 0.
			targetIndex = Mathf.Clamp(targetIndex, 0, activeItemCount - 1);

			OnAbilityHover(true, _menuItems[targetIndex]);
		}

		public void SetHoveredAbility(TacticalAbility ability)
		{
			int menuItemIndex = _menuItems.IndexOf(item => item.Ability == ability);
			if (menuItemIndex < 0)
			{
				menuItemIndex = 0; // failsafe - select first item, if the ability cannot be found
			}

			SetHoveredItem(menuItemIndex);
		}

		private void EvaluateMenuType()
		{
			if (SelectionInfo.Actor != null)
			{
				FactionRelation actorFactionRelation = SelectionInfo.Actor.RelationTo(SelectionInfo.Actor.TacticalLevel.View.ViewerFaction);
				// FactionRelation is tested as flags, so any relation that includes Friend counts
				// as friendly.
				if ((actorFactionRelation & FactionRelation.Friend) == FactionRelation.Friend)
				{
					MenuType = ContextualMenuType.FriendlyCharacter;
				}
				else
				{
					MenuType = ContextualMenuType.EnemyCharacter;
				}
			}
			else
			{
				MenuType = ContextualMenuType.Move;
			}
		}

		public void HideContextualMenu()
		{
			IsContextualMenuVisible = false;
			_pathLength = 0;

			if (_menuItems != null)
			{
				for (int i = 1; i < _menuItems.Count; ++i)
				{
					_menuItems[i].gameObject.SetActive(false);
				}
			}

			MenuButtonsContainer.gameObject.SetActive(false);
			DescriptionBox.gameObject.SetActive(false);
		}

		private void InitMenuItems()
		{
			_menuItems = new List<TacticalContextualMenuItem>();
			// Only direct children with a TacticalContextualMenuItem are taken, in hierarchy
			// order, which fixes slot indices. Handlers are attached once because this runs only
			// while _menuItems is null.
			foreach (object item in MenuButtonsContainer.transform)
			{
				var child = (Transform)item;
				var menuItem = child.GetComponent<TacticalContextualMenuItem>();
				if (menuItem != null)
				{
					_menuItems.Add(menuItem);
					menuItem.AbilitySelected += OnAbilitySelected;
					menuItem.AbilityHover += OnAbilityHover;
				}
			}
		}

		private void InitUIObjectTracker(TacticalActorBase actor)
		{
			actor.BaseMap.gameObject.GetComponent<UIObjectTrackersController>().AddTracker(_UIObjectTracker);
		}

		private void OnAbilitySelected(TacticalAbility ability)
		{
			ItemSelected?.Invoke(ability);
		}

		private void OnAbilityHover(bool isHovered, TacticalContextualMenuItem menuItem)
		{
			menuItem.Button.VisualHovered = isHovered;

			if (isHovered)
			{
				_hoveredItemIndex = _menuItems.IndexOf(menuItem);

				// Info and move items return before the box is opened, so it stays hidden after
				// the unhover that preceded this.
				if (menuItem.InfoButton)
				{
					return;
				}

				if (menuItem.Ability is MoveAbility)
				{
					return;
				}

				// Attack abilities and abilities with a description key always show text; disabled
				// items are forced to show one below.
				bool showDescriptionEvenIfDisabled = (menuItem.Ability is IAttackAbility) || !menuItem.Ability.TacticalAbilityDef.ViewElementDef.Description.LocalizationKey.IsNullOrEmpty();


				string reason = string.Empty;
				// A nonzero path counts as enabled even without valid targets. The cost adds the
				// path's share of the actor's maximum AP: 0.5 + 2 / 4 = 1.0. Disabled items show
				// 0.
				bool isEnabled = menuItem.Button.BaseButton.interactable && (_pathLength > 0 || menuItem.Ability.HasValidTargets);
				float apCost = isEnabled 
					? menuItem.Ability.FractActionPointCost + _pathLength / menuItem.Ability.TacticalActor.MaxActionPoints 
					: 0;

				if (!isEnabled)
				{
					showDescriptionEvenIfDisabled = true;
				}

				DescriptionBox.gameObject.SetActive(true);
				if (showDescriptionEvenIfDisabled)
				{
					if (isEnabled)
					{
						reason = menuItem.Ability.TacticalAbilityDef.ViewElementDef.Description.Localize();
					}
					else
					{
						// If a shot or bash would be enabled apart from lacking targets, the
						// message names line of sight or weapon range instead of the generic
						// disabled state.
						if (menuItem.Ability is ShootAbility && menuItem.Ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
						{
							reason = AbilityDisabledState.NoDirectLineToTarget.ToString();
						}
						else if (menuItem.Ability is BashAbility && menuItem.Ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
						{
							reason = AbilityDisabledState.OutOfWeaponAttackRange.ToString();
						}
						else
						{
							reason = menuItem.Ability.GetDisabledState().ToString();
						}
					}
				}
				DescriptionBox.SetDescription(reason, apCost, isEnabled);
			}
			else
			{
				DescriptionBox.gameObject.SetActive(false);
				_hoveredItemIndex = -1;
			}
		}
	}
}
