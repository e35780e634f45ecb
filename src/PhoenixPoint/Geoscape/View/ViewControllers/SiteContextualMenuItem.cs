/*
 * Button for one site ability. A click raises AbilitySelected with the ability stored in Ability,
 * and hover changes raise AbilityHover with the hover state and this item.
 */
using System;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities.Abilities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
	public class SiteContextualMenuItem : MonoBehaviour
    {
		public Action<GeoAbility> AbilitySelected;
		public Action<bool, SiteContextualMenuItem> AbilityHover;
		public PhoenixGeneralButton Button;
		public Text ItemText;
		public GeoAbility Ability;

		private void Awake()
		{
			Button.BaseButton.onClick.AddListener(OnAbilityClicked);
			// Passing this item tells the listener which entry the hover state belongs to.
			Button.PointerHoverUnfiltered += OnAbilityButtonHovered;
		}

		private void OnAbilityClicked()
		{
			if (AbilitySelected != null)
			{
				AbilitySelected(Ability);
			}
		}

		private void OnAbilityButtonHovered(bool isHover)
		{
			if (AbilityHover != null)
			{
				AbilityHover(isHover, this);
			}
		}
	}
}
