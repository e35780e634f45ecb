/*
 * Drives one weapon button. SetWeapon shows either the selected or the unselected variant and
 * wires its click to raise OnWeaponSelected with that weapon. It also fills in the icon, hotkey,
 * charge count and disabled marker. Reset detaches every subscriber from the event.
 */
using System;
using PhoenixPoint.Tactical.Entities.Weapons;
using Base.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
	public class WeaponButtonController : MonoBehaviour
	{
		[Bind]
		private Button _weaponButtonNotSelected;

		[Bind]
		private Button _weaponButtonSelected;

		[Bind]
		private Text _hotkeyText;

		[Bind]
		private GameObject _countGroup;

		[Bind]
		private Text _countValue;

		[Bind]
		private GameObject _disabledIcon;

		public event Action<Weapon> OnWeaponSelected;

		public void Awake()
		{
			Binder.BindFields(this);
		}

		/// <summary>
		/// Both variants' listeners are cleared before one is added, so repeated calls never stack
		/// click handlers; the lambda captures this call's weapon.
		/// </summary>
		public void SetWeapon(Weapon weapon, int ordinal, bool selected)
		{
			_weaponButtonNotSelected.gameObject.SetActive(!selected);
			_weaponButtonNotSelected.onClick.RemoveAllListeners();
			_weaponButtonSelected.gameObject.SetActive(selected);
			_weaponButtonSelected.onClick.RemoveAllListeners();
			var button = selected ? _weaponButtonSelected : _weaponButtonNotSelected;
			button.onClick.AddListener(() => { this.OnWeaponSelected?.Invoke(weapon); });
			button.GetComponent<Image>().sprite = weapon.WeaponDef.ViewElementDef?.LargeIcon;

			// The ordinal is zero-based, so an ordinal of 0 shows "ctrl + 1".
			_hotkeyText.text = "ctrl + " + (ordinal + 1);
			_countGroup.SetActive(!weapon.InfiniteCharges);
			_countValue.text = "x" + weapon.CommonItemData.CurrentCharges;
			_disabledIcon.SetActive(!weapon.IsUsable);
		}

		public void Reset()
		{
			if (OnWeaponSelected != null)
			{
				// Each delegate in the invocation list is unsubscribed one at a time, which leaves
				// the event null.
				foreach (var del in OnWeaponSelected.GetInvocationList())
				{
					OnWeaponSelected -= (Action<Weapon>)del;
				}
			}
		}
	}
}
