/*
 * Shows an actor's equipment on a fixed pool of weapon buttons and forwards any button's weapon
 * click through one event. SetCharacterWeapons fills buttons in equipment order, marks the
 * currently selected weapon and hides unused buttons. Reset removes every subscriber of the event
 * and resets every button.
 */
using System;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.View.ViewControllers;

namespace PhoenixPoint.Tactical.View.ViewModules
{
	public class UIModuleSelectedEquipment : UIModuleBehavior
	{
		[Bind(Name = "Equipment_Buttons")]
		private WeaponButtonController[] _weaponButtons;

		public void Awake()
		{
			Binder.BindFields(this);
		}

		public event Action<Weapon> OnWeaponSelected;

		public void SetCharacterWeapons(TacticalActor actor)
		{
			EquipmentComponent equipmentComponent = actor.Equipments;
			// Only as many buttons as both arrays allow are filled: with 4 buttons and 6 items,
			// items 4 and 5 get no button; with 2 items, buttons 2 and 3 are hidden by the second
			// loop.
			int shownCount = Math.Min(this._weaponButtons.Length, equipmentComponent.Equipments.Count);
			int i = 0;
			while (i < shownCount)
			{
				// Every equipment item in the shown range must be a Weapon, or this cast throws.
				Weapon weapon = (Weapon)equipmentComponent.Equipments[i];
				WeaponButtonController weaponButtonController = this._weaponButtons[i];
				weaponButtonController.Reset();
				weaponButtonController.SetWeapon(weapon, i, weapon == equipmentComponent.SelectedWeapon);
				weaponButtonController.gameObject.SetActive(true);
				// The handler reads this module's event when the click happens, so subscribers
				// added after this call still receive it.
				weaponButtonController.OnWeaponSelected += delegate (Weapon wpn)
				{
					if (this.OnWeaponSelected != null)
					{
						this.OnWeaponSelected(wpn);
					}
				};
				i++;
			}
			while (i < this._weaponButtons.Length)
			{
				this._weaponButtons[i].gameObject.SetActive(false);
				i++;
			}
		}

		public void Reset()
		{
			if (this.OnWeaponSelected != null)
			{
				// The invocation list is a snapshot, so removing each delegate while looping over
				// it leaves the event with no subscribers.
				foreach (Delegate @delegate in this.OnWeaponSelected.GetInvocationList())
				{
					this.OnWeaponSelected -= (Action<Weapon>)@delegate;
				}
			}
			foreach (WeaponButtonController weaponButtonController in this._weaponButtons)
			{
				weaponButtonController.Reset();
			}
		}
	}
}
