/*
 * Shows an item tooltip for the inventory slot under the pointer, optionally beside the currently
 * selected item, plus hotkey hints for the next action. InitTooltip subscribes to the equip module
 * and to every inventory list, and as lists add slots, per-slot select, enter and exit handlers
 * are attached. Entering a slot decides whether to hide the canvas, show only the hotkeys, or fill
 * the info and comparison panels. It then restarts a coroutine that positions the tooltip and
 * fades it in. Hover and selection state are shared through _hoveredSlot and the module's
 * SelectedSlot.
 */
using System.Collections;
using System.Collections.Generic;
using Base.Input;
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
	public class UIInventoryTooltip : UIItemTooltip
	{
		/// <summary>
		/// Read through on each access, so it reflects the module's current selection.
		/// </summary>
		private UIInventorySlot _selectedSlot
		{
			get
			{
				return this._soldierEquipModule.SelectedSlot;
			}
		}

		public void InitTooltip(InputController input, UIModuleSoldierEquip soldierModule)
		{
			base.Init(input);
			this.InfoPanel.Init();
			this.ComparisonPanel.Init();
			this._soldierEquipModule = soldierModule;
			this._soldierEquipModule.OnDragDropInterrupted += this.DragDropInrerruptedHandler;
			this._soldierEquipModule.OnCharacterChangedEv += this.OnCharacterChanged;
			// Only slot-count events are hooked here; handlers on individual slots are attached by
			// ListSlotCountChanged as slots are added.
			foreach (UIInventoryList list in this._soldierEquipModule.AllLists)
			{
				list.OnSlotCountChanged += this.ListSlotCountChanged;
			}
			this.SelectionHotkey.Init(input);
			this.DeselectHotkey.Init(input);
		}

		public override void Uninit()
		{
			base.Uninit();
			this._soldierEquipModule.OnDragDropInterrupted -= this.DragDropInrerruptedHandler;
			this._soldierEquipModule.OnCharacterChangedEv -= this.OnCharacterChanged;
			foreach (UIInventoryList list in this._soldierEquipModule.AllLists)
			{
				list.OnSlotCountChanged -= this.ListSlotCountChanged;
			}
		}

		private void OnEnable()
		{
			// Starting at zero alpha keeps the tooltip invisible until FadeInCrt raises it.
			if (this._canvasGroup != null)
			{
				this._canvasGroup.alpha = 0f;
			}
		}

		private void OnDisable()
		{
			// Drops the hover and the coroutine handle, since coroutines on an inactive GameObject
			// do not keep running and the handle would be stale.
			this._hoveredSlot = null;
			this._fadeInCrt = null;
		}

		private IEnumerator FadeInCrt()
		{
			this._canvasGroup.alpha = 0f;
			// A static tooltip keeps its place. Otherwise it jumps to the hovered slot, resets the
			// inner offset, and rebuilds both layouts so sizes are current. It then shifts its
			// content back by the computed overflow so it stays within the canvas.
			if (!this.IsStaticTooltip)
			{
				base.transform.position = this._hoveredSlot.transform.position;
				(this.RootLayoutGroup.transform.parent as RectTransform).anchoredPosition = Vector3.zero;
				GameObject canvasObject = TTUtil.GetRootCanvas(this.RootLayoutGroup.gameObject);
				LayoutRebuilder.ForceRebuildLayoutImmediate(canvasObject.transform as RectTransform);
				LayoutRebuilder.ForceRebuildLayoutImmediate(this.RootLayoutGroup.transform as RectTransform);
				Vector3 offset = TTUtil.ClipToBoundsExperimental(this.OffscreenCheckObject.transform as RectTransform, canvasObject.transform as RectTransform, 100f);
				this.RootLayoutGroup.transform.parent.localPosition = -offset;
			}
			yield return new WaitForSeconds(this.FadeInDelay);
			float passedTime = 0f;
			// Alpha follows FadeInCurve over normalised time; with a duration of 0.5 s, the curve
			// is evaluated at 0.5 after 0.25 s. The loop can end before reaching 1, so alpha is
			// set to 1 afterwards.
			while (passedTime < this.FadeInDuration)
			{
				float time = passedTime / this.FadeInDuration;
				this._canvasGroup.alpha = this.FadeInCurve.Evaluate(time);
				passedTime += Time.deltaTime;
				yield return null;
			}
			this._canvasGroup.alpha = 1f;
			this._fadeInCrt = null;
			yield break;
		}

		private void ListSlotCountChanged(IEnumerable<UIInventorySlot> delta, bool added)
		{
			// Added slots get the three handlers at priority 10 without duplicates. The first
			// added slot becomes the hovered slot if none is set, so RefreshHotkeys and the fade
			// have a slot to work with.
			foreach (UIInventorySlot slot in delta)
			{
				if (added)
				{
					slot.OnSelectedHandlers.AddUnique(new UIInventorySlot.SlotEventHandler(this.SlotSelectedHandler), 10);
					slot.OnPointerEnteredHandlers.AddUnique(new UIInventorySlot.InteractHandler(this.SlotEnteredHandler), 10);
					slot.OnPointerExitedHandlers.AddUnique(new UIInventorySlot.InteractHandler(this.SlotExitedHandler), 10);
					if (this._hoveredSlot == null)
					{
						this._hoveredSlot = slot;
					}
				}
				else
				{
					slot.OnSelectedHandlers.Remove(new UIInventorySlot.SlotEventHandler(this.SlotSelectedHandler));
					slot.OnPointerEnteredHandlers.Remove(new UIInventorySlot.InteractHandler(this.SlotEnteredHandler));
					slot.OnPointerExitedHandlers.Remove(new UIInventorySlot.InteractHandler(this.SlotExitedHandler));
				}
			}
		}

		private void SlotSelectedHandler(UIInventorySlot slot)
		{
			// When selection and hover differ, the tooltip is rebuilt for the given slot, which
			// also becomes the hovered slot. A null slot, as sent on drag interruption or
			// character change, just hides the canvas.
			if (this._selectedSlot != this._hoveredSlot)
			{
				this.SlotEnteredHandler(slot);
				return;
			}
			this.RefreshHotkeys();
		}

		private void SlotEnteredHandler(UIInventorySlot slot)
		{
			this._hoveredSlot = slot;
			// Null, incompatible and disabled slots hide the canvas, as does an empty slot while
			// nothing is selected.
			if (this._hoveredSlot == null || this._hoveredSlot.Incompatible || this._hoveredSlot.Disabled)
			{
				this._canvas.enabled = false;
				return;
			}
			if (this._selectedSlot == null && this._hoveredSlot.Empty)
			{
				this._canvas.enabled = false;
				return;
			}
			if (!this._canvas.enabled)
			{
				this._canvas.enabled = true;
			}
			// Hovering an empty slot while a non-empty slot is selected shows only the hotkey
			// hints, with both item panels hidden.
			if (this._selectedSlot != null && !this._selectedSlot.Empty && this._hoveredSlot.Empty && !this._hoveredSlot.Incompatible)
			{
				this.InfoPanel.SetActive(false);
				this.ComparisonPanel.SetActive(false);
				this.RefreshHotkeys();
				base.gameObject.SetActive(true);
				this._fadeInCrt = this.FadeInCrt();
				base.StartCoroutine(this._fadeInCrt);
				return;
			}
			// When the slots differ and CanCompareItems allows it, the selected item fills the
			// info panel and the hovered item fills the comparison panel. Otherwise the hovered
			// item is shown alone.
			if (this._selectedSlot != null && this._selectedSlot != this._hoveredSlot && this.CanCompareItems(this._selectedSlot.Item, this._hoveredSlot.Item))
			{
				this.ShowStats(this._selectedSlot, this._hoveredSlot);
			}
			else
			{
				this.ShowStats(this._hoveredSlot, null);
			}
			LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)this.RootLayoutGroup.transform);
			// Any running fade is stopped before a new one starts, so a single coroutine drives
			// alpha and position.
			if (this._fadeInCrt != null)
			{
				base.StopCoroutine(this._fadeInCrt);
			}
			this._fadeInCrt = this.FadeInCrt();
			base.gameObject.SetActive(true);
			base.StartCoroutine(this._fadeInCrt);
			this.RefreshHotkeys();
		}

		private void ShowStats(UIInventorySlot hoveredItem, UIInventorySlot comparedItem)
		{
			ItemDef hoveredItemDef = hoveredItem?.Item?.ItemDef;
			ItemDef comparedItemDef = comparedItem?.Item?.ItemDef;
			List<ComparableData> itemData = this.GetItemData(hoveredItemDef, comparedItemDef);
			foreach (ComparableData comparableData in itemData)
			{
				// For the ammo capacity stat, the raw capacity is kept in compareValue and value
				// is replaced by text. For example, 12 current charges and a capacity of 18 fill
				// {0} with 12 and {1} with 18 in the XoutOfY template.
				if (comparableData.localization.LocalizationKey == this.AmmoCapacityStatName.LocalizationKey)
				{
					if (comparableData.primaryData != null)
					{
						comparableData.primaryData.compareValue = comparableData.primaryData.value;
						string primaryText = this.XoutOfY.Localize(null);
						primaryText = primaryText.Replace("{0}", hoveredItem.Item.CommonItemData.CurrentCharges.ToString());
						primaryText = primaryText.Replace("{1}", comparableData.primaryData.value.ToString());
						comparableData.primaryData.value = primaryText;
					}
					if (comparedItem != null && comparableData.comparisonData != null)
					{
						comparableData.comparisonData.compareValue = comparableData.comparisonData.value;
						string comparisonText = this.XoutOfY.Localize(null);
						comparisonText = comparisonText.Replace("{0}", comparedItem.Item.CommonItemData.CurrentCharges.ToString());
						comparisonText = comparisonText.Replace("{1}", comparableData.comparisonData.value.ToString());
						comparableData.comparisonData.value = comparisonText;
					}
				}
			}
			this.SetupPanel(hoveredItemDef, this.InfoPanel, hoveredItem.IsCharacterProfficientWithWeapon);
			this.InfoPanel.LinkToData(itemData, false);
			// The comparison panel is hidden when there is no second item definition; otherwise it
			// links to the same data list as the info panel.
			this.ComparisonPanel.SetActive(comparedItemDef != null);
			if (comparedItemDef != null)
			{
				this.SetupPanel(comparedItemDef, this.ComparisonPanel, comparedItem.IsCharacterProfficientWithWeapon);
				this.ComparisonPanel.LinkToData(itemData, true);
			}
		}

		private void SlotExitedHandler(UIInventorySlot slot)
		{
			// Leaving a slot only disables the canvas; the GameObject stays active for the next
			// enter.
			if (this._fadeInCrt != null)
			{
				base.StopCoroutine(this._fadeInCrt);
				this._fadeInCrt = null;
			}
			this._canvas.enabled = false;
		}

		/// <summary>
		/// Both hotkeys are shown, then terms are chosen by case. No selection gives Select and
		/// ExitMenu. Hovering the selected slot gives Equip from storage, or Unequip otherwise.
		/// Hovering another slot gives Move onto an empty one, or Swap. With no hovered slot the
		/// terms stay as they were.
		/// </summary>
		private void RefreshHotkeys()
		{
			this.SelectionHotkey.gameObject.SetActive(true);
			this.DeselectHotkey.gameObject.SetActive(true);
			if (this._selectedSlot == null && this._hoveredSlot != null)
			{
				this.SelectionHotkey.HotkeyText.GetComponent<Localize>().Term = this.Select.LocalizationKey;
				this.DeselectHotkey.HotkeyText.GetComponent<Localize>().Term = this.ExitMenu.LocalizationKey;
				return;
			}
			if (this._selectedSlot == this._hoveredSlot && this._hoveredSlot != null)
			{
				if (this._selectedSlot.ParentList.IsStorage)
				{
					this.SelectionHotkey.HotkeyText.GetComponent<Localize>().Term = this.Equip.LocalizationKey;
				}
				else
				{
					this.SelectionHotkey.HotkeyText.GetComponent<Localize>().Term = this.Unequip.LocalizationKey;
				}
				this.DeselectHotkey.HotkeyText.GetComponent<Localize>().Term = this.Deselect.LocalizationKey;
				return;
			}
			if (this._selectedSlot != null && this._hoveredSlot != null)
			{
				if (this._hoveredSlot.Empty)
				{
					this.SelectionHotkey.HotkeyText.GetComponent<Localize>().Term = this.Move.LocalizationKey;
				}
				else
				{
					this.SelectionHotkey.HotkeyText.GetComponent<Localize>().Term = this.Swap.LocalizationKey;
				}
				this.DeselectHotkey.HotkeyText.GetComponent<Localize>().Term = this.Deselect.LocalizationKey;
			}
		}

		private void DragDropInrerruptedHandler()
		{
			this.SlotSelectedHandler(null);
		}

		private void OnCharacterChanged()
		{
			this.SlotSelectedHandler(null);
		}

		[Header("Hierarchy")]
		public RectTransform RootLayoutGroup;

		public RectTransform OffscreenCheckObject;

		public UIInventoryTooltipItemPanel InfoPanel;

		public UIInventoryTooltipItemPanel ComparisonPanel;

		[Header("Hotkeys")]
		public GridLayoutGroup HotkeyGroup;

		[LinkableUIAsset]
		public HotkeyController SelectionHotkey;

		[LinkableUIAsset]
		public HotkeyController DeselectHotkey;

		[Header("Hotkey strings")]
		public LocalizedTextBind Select;

		public LocalizedTextBind Equip;

		public LocalizedTextBind Unequip;

		public LocalizedTextBind Swap;

		public LocalizedTextBind Move;

		public LocalizedTextBind ExitMenu;

		public LocalizedTextBind Deselect;

		public bool IsStaticTooltip;

		private UIModuleSoldierEquip _soldierEquipModule;

		private UIInventorySlot _hoveredSlot;

		/// <summary>
		/// Kept so the running fade can be stopped on exit or on the next enter.
		/// </summary>
		private IEnumerator _fadeInCrt;
	}
}
