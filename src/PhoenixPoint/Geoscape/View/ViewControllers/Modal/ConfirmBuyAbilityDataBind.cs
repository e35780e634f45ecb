/*
 * Fills a confirmation modal for buying an ability slot. When the modal shows, it reads a Data
 * struct from the modal and writes four things into its UI elements: the slot's cost from
 * GetAbilitySlotCost, its large icon, its localized name and its interpolated description. A
 * _shown flag makes repeated show calls do nothing until the hide handler clears it.
 */
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal;

[RequireComponent(typeof(UIModal))]
public class ConfirmBuyAbilityDataBind : MonoBehaviour, IModalHandler
{
	/// <summary>
	/// Payload the modal must carry; the cast on show fails if the modal data is any other type.
	/// </summary>
	public struct Data
	{
		public CharacterProgression Progression;

		public AbilityTrackSlot AbilitySlot;
	}

	public Text SPCostText;

	public Text AbilityNameText;

	public Text AbilitiyDescriptionText;

	public Image AbilityImage;

	private bool _shown;

	private UIModal _modal;

	public void ModalShowHandler(UIModal modal)
	{
		if (_shown)
		{
			return;
		}
		_shown = true;
		// The hide handler is subscribed only on the first show, so later shows do not add
		// duplicate subscriptions.
		if (_modal == null)
		{
			_modal = modal;
			_modal.OnModalHide += ModalHideHandler;
		}
		Data data = (Data)modal.Data;
		SPCostText.text = data.Progression.GetAbilitySlotCost(data.AbilitySlot).ToString();
		AbilityImage.sprite = data.AbilitySlot.Ability.ViewElementDef.LargeIcon;
		AbilityNameText.text = data.AbilitySlot.Ability.ViewElementDef.DisplayName1.Localize();
		AbilitiyDescriptionText.text = data.AbilitySlot.Ability.ViewElementDef.GetInterpolatedDescription(data.AbilitySlot.Ability);
	}

	public void ModalHideHandler()
	{
		_shown = false;
	}
}
