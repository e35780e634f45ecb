/*
 * A contextual-menu entry for one ability that forwards clicks as AbilitySelected with its
 * Ability, and forwards hover changes as AbilityHover with itself attached. Either callback may be
 * unset, and then the event is simply dropped.
 */
using System;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
	public class TacticalContextualMenuItem : MonoBehaviour
	{
		public Action<TacticalAbility> AbilitySelected;

		public Action<bool, TacticalContextualMenuItem> AbilityHover; // hover & associated btn

		[Base.UI.LinkableUIAsset]
		public PhoenixGeneralButton Button;

		[Base.UI.LinkableUIAsset]
		public Text ItemText;

		public TacticalAbility Ability;

		public bool InfoButton;

		/// <summary>
		/// Both handlers are subscribed once in Awake and never removed here.
		/// </summary>
		private void Awake()
		{
			Button.BaseButton.onClick.AddListener(OnAbilityClicked);
			Button.PointerHoverUnfiltered += OnAbilityButtonHovered;
		}

		private void OnAbilityClicked()
		{
			AbilitySelected?.Invoke(Ability);
		}

		private void OnAbilityButtonHovered(bool isHover)
		{
			AbilityHover?.Invoke(isHover, this);
		}
	}
}
