/*
 * Drives the tactical panel that shows a chosen ability's name, description, action and will point
 * costs, and a confirm button that is either enabled or greyed out with an error message.
 * SetAbility resets the panel and fills it in. SetButtonState then decides whether the confirm
 * button is interactable, whether error text replaces the description, and whether the alternate
 * button appears. An override disabled state takes precedence over the ability's own state. It
 * persists across SetAbility calls until SetOverrideState clears it. Clicks on the two buttons are
 * passed on as the OnAbilityConfirmed and OnAlternateAbility events.
 */
using System;
using System.Linq;
using Base.Localization;
using Base.UI;
using Base.Utils;
using I2.Loc;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewModules
{
	public class UIModuleAbilityConfirmationButton : UIModuleBehavior
	{
		[LinkableUIAsset]
		public GameObject DescriptionPanel;

		[LinkableUIAsset]
		public Text AbilityDescriptionText;

		[LinkableUIAsset]
		public Text AbilityErrorText;

		[LinkableUIAsset]
		public PhoenixGeneralButton ConfirmationAbilityButton;

		[LinkableUIAsset]
		public PhoenixGeneralButton AlternateAbilityButton;

		[LinkableUIAsset]
		public Text AlternativeText;

		[LinkableUIAsset]
		public Text ShootingText;

		[LinkableUIAsset]
		public Text ApValue;

		[LinkableUIAsset]
		public Text WpValue;

		[LinkableUIAsset]
		public Image GamepadHotkeyImage;

		[LinkableUIAsset]
		public Sprite GeneralConfirmGamepadIcon;

		[LinkableUIAsset]
		public Sprite ShootConfirmGamepadIcon;

		[Header("Translation keys")]
		public LocalizedTextBind ActionCostTextKey;

		public LocalizedTextBind WillPointsTextKey;

		public LocalizedTextBind ArmorShredChanceTextKey;

		/// <summary>
		/// Ability last passed to SetAbility. SetOverrideState and the error branch of
		/// SetButtonState read it, so SetAbility must run before either of them.
		/// </summary>
		private TacticalAbility _ability;

		private AbilityDisabledState _overrideDisabled = AbilityDisabledState.NotDisabled;

		public event Action OnAbilityConfirmed;

		public event Action OnAlternateAbility;

		public void Awake()
		{
			ConfirmationAbilityButton.PointerClicked += OnConfirmationAbilityButtonPointerClicked;
			AlternateAbilityButton.PointerClicked += OnAlternativeAbilityButtonPointerClicked;
		}

		/// <summary>
		/// Hides the description, error text and both buttons, and makes both buttons interactable
		/// again, so state from a previous ability does not carry over. Callers then show what they
		/// need.
		/// </summary>
		public void ResetAbilityInfoPanel()
		{
			DescriptionPanel.gameObject.SetActive(value: true);
			AbilityDescriptionText.gameObject.SetActive(value: false);
			AbilityErrorText.gameObject.SetActive(value: false);
			ConfirmationAbilityButton.gameObject.SetActive(value: false);
			AlternateAbilityButton.gameObject.SetActive(value: false);
			ConfirmationAbilityButton.SetInteractable(isInteractable: true);
			AlternateAbilityButton.SetInteractable(isInteractable: true);
		}

		public void ShowModule()
		{
			base.gameObject.SetActive(value: true);
		}

		public void HideModule()
		{
			// Unity's overloaded equality treats a destroyed object as null, so this skips the
			// call once the module has been destroyed.
			if (base.gameObject != null)
			{
				base.gameObject.SetActive(value: false);
			}
		}

		/// <summary>
		/// Order matters: the panel is reset first, then the override state, then the ability's own
		/// disabled state, which applies only when no override is set.
		/// </summary>
		public void SetAbility(TacticalAbility ability, bool visibleDescription = true, bool visibleConfirmationButton = true, bool visibleAltButton = false)
		{
			ShowModule();
			ResetAbilityInfoPanel();
			_ability = ability;
			string abilityName = _ability.TacticalAbilityDef.ViewElementDef.DisplayName1.Localize();
			ShootingText.text = abilityName;
			AbilityDescriptionText.text = _ability.TacticalAbilityDef.ViewElementDef.GetInterpolatedDescription(_ability);
			AbilityDescriptionText.gameObject.SetActive(visibleDescription);
			// The alternative label stands in for the confirm button, so it shows exactly when the
			// button is hidden.
			AlternativeText.gameObject.SetActive(!visibleConfirmationButton);
			if (visibleConfirmationButton)
			{
				if (_overrideDisabled != AbilityDisabledState.NotDisabled)
				{
					SetButtonState(_overrideDisabled, visibleAltButton);
				}
			}
			else
			{
				ConfirmationAbilityButton.gameObject.SetActive(value: false);
				AlternateAbilityButton.gameObject.SetActive(value: false);
				AlternativeText.text = abilityName;
			}
			// Shoot abilities with a first-person camera ignore the no-valid-targets state, and
			// end turn ignores the off-map state, so those states do not disable their buttons.
			IgnoredAbilityDisabledStatesFilter filter = null;
			ShootAbility shootAbility = _ability as ShootAbility;
			if (shootAbility != null && shootAbility.ShootAbilityDef.CanUseFirstPersonCam)
			{
				filter = IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter;
				GamepadHotkeyImage.sprite = ShootConfirmGamepadIcon;
			}
			else
			{
				GamepadHotkeyImage.sprite = GeneralConfirmGamepadIcon;
			}
			if (_ability is EndTurnAbility)
			{
				filter = IgnoredAbilityDisabledStatesFilter.IgnoreOffMapFilter;
			}
			SetButtonState((_overrideDisabled != AbilityDisabledState.NotDisabled) ? _overrideDisabled : _ability.GetDisabledState(filter), visibleAltButton);
			// SetButtonState always activates the confirm button, so this line hides it again when
			// visibleConfirmationButton is false.
			ConfirmationAbilityButton.gameObject.SetActive(visibleConfirmationButton);
		}

		public void SetButtonText(string text)
		{
			ShootingText.text = text;
			AlternativeText.text = text;
		}

		/// <summary>
		/// Fills the AP and WP labels. float.NegativeInfinity means there is no override cost; any
		/// other overrideCost is read as an AP amount and shown as its share of the actor's
		/// maximum.
		/// </summary>
		public void SetDescriptionApAndWpValues(TacticalAbility ability, float overrideCost = float.NegativeInfinity)
		{
			bool showCost = true;
			string apText = LocalizationManager.GetTranslation(ActionCostTextKey.LocalizationKey);
			// End turn and enter vehicle abilities that end the turn and lack the overwatch trait
			// show a cost of 0, and the cost calculation below is skipped.
			if (ability.TacticalAbilityDef.EndsTurn && !ability.TraitsToApply.Contains("overwatch") && (ability is EndTurnAbility || ability is EnterVehicleAbility))
			{
				apText = LocalizationsTools.LocalizeWithParams(ActionCostTextKey.LocalizationKey, "0");
				showCost = false;
			}
			if (showCost)
			{
				if (ability.UsesActionPoints && ability.FractActionPointCost > 0f || overrideCost != float.NegativeInfinity)
				{
					float apRatio;
					float costPercent;
					if (overrideCost == float.NegativeInfinity)
					{
						apRatio = ability.FractActionPointCost;
						costPercent = apRatio * 100f;
					}
					else
					{
						// With an override the cost is a share of max AP. For example, max 8 and
						// cost 4 give apRatio 2 and costPercent 50.
						apRatio = ability.TacticalActor.MaxActionPoints / overrideCost;
						costPercent = 100f / apRatio;
					}
					// Shown in quarters of the bar: 50 percent becomes 2 and 100 percent becomes
					// 4. Zero overrideCost gives an infinite apRatio, so costPercent is 0.
					float costQuarters = Mathf.RoundToInt(costPercent / 25f);
					apText = LocalizationsTools.LocalizeWithParams(ActionCostTextKey.LocalizationKey, costQuarters.ToString());
				}
				else if (!ability.UsesActionPoints || ability.PredictionActionPointCost == 0f)
				{
					apText = LocalizationsTools.LocalizeWithParams(ActionCostTextKey.LocalizationKey, "0");
				}
			}
			ApValue.text = apText;
			// Will point cost is shown as its raw value, with 0 for zero or negative costs.
			if (ability.WillPointCost > 0f)
			{
				WpValue.text = LocalizationsTools.LocalizeWithParams(WillPointsTextKey.LocalizationKey, ability.WillPointCost.ToString());
			}
			else
			{
				WpValue.text = LocalizationsTools.LocalizeWithParams(WillPointsTextKey.LocalizationKey, "0");
			}
		}

		/// <summary>
		/// Sets or clears the override. Clearing recomputes the state from _ability, so SetAbility
		/// must have run first. Unlike SetAbility, this path applies the no-valid-targets exemption
		/// to every shoot ability and applies no off-map exemption for end turn.
		/// </summary>
		public void SetOverrideState(AbilityDisabledState disableState, bool hasAltButton)
		{
			_overrideDisabled = disableState;
			if (_overrideDisabled != AbilityDisabledState.NotDisabled)
			{
				SetButtonState(_overrideDisabled, hasAltButton);
				return;
			}
			IgnoredAbilityDisabledStatesFilter filter = null;
			if (_ability is ShootAbility)
			{
				filter = IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter;
			}
			SetButtonState(_ability.GetDisabledState(filter), hasAltButton);
		}

		/// <summary>
		/// Raises OnAbilityConfirmed if there is a subscriber; with no subscribers a click does
		/// nothing.
		/// </summary>
		private void OnConfirmationAbilityButtonPointerClicked()
		{
			if (this.OnAbilityConfirmed != null)
			{
				this.OnAbilityConfirmed();
			}
		}

		private void OnAlternativeAbilityButtonPointerClicked()
		{
			if (this.OnAlternateAbility != null)
			{
				this.OnAlternateAbility();
			}
		}

		/// <summary>
		/// Makes the confirm button visible in both branches. A disabled state greys the button
		/// out, shows the state's name parsed against _ability as the error text, and hides the
		/// description. The alternate button shows only when requested and when no error is
		/// showing.
		/// </summary>
		private void SetButtonState(AbilityDisabledState disableState, bool hasAltButton)
		{
			if (AbilityDisabledState.NotDisabled == disableState)
			{
				ConfirmationAbilityButton.SetInteractable(isInteractable: true);
				ConfirmationAbilityButton.gameObject.SetActive(value: true);
				AbilityErrorText.gameObject.SetActive(value: false);
			}
			else
			{
				ConfirmationAbilityButton.gameObject.SetActive(value: true);
				ConfirmationAbilityButton.SetInteractable(isInteractable: false);
				AbilityErrorText.gameObject.SetActive(value: true);
				AbilityErrorText.text = InterpolatableParser.Parse(_ability, disableState.ToString());
				AbilityDescriptionText.gameObject.SetActive(value: false);
			}
			AlternateAbilityButton.gameObject.SetActive(hasAltButton && !AbilityErrorText.IsActive());
			ConfirmationAbilityButton.ResetButtonAnimations();
			AlternateAbilityButton.ResetButtonAnimations();
		}
	}
}
