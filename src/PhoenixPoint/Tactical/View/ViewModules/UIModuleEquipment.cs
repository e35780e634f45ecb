/*
 * Shows the actor's selected weapon: its damage-type icon, damage, maximum range, name and large
 * icon, a disabled marker when it is unusable, and ability icons tied to it. Awake binds the child
 * controls and forwards weapon-button clicks to OnWeaponClicked. SetEquipment hides the whole
 * module when no weapon is selected.
 */
using System;
using System.Linq;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewModules
{
    public class UIModuleEquipment : UIModuleBehavior
    {
        [Bind] private Image _damageTypeIcon;
        [Bind] private Text _damageValue;
        [Bind] private Text _rangeValue;
        [Bind] private Text _weaponName;
        [Bind] private Image _weaponIcon;
        [Bind(Name = "DisabledIcon")] private GameObject _disabledWeaponIcon;
        [Bind(Name = "WeaponIcon")] private Button _weaponButton;
        [Bind(Name = "PassiveAbilitiesPanel")] private PassiveAbilitiesController _abilityIcons;
        
        public event Action OnWeaponClicked;

        public void Awake()
        {
            Binder.BindFields(this);
            _weaponButton.onClick.AddListener(()=> OnWeaponClicked.Invoke());
        }

        public void SetEquipment(TacticalActor actor)
        {
            var weapon = actor.Equipments.SelectedWeapon;
            if (weapon == null)
            {
                gameObject.SetActive(false);
                return;
            }

            var payload = weapon.GetDamagePayload();
            
            // The icon is set to null when the top-priority damage type has no visuals.
            _damageTypeIcon.sprite = payload.GetTopPriorityDamageType().Visuals?.SmallIcon;

            gameObject.SetActive(true);

            _damageValue.text = weapon.GetDamage().ToString();
            _rangeValue.text = weapon.WeaponDef.MaximumRange.ToString();
            _weaponName.text = weapon.WeaponDef.ViewElementDef.Name;

            // Icons are shown here only for abilities that are active, not otherwise displayed,
            // and whose Source is this exact weapon object; the object cast makes that a reference
            // comparison.
            var abilities = actor.GetAbilities<TacticalAbility>().Where(a => a.TacticalAbilityDef.Active && !a.ShouldDisplay && a.Source == (object)weapon).ToList();
            _abilityIcons.SetAbilities(abilities);

            _weaponIcon.sprite = weapon.WeaponDef.ViewElementDef.LargeIcon;

            _disabledWeaponIcon.SetActive(!weapon.IsUsable);
        }
    }
}
