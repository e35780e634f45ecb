/*
 * Drives a geoscape bar of ability buttons, with a description panel and a confirm button. Awake
 * builds a fixed pool of buttons under the vehicle root. SetActions then binds the filtered repair
 * and scan abilities to the front of that pool and hides the rest. A first click on a button
 * selects its ability and fills the description; a second click on it, a gamepad pick or the
 * confirm button raises ActionConfirmed. Gamepad scrolling moves a hover index over the shown
 * buttons, and SelectedAbility, that index and the scrolling flag together decide how hover and
 * clicks behave.
 */
using Base;
using Base.Defs;
using Base.Entities.Abilities;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities.Abilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
	public class UIModuleActionsBar : UIModuleBehavior
	{
		/// <summary>
		/// Raised with the chosen ability from the confirm button, a repeated click on the selected
		/// button, or a gamepad pick.
		/// </summary>
		public event Action<GeoAbility> ActionConfirmed;

		public event Action HelpButtonPressed;

		/// <summary>
		/// While true, a button click confirms its ability at once instead of only selecting it.
		/// </summary>
		public bool GamepadAbilityScrolling;

		[Header("Linkable objects")]
		[LinkableUIAsset]
		public GameObject ActionButtonPrefab;

		[LinkableUIAsset]
		public GameObject VehicleActionsBarRoot;

		/// <summary>
		/// Number of buttons Awake creates; SetActions can show at most this many abilities.
		/// </summary>
		[LinkableUIAsset]
		public int AbilitiesBarMaxElemets;

		[LinkableUIAsset]
		public GameObject DescriptionPanel;

		[LinkableUIAsset]
		public PhoenixGeneralButton ConfirmationButton;

		[LinkableUIAsset]
		public Text ConfirmationAbilityText;

		[LinkableUIAsset]
		public Text AbilityText;

		[LinkableUIAsset]
		public Text AbilityErrorText;

		[LinkableUIAsset]
		public Text FoodCostValue;

		[LinkableUIAsset]
		public Text MaterialsCostValue;

		[LinkableUIAsset]
		public Text TechCostValue;

		[LinkableUIAsset]
		public Button HelpScreenButton;

		/// <summary>
		/// Ability picked by the first click; it draws its button as pressed and makes a second
		/// click on the same button confirm.
		/// </summary>
		public GeoAbility SelectedAbility;

		private List<AbilityButtonController> _vehicleActionsBar;

		private List<AbilityButtonController> _baseActionsBar;

		/// <summary>
		/// Index into _vehicleActionsBar of the button the gamepad is hovering; it is reset to 0
		/// when scrolling ends.
		/// </summary>
		private int _selectedActionButtonIndex;

		/// <summary>
		/// Optional predicate that SetActions applies before the bar's own repair/scan type filter;
		/// null lets every ability through.
		/// </summary>
		public Func<GeoAbility, bool> AbilityFilter;

		/// <summary>
		/// The button bound to this ability gets its Highlight object switched on during
		/// UpdateActionButton.
		/// </summary>
		public GeoAbility HighlightAbility;

		private void Awake()
		{
			_vehicleActionsBar = new List<AbilityButtonController>();
			_baseActionsBar = new List<AbilityButtonController>();
			// Removes any button instances already under the root before the pool is created, so
			// the pool holds exactly AbilitiesBarMaxElemets buttons.
			CleanActionsBar();
			AddActionButtons(AbilitiesBarMaxElemets, _vehicleActionsBar, VehicleActionsBarRoot);
			// The confirm button raises ActionConfirmed with whatever SelectedAbility is at click
			// time, which may be null if nothing is selected.
			ConfirmationButton.GetComponent<PhoenixGeneralButton>().BaseButton.onClick.AddListener(delegate
			{
				if (this.ActionConfirmed != null)
				{
					this.ActionConfirmed(this.SelectedAbility);
				}
			});
			HelpScreenButton.onClick.AddListener(delegate
			{
				if (this.HelpButtonPressed != null)
				{
					this.HelpButtonPressed();
				}
			});
		}

		private void OnConfirmationButtonPointerClicked()
		{
			// Same behaviour as the confirm listener added in Awake.
			if (this.ActionConfirmed != null)
			{
				this.ActionConfirmed(SelectedAbility);
			}
		}

		public void CleanActionsBar()
		{
			// Unity defers Destroy to the end of the frame, so removing children while iterating
			// the transform does not break the loop.
			foreach (Transform child in VehicleActionsBarRoot.transform)
			{
				if (child.GetComponent<AbilityButtonController>() != null)
				{
					UnityEngine.Object.Destroy(child.gameObject);
				}
			}
			DescriptionPanel.SetActive(false);
			ConfirmationButton.gameObject.SetActive(false);
		}

		public void ClearAbilitySelection()
		{
			ExitGamepadScrollingState();
			DescriptionPanel.SetActive(false);
			ConfirmationButton.gameObject.SetActive(false);
			// SelectedAbility is cleared before the buttons are refreshed; otherwise
			// UpdateActionButton would still draw the old button as pressed.
			if (SelectedAbility != null)
			{
				GeoAbility oldAbility = SelectedAbility;
				SelectedAbility.OnDeselect();
				SelectedAbility = null;
				foreach (AbilityButtonController button in _vehicleActionsBar)
				{
					if (button.Ability == oldAbility)
					{
						UpdateActionButton(button, oldAbility);
					}
				}
				foreach (AbilityButtonController button in _baseActionsBar)
				{
					if (button.Ability == oldAbility)
					{
						UpdateActionButton(button, oldAbility);
					}
				}
			}
		}

		public void AddActionButtons(int actionsButtonMax, List<AbilityButtonController> collection, GameObject parentRoot)
		{
			for (int i = 0; i < actionsButtonMax; i++)
			{
				// Each button is subscribed to the hover handler so that hovering fills the
				// description panel.
				AbilityButtonController abilityButton = UnityEngine.Object.Instantiate(ActionButtonPrefab, parentRoot.transform).GetComponent<AbilityButtonController>();
				abilityButton.EnterGeoAbilityButton();
				abilityButton.OnAbilityButtonHover += OnAbilityButtonHoverHandler;
				collection.Add(abilityButton);
			}
		}

		public void SetActions(IEnumerable<GeoAbility> actions)
		{
			IEnumerable<GeoAbility> filteredActions = (AbilityFilter == null) ? actions : actions.Where((GeoAbility ability) => AbilityFilter(ability));
			SetActionsBar(filteredActions, _vehicleActionsBar);
		}

		private void SetActionsBar(IEnumerable<GeoAbility> actions, List<AbilityButtonController> actionsCollection)
		{
			// Only EmergencyRepairAbility and ScanAbility are ever shown. With 6 buttons and 2
			// such abilities, buttons 0 and 1 are shown and bound, and buttons 2 to 5 are hidden.
			List<GeoAbility> shownActions = actions.Where((GeoAbility a) => a is EmergencyRepairAbility || a is ScanAbility).ToList();
			int i = 0;
			for (int shownCount = Math.Min(actionsCollection.Count, shownActions.Count()); i < shownCount; i++)
			{
				AbilityButtonController abilityButtonController = actionsCollection[i];
				abilityButtonController.gameObject.SetActive(true);
				UpdateActionButton(abilityButtonController, shownActions[i]);
			}
			// Hidden buttons keep their previous Ability, so the scroll code checks activeSelf as
			// well as the Ability.
			for (; i < actionsCollection.Count; i++)
			{
				actionsCollection[i].gameObject.SetActive(false);
			}
		}

		public void HoverFirstAvailableAction()
		{
			// Falls back to button 0 when no button holds an active ability.
			_selectedActionButtonIndex = 0;
			foreach (AbilityButtonController button in _vehicleActionsBar)
			{
				if (button.Ability != null && button.IsAbilityActive)
				{
					button.OnPointerHover(true);
					_selectedActionButtonIndex = _vehicleActionsBar.IndexOf(button);
					return;
				}
			}
			_vehicleActionsBar[_selectedActionButtonIndex].OnPointerHover(true);
		}

		public void HoverNextAction()
		{
			ScrollThroughActions(increment: true);
		}

		public void HoverPreviousAction()
		{
			ScrollThroughActions(increment: false);
		}

		public void TriggerGamepadSelection()
		{
			// The click runs OnAbilitySelected while GamepadAbilityScrolling is still true, so it
			// confirms rather than selects. Leaving the scrolling state first would turn the pick
			// into a plain selection.
			_vehicleActionsBar[_selectedActionButtonIndex].Button.BaseButton.onClick?.Invoke();
			ExitGamepadScrollingState();
		}

		public void TriggerGamepadScrollingState()
		{
			// The same gamepad input both starts and ends scrolling.
			GamepadAbilityScrolling = !GamepadAbilityScrolling;
			if (GamepadAbilityScrolling)
			{
				HoverFirstAvailableAction();
			}
			else
			{
				ExitGamepadScrollingState();
			}
		}

		private void ExitGamepadScrollingState()
		{
			// Un-hovers the current button before the index is reset, or that button would stay
			// drawn as hovered.
			_vehicleActionsBar[_selectedActionButtonIndex].OnPointerHover(false);
			_selectedActionButtonIndex = 0;
			GamepadAbilityScrolling = false;
			ConfirmationButton.gameObject.SetActive(false);
		}

		private void ScrollThroughActions(bool increment)
		{
			// Un-hovers the old button; the search then steps the index with Global.IncRotate or
			// Global.DecRotate over the bar's count.
			_vehicleActionsBar[_selectedActionButtonIndex].OnPointerHover(false);
			AbilityButtonController abilityButtonController = null;
			// Loops until a shown button with an ability is found. If no shown button has an Ability
			// this never ends, so callers must fill the bar before scrolling.
			while (abilityButtonController == null)
			{
				if (increment)
				{
					_selectedActionButtonIndex = Global.IncRotate(_selectedActionButtonIndex, _vehicleActionsBar.Count);
				}
				else
				{
					_selectedActionButtonIndex = Global.DecRotate(_selectedActionButtonIndex, _vehicleActionsBar.Count);
				}
				if (_vehicleActionsBar[_selectedActionButtonIndex].Ability != null && _vehicleActionsBar[_selectedActionButtonIndex].gameObject.activeSelf)
				{
					abilityButtonController = _vehicleActionsBar[_selectedActionButtonIndex];
				}
			}
			abilityButtonController.OnPointerHover(true);
		}

		private void UpdateActionButton(AbilityButtonController actionButton, GeoAbility ability)
		{
			bool areActive = false;
			// The button is drawn pressed only when its ability is the current selection, and
			// drawn active when IsEnabled(null) is true.
			bool isAbilityPressed = ability == SelectedAbility;
			if (ability.IsEnabled(null))
			{
				areActive = true;
			}
			actionButton.IsPressedButton = isAbilityPressed;
			actionButton.Ability = ability;
			actionButton.SetButton(ability.GeoscapeAbilityDef.ViewElementDef.SmallIcon, areActive);
			// Unity's RemoveAllListeners drops only listeners added at runtime. Each rebind
			// therefore leaves one click handler, tied to the button's current ability, instead of
			// stacking handlers from earlier SetActions calls.
			actionButton.Button.BaseButton.onClick.RemoveAllListeners();
			actionButton.Button.BaseButton.onClick.AddListener(delegate
			{
				OnAbilitySelected(ability);
			});
			if (actionButton.Highlight != null)
			{
				if (HighlightAbility == ability)
				{
					actionButton.Highlight.SetActive(true);
				}
				else
				{
					actionButton.Highlight.SetActive(false);
				}
			}
		}

		private void UpdateAbilityInformation(GeoAbility geoAbility)
		{
			AbilityText.text = geoAbility.GeoscapeAbilityDef.ViewElementDef.Description.Localize();
			ConfirmationAbilityText.text = geoAbility.GeoscapeAbilityDef.ViewElementDef.DisplayName1.Localize();
			ResourcePack resourceCost = geoAbility.GetResourceCost();
			// Supplies, materials and tech costs are each looked up by type in the cost pack and
			// shown rounded.
			ResourceUnit suppliesCost = resourceCost.Values.Find((ResourceUnit r) => r.Type == ResourceType.Supplies);
			ResourceUnit materialsCost = resourceCost.Values.Find((ResourceUnit r) => r.Type == ResourceType.Materials);
			ResourceUnit techCost = resourceCost.Values.Find((ResourceUnit r) => r.Type == ResourceType.Tech);
			FoodCostValue.text = suppliesCost.RoundedValue.ToString();
			MaterialsCostValue.text = materialsCost.RoundedValue.ToString();
			TechCostValue.text = techCost.RoundedValue.ToString();
			// Any state other than NotDisabled swaps the description for the enum name as error
			// text and makes the confirm button non-interactable.
			AbilityDisabledState disabledState = geoAbility.GetDisabledState();
			if (disabledState == AbilityDisabledState.NotDisabled)
			{
				AbilityText.gameObject.SetActive(true);
				AbilityErrorText.gameObject.SetActive(false);
				ConfirmationButton.SetInteractable(true);
			}
			else
			{
				AbilityErrorText.gameObject.SetActive(true);
				AbilityText.gameObject.SetActive(false);
				ConfirmationButton.SetInteractable(false);
				AbilityErrorText.text = disabledState.ToString();
			}
			ConfirmationButton.ResetButtonAnimations();
		}

		private void OnAbilityButtonHoverHandler(Ability ability, bool isHovered)
		{
			// While an ability is selected, hovering other buttons does not overwrite its
			// description.
			if (SelectedAbility != null)
			{
				return;
			}
			_ = (GeoAbility)ability;
			if (SelectedAbility == null || GamepadAbilityScrolling)
			{
				// The panel and confirm button are shown while a button is hovered and hidden when
				// the pointer leaves.
				DescriptionPanel.SetActive(isHovered);
				ConfirmationButton.gameObject.SetActive(isHovered);
			}
			UpdateAbilityInformation((GeoAbility)ability);
		}

		private void OnAbilitySelected(GeoAbility ability)
		{
			// A gamepad pick, or a click on the ability that is already selected, confirms it
			// without changing the selection.
			if (GamepadAbilityScrolling || SelectedAbility == ability)
			{
				ActionConfirmed?.Invoke(ability);
				return;
			}
			// The old ability is deselected and the selection is cleared before the first refresh,
			// so no visible button is redrawn as pressed. Union skips a button that appears in
			// both lists.
			SelectedAbility?.OnDeselect();
			SelectedAbility = null;
			IEnumerable<AbilityButtonController> allButtons = _vehicleActionsBar.Union(_baseActionsBar);
			foreach (AbilityButtonController button in allButtons)
			{
				if (button.gameObject.activeInHierarchy)
				{
					UpdateActionButton(button, (GeoAbility)button.Ability);
				}
			}
			// Only after the new ability is stored does the second pass redraw its button as
			// pressed and load its details, and only then is OnSelect called.
			SelectedAbility = ability;
			foreach (AbilityButtonController button in allButtons)
			{
				if (button.gameObject.activeInHierarchy && button.Ability == SelectedAbility)
				{
					UpdateAbilityInformation(SelectedAbility);
					UpdateActionButton(button, SelectedAbility);
				}
			}
			SelectedAbility.OnSelect();
		}

		public void OnValidate()
		{
			// Unity calls OnValidate in the editor when serialized values change; here it runs the
			// base ValidateObject check.
			ValidateObject();
		}
	}
}
