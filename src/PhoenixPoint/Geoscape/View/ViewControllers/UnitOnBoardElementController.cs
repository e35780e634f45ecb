/*
 * Slot in a list of units. SetUsed, SetEmpty and SetBlocked switch its parts on and off, and
 * clicks on the slot or its info button raise SlotClicked or SlotCharacterInfoClicked with
 * CharIndex. CharIndex is -1 for an empty slot, so a click on one sends -1.
 */
using System;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
	public class UnitOnBoardElementController : MonoBehaviour
    {
		public Action<int> SlotClicked;

		public Action<int> SlotCharacterInfoClicked;

		public ActorClassIconElement UnitIcon;

		public Text UnitLevel;

		public UITooltipText TooltipText;

		public Button Button;

		public GameObject LockedLine;

		public GameObject LockedDot;

		public GameObject LevelUpIndicator;

		public PhoenixGeneralButton CharInfoButton;

		public Slider HealthSlider;

		public Slider StaminaSlider;

		public int CharIndex = -1;

		/// <summary>
		/// True whenever the unit icon is hidden, which both SetEmpty and SetBlocked do.
		/// </summary>
		public bool Blocked
		{
			get
			{
				return !UnitIcon.gameObject.activeSelf;
			}
		}

		private void Awake()
		{
			Button.onClick.AddListener(OnSlotClicked);
			CharInfoButton.PointerClicked += OnCharInfoButtonClicked;
		}

		public void SetEmpty()
		{
			UnitIcon.gameObject.SetActive(false);
			CharIndex = -1;
			HealthSlider.gameObject.SetActive(false);
			StaminaSlider.gameObject.SetActive(false);
			LockedDot.gameObject.SetActive(false);
			LockedLine.gameObject.SetActive(false);
			LevelUpIndicator.gameObject.SetActive(false);
			CharInfoButton.gameObject.SetActive(false);
		}

		/// <summary>
		/// Shows the icon and the character info button and stores the index; bars, lock marks and
		/// the level-up indicator are left as they were.
		/// </summary>
		public void SetUsed(int charIndex)
		{
			UnitIcon.gameObject.SetActive(true);
			CharInfoButton.gameObject.SetActive(true);
			CharIndex = charIndex;
		}

		/// <summary>
		/// Unlike SetEmpty, keeps CharIndex and leaves the bars, lock marks and level-up indicator
		/// as they are.
		/// </summary>
		public void SetBlocked()
		{
			UnitIcon.gameObject.SetActive(false);
			CharInfoButton.gameObject.SetActive(false);
        }

		private void OnSlotClicked()
		{
			if (SlotClicked != null)
			{
				SlotClicked(CharIndex);
			}
		}

		private void OnCharInfoButtonClicked()
		{
			if (SlotCharacterInfoClicked != null)
			{
				SlotCharacterInfoClicked(CharIndex);
			}
		}
	}
}
