/*
 * A weapon scroller element for one tactical item that shows enabled or disabled icons, a hotkey
 * index and, where an ability applies, its action point cost. SetElement resets the visuals on
 * every call and attaches the click handler only when the item is usable Equipment. A click then
 * passes that Equipment to ElementSelected. The ability whose cost is shown comes from
 * GetAssociatedAbility, which checks the item in a fixed order.
 */
using System;
using System.Linq;
using Base.Core;
using Base.Entities.Abilities;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsSharedData;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
	public class WeaponScrollerElement : MonoBehaviour
	{
		public Action<Equipment> ElementSelected;

		public Image WeaponEnabledIcon;
		public Image WeaponDisabledIcon;
		public Image WeaponDisabledOverlay;
		public Image WeaponHighlightIcon;
		public UIActionPoints ActionPoints;
		public Text HotkeyIndexText;
		public GameObject HotkeyGroupObject;

		private bool _isSelected;

		private TacticalItem _item;

		private SharedGameTagsDataDef _sharedTags;

		/// <summary>
		/// Null when the item is not Equipment, so such items always get the disabled look.
		/// </summary>
		public Equipment Equipment => _item as Equipment;

		private void Awake()
		{
			var generalButton = GetComponent<PhoenixGeneralButton>();
			generalButton.BaseButton.onClick.AddListener(OnClicked);
			// Every pointer click resets the button animations.
			generalButton.PointerClicked = delegate
			{
				generalButton.ResetButtonAnimations();
			};
		}

		public void SetElement(TacticalItem item, int index, bool isSelected)
		{
			if (_sharedTags == null)
			{
				_sharedTags = GameUtl.GameComponent<SharedData>().SharedGameTags;
			}

			_item = item;
			_isSelected = isSelected;
			// All three icon images are hidden first, so exactly one of the enabled or disabled
			// icons ends up active.
			WeaponEnabledIcon.gameObject.SetActive(false);
			WeaponDisabledIcon.gameObject.SetActive(false);
			WeaponDisabledOverlay.gameObject.SetActive(false);
			WeaponEnabledIcon.sprite = _item.TacticalItemDef.ViewElementDef.LargeIcon;
			WeaponDisabledIcon.sprite = _item.TacticalItemDef.ViewElementDef.DeselectIcon;
			HotkeyIndexText.text = index.ToString();
			// Index 0 hides the hotkey group, although the index text is still set.
			HotkeyGroupObject.SetActive(index != 0);
			if (Equipment != null && Equipment.IsUsable)
			{
				WeaponEnabledIcon.gameObject.SetActive(true);
				var button = GetComponent<PhoenixGeneralButton>().BaseButton;
				// Removing before adding keeps OnClicked registered only once, including the copy
				// added in Awake.
				button.onClick.RemoveListener(OnClicked);
				button.onClick.AddListener(OnClicked);
			}
			else
			{
				WeaponDisabledIcon.gameObject.SetActive(true);

				if (_item != null && !_item.OwnTags.Contains(_sharedTags?.AmmoTag)) //some weapons (launcher) might not have ammo tag, but still need ammo to fire
				{
					WeaponDisabledOverlay.gameObject.SetActive(true);
				}

				// Removes every listener on the Button, including OnClicked added in Awake. OnClicked
				// is added again when a later SetElement call has a usable item.
				GetComponent<Button>().onClick.RemoveAllListeners();
			}

			var pgb = GetComponent<PhoenixGeneralButton>();
			pgb.IsSelected = _isSelected;
			pgb.ResetButtonAnimations();

			// The action point display stays hidden unless an associated ability is found.
			ActionPoints.gameObject.SetActive(false);
			var ability = GetAssociatedAbility(item);
			if (ability != null)
			{
				ActionPoints.SetActionPoints(ability);
				ActionPoints.gameObject.SetActive(true);
			}
		}
		
		/// <summary>
		/// Checks in this order: an item without an actor gives null; a Weapon gives its default
		/// attack ability; then a heal ability sourced from this item; then a turret-deploy ability
		/// from this item. The deploy ability must count as enabled while ignoring a lack of action
		/// points, no valid target, being off the map and not being selected, and the one with the
		/// lowest action point cost is chosen. If nothing matches, the result is null.
		/// </summary>
		private TacticalAbility GetAssociatedAbility(TacticalItem item)
		{
			var tactor = item.TacticalActor;
			if (tactor == null)
			{
				return null;
			}

			if (item is Weapon weapon)
			{
				return tactor.GetDefaultAttackAbility(weapon);
			}

			var healAbility = tactor.GetAbilitiesFiltered<HealAbility>(x => x.GetSource<TacticalItem>() == item).FirstOrDefault();
			if (healAbility != null)
			{
				return healAbility;
			}

			var deployFilter = new IgnoredAbilityDisabledStatesFilter(
				AbilityDisabledState.NotEnoughActionPoints,
				AbilityDisabledState.NoValidTarget,
				AbilityDisabledState.OffMap,
				AbilityDisabledState.EquipmentNotSelected);

			var deployAbility = tactor.GetAbilitiesFiltered<DeployTurretAbility>(x => x.GetSource<TacticalItem>() == item && x.IsEnabled(deployFilter)).OrderBy(x=>x.FractActionPointCost).FirstOrDefault();
			if (deployAbility != null)
			{
				return deployAbility;
			}

			return null;
		}

		private void OnClicked()
		{
			// Nothing is raised when the item is not Equipment.
			if (Equipment != null)
			{
				ElementSelected(Equipment);
			}
		}
	}
}
