/*
 * Drives one row of the manufacturing list, showing an item's icon, name, resource cost, build
 * time and owned count in either manufacture or scrap mode. Init must run before the other update
 * methods, because it stores the manufacturable, faction and storage that they read. Init fills
 * the cost icons, then formats the build time and calls UpdateCostData in manufacture mode, and
 * ends with UpdateItemData in either mode. UpdateCostData asks the manufacturable whether the
 * faction can build it and switches the button, icons and name warning between enabled and
 * disabled looks. SetSelected and SetState share the affordability and selection flags to choose
 * animator booleans, while pointer events and the action button forward to the handler delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Manufacturing
{
	public class GeoManufactureItem : MonoBehaviour, IManufacturableUIElement, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler
	{
		public ItemDef ItemDef { get; private set; }

		public InteractHandler OnEnter { get; set; }

		public InteractHandler OnClick { get; set; }

		public InteractHandler OnExit { get; set; }

		public bool IsNew { get; private set; }

		/// <summary>
		/// Hands the linked list-item transform to the IManufacturableUIElement contract.
		/// </summary>
		public RectTransform ElementTransform
		{
			get
			{
				return this.ListItemTransform;
			}
		}

		public ItemManufacturing.ManufactureFailureReason ManufactureState { get; private set; }

		public IManufacturable Manufacturable { get; private set; }

		/// <summary>
		/// Rows in this list are never queue entries; the queue row class returns true here
		/// instead.
		/// </summary>
		public bool IsInQueue
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The lambda reads OnSelected at click time, so a handler assigned after Start still
		/// receives clicks, and a null handler makes the click do nothing.
		/// </summary>
		private void Start()
		{
			this.AddToQueueButton.BaseButton.onClick.AddListener(delegate()
			{
				Action<GeoManufactureItem> onSelected = this.OnSelected;
				if (onSelected == null)
				{
					return;
				}
				onSelected(this);
			});
		}

		public void Init(IManufacturable item, GeoFaction faction, UIModuleManufacturing.UIMode mode, ItemStorage storage = null, bool isNew = false)
		{
			base.gameObject.SetActive(true);
			this.Manufacturable = item;
			this.ItemDef = item.RelatedItemDef;
			this._faction = faction;
			// When no storage is passed, the owned count comes from the faction's own item
			// storage.
			this._storage = (storage ?? this._faction.ItemStorage);
			// Runs after _faction is assigned because clearing the flag reads the faction's
			// new-entity knowledge; it only acts when the value differs from the current IsNew.
			this.SetIsNew(isNew);
			this.ItemIcon.sprite = this.ItemDef.GetSmallIcon();
			this.DisabledItemIcon.sprite = this.ItemIcon.sprite;
			Localize nameLocalize = this.ItemName.GetComponent<Localize>();
			// The name is localized only when the text object carries a Localize component;
			// otherwise its text is left as it was.
			if (nameLocalize != null)
			{
				nameLocalize.SetTerm(this.ItemDef.GetDisplayName().LocalizationKey);
			}
			this.SetResourceData(mode);
			if (mode == UIModuleManufacturing.UIMode.Manufacture)
			{
				this.ActionIcon.sprite = this.AddToQueueIcon;
				TimeUnit totalTime = this._faction.Manufacture.GetTotalTime(item);
				this.ManufactureTimeText.gameObject.SetActive(true);
				// An invalid or maximum time shows the infinity term and a zero time shows the
				// instant term; these go through the Localize component, while the computed string
				// below is written straight to the text.
				if (totalTime == TimeUnit.Invalid || totalTime == TimeUnit.Max)
				{
					this.ManufactureTimeText.GetComponent<Localize>().SetTerm(this.InfinityText.LocalizationKey);
				}
				else if (totalTime == TimeUnit.Zero)
				{
					this.ManufactureTimeText.GetComponent<Localize>().SetTerm(this.InstantText.LocalizationKey);
				}
				else
				{
					// Days are floored and the leftover hours rounded up, e.g. 30.5 hours gives
					// TotalDays 1.27 → 1 day and 30.5 % 24 = 6.5 → 7 hours; under one day the day
					// part is left out.
					int days = Mathf.FloorToInt((float)totalTime.TimeSpan.TotalDays);
					int hours = Mathf.CeilToInt((float)totalTime.TimeSpan.TotalHours % 24f);
					string timeString = "";
					if (days > 0)
					{
						timeString = string.Format(this.DaysText.Localize(null), days) + " ";
					}
					timeString += string.Format(this.HoursText.Localize(null), hours);
					this.ManufactureTimeText.text = timeString;
				}
				// Only manufacture mode checks affordability; scrap mode gets its enabled look
				// from SetResourceData.
				this.UpdateCostData();
			}
			else
			{
				this.ManufactureTimeText.gameObject.SetActive(false);
				this.ActionIcon.sprite = this.ScrapIcon;
				// The tooltip key is rewritten only when ChangeTooltip is set.
				if (this.ChangeTooltip)
				{
					this.TooltipText.TipKey = this.ScrapTooltipText;
				}
			}
			this.UpdateItemData();
		}

		/// <summary>
		/// Manufacture mode shows the ItemDef's manufacture costs and returns early, leaving
		/// affordability and button state to UpdateCostData. Scrap mode shows the scrap price per
		/// resource, marks every cost affordable and forces the enabled look.
		/// </summary>
		private void SetResourceData(UIModuleManufacturing.UIMode mode)
		{
			if (mode == UIModuleManufacturing.UIMode.Manufacture)
			{
				this.TechCost.SetResource(ResourceType.Tech, this.ItemDef.ManufactureTech, true);
				this.MaterialCost.SetResource(ResourceType.Materials, this.ItemDef.ManufactureMaterials, true);
				// The mutagen icon is shown only for a positive cost, but its value is still set
				// so it stays current if shown later.
				this.MutagenCost.gameObject.SetActive(this.ItemDef.ManufactureMutagen > 0f);
				this.MutagenCost.SetResource(ResourceType.Mutagen, this.ItemDef.ManufactureMutagen, true);
				return;
			}
			this.TechCost.SetResource(ResourceType.Tech, this.ItemDef.ScrapPrice.ByResourceType(ResourceType.Tech).Value, true);
			this.TechCost.SetAffordability(true);
			this.MaterialCost.SetResource(ResourceType.Materials, this.ItemDef.ScrapPrice.ByResourceType(ResourceType.Materials).Value, true);
			this.MaterialCost.SetAffordability(true);
			float value = this.ItemDef.ScrapPrice.ByResourceType(ResourceType.Mutagen).Value;
			this.MutagenCost.gameObject.SetActive(value > 0f);
			this.MutagenCost.SetResource(ResourceType.Mutagen, value, true);
			this.MutagenCost.SetAffordability(true);
			this.AddToQueueButton.SetInteractable(true);
			this.SetState(GeoManufactureItem.ManufactureButtonState.Normal);
			this.DisabledItemIcon.enabled = false;
			this.ItemIcon.enabled = true;
			this.ItemNameColors.SetWarningActive(false, false);
		}

		/// <summary>
		/// Chooses how to count owned units by item kind: aircraft count vehicles whose def is in
		/// the item's component set, ground vehicles count characters with the matching class, and
		/// anything else counts stacked items in storage.
		/// </summary>
		public void UpdateItemData()
		{
			VehicleItemDef vehicleItemDef = this.ItemDef as VehicleItemDef;
			if (vehicleItemDef != null)
			{
				this.CurrentlyOwnedQuantityText.text = this._faction.Vehicles.Sum((GeoVehicle v) => (!vehicleItemDef.ComponentSetDef.Components.Contains(v.VehicleDef)) ? 0 : 1).ToString();
				return;
			}
			GroundVehicleItemDef groundVehicleItemDef = this.ItemDef as GroundVehicleItemDef;
			if (groundVehicleItemDef != null)
			{
				this.CurrentlyOwnedQuantityText.text = this._faction.Characters.Sum((GeoCharacter c) => (c.ClassDef != groundVehicleItemDef.VehicleClassDef) ? 0 : 1).ToString();
				return;
			}
			// Dictionary keys are unique, so at most one entry adds its count; an item missing
			// from storage shows 0.
			this.CurrentlyOwnedQuantityText.text = this._storage.Items.Sum((KeyValuePair<ItemDef, GeoItem> i) => (i.Key == this.ItemDef) ? i.Value.CommonItemData.Count : 0).ToString();
		}

		/// <summary>
		/// Any failure reason disables the row, but only NotEnoughResources clears _canAfford and
		/// swaps the tooltip, so a row blocked for another reason keeps the manufacture tooltip
		/// while looking disabled.
		/// </summary>
		public void UpdateCostData()
		{
			this.ManufactureState = this.Manufacturable.CanManufacture(this._faction);
			this._canAfford = (this.ManufactureState != ItemManufacturing.ManufactureFailureReason.NotEnoughResources);
			if (this.ChangeTooltip)
			{
				if (this._canAfford)
				{
					this.TooltipText.TipKey = this.ManufactureTooltipText;
				}
				else
				{
					this.TooltipText.TipKey = this.NotEnoughResourcesTooltipText;
				}
			}
			// Refreshes the tech and material icons against the faction.
			this.TechCost.UpdateValueForFaction(this._faction);
			this.MaterialCost.UpdateValueForFaction(this._faction);
			if (this.ManufactureState != ItemManufacturing.ManufactureFailureReason.None)
			{
				this.AddToQueueButton.SetInteractable(false);
				this.SetState(GeoManufactureItem.ManufactureButtonState.Disabled);
				this.DisabledItemIcon.enabled = true;
				this.ItemIcon.enabled = false;
				this.ItemNameColors.SetWarningActive(true, false);
				return;
			}
			this.AddToQueueButton.SetInteractable(true);
			this.SetState(GeoManufactureItem.ManufactureButtonState.Normal);
			this.DisabledItemIcon.enabled = false;
			this.ItemIcon.enabled = true;
			this.ItemNameColors.SetWarningActive(false, false);
		}

		/// <summary>
		/// Clearing the flag on the Phoenix faction also removes the item's Guid from the "item"
		/// entry of its new-entity knowledge, when that entry exists.
		/// </summary>
		public void SetIsNew(bool isNew)
		{
			if (isNew != this.IsNew)
			{
				this.IsNew = isNew;
				this.NewElementMarker.SetActive(this.IsNew);
				GeoPhoenixFaction geoPhoenixFaction = this._faction as GeoPhoenixFaction;
				if (!isNew && geoPhoenixFaction != null && geoPhoenixFaction.NewEntityKnowledge.ContainsKey("item"))
				{
					geoPhoenixFaction.NewEntityKnowledge["item"].Remove(this.ItemDef.Guid);
				}
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			InteractHandler onEnter = this.OnEnter;
			if (onEnter == null)
			{
				return;
			}
			onEnter(this);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			InteractHandler onExit = this.OnExit;
			if (onExit == null)
			{
				return;
			}
			onExit(this);
		}

		/// <summary>
		/// Selection shows the rollover and the Pressed state. Deselecting falls back on _canAfford
		/// alone, so a row blocked for a reason other than resources returns to the Normal look.
		/// </summary>
		public void SetSelected(bool selected)
		{
			this.Rollover.SetActive(selected);
			// Set before SetState, which reads _selected for IsPressed and IsHighlighted.
			this._selected = selected;
			this.SetState(selected ? GeoManufactureItem.ManufactureButtonState.Pressed : (this._canAfford ? GeoManufactureItem.ManufactureButtonState.Normal : GeoManufactureItem.ManufactureButtonState.Disabled));
		}

		/// <summary>
		/// Only logs the item def; OnClick is not raised from this row.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData)
		{
			Debug.Log(this.ItemDef);
		}

		/// <summary>
		/// Clears every animator bool, then sets IsInteractable unless the state is Disabled and
		/// _canAfford is false (e.g. _canAfford false with Disabled gives IsInteractable false).
		/// IsPressed and IsHighlighted follow _selected; Normal adds IsNormal, Pressed forces
		/// IsPressed, and Disabled adds nothing.
		/// </summary>
		private void SetState(GeoManufactureItem.ManufactureButtonState state)
		{
			this._state = state;
			foreach (AnimatorControllerParameter animatorControllerParameter in this.ButtonAnimator.parameters)
			{
				this.ButtonAnimator.SetBool(animatorControllerParameter.name, false);
			}
			this.ButtonAnimator.SetBool("IsInteractable", this._canAfford || state != GeoManufactureItem.ManufactureButtonState.Disabled);
			this.ButtonAnimator.SetBool("IsPressed", this._selected);
			this.ButtonAnimator.SetBool("IsHighlighted", this._selected);
			GeoManufactureItem.ManufactureButtonState currentState = this._state;
			if (currentState != GeoManufactureItem.ManufactureButtonState.Normal)
			{
				if (currentState != GeoManufactureItem.ManufactureButtonState.Pressed)
				{
					return;
				}
				this.ButtonAnimator.SetBool("IsPressed", true);
			}
			else
			{
				this.ButtonAnimator.SetBool("IsNormal", true);
				return;
			}
		}

		[Header("Linkable objects")]
		[LinkableUIAsset(false)]
		public Image ItemIcon;

		[LinkableUIAsset(false)]
		public Image DisabledItemIcon;

		[LinkableUIAsset(false)]
		public Text ItemName;

		[LinkableUIAsset(false)]
		public UIColorController ItemNameColors;

		[LinkableUIAsset(false)]
		public ResourceIconContainer TechCost;

		[LinkableUIAsset(false)]
		public ResourceIconContainer MaterialCost;

		[LinkableUIAsset(false)]
		public ResourceIconContainer MutagenCost;

		[LinkableUIAsset(false)]
		public Text ManufactureTimeText;

		[LinkableUIAsset(false)]
		public Text CurrentlyOwnedQuantityText;

		[LinkableUIAsset(false)]
		public PhoenixGeneralButton AddToQueueButton;

		[LinkableUIAsset(false)]
		public Text CanCraftQuantityText;

		[LinkableUIAsset(false)]
		public RectTransform ListItemTransform;

		[LinkableUIAsset(false)]
		public Animator ButtonAnimator;

		[LinkableUIAsset(false)]
		public GameObject Rollover;

		[LinkableUIAsset(false)]
		public GameObject NewElementMarker;

		[Header("Time")]
		[LinkableUIAsset(false)]
		public LocalizedTextBind DaysText;

		[LinkableUIAsset(false)]
		public LocalizedTextBind HoursText;

		[LinkableUIAsset(false)]
		public LocalizedTextBind InfinityText;

		[LinkableUIAsset(false)]
		public LocalizedTextBind InstantText;

		[Header("Button")]
		[LinkableUIAsset(false)]
		public Image ActionIcon;

		[LinkableUIAsset(false)]
		public Sprite AddToQueueIcon;

		[LinkableUIAsset(false)]
		public Sprite ScrapIcon;

		/// <summary>
		/// Raised by the action button, which adds to the queue in manufacture mode and shows the
		/// scrap icon in scrap mode.
		/// </summary>
		public Action<GeoManufactureItem> OnSelected;

		[Header("Tooltip")]
		public bool ChangeTooltip = true;

		public UITooltipText TooltipText;

		public LocalizedTextBind ManufactureTooltipText;

		public LocalizedTextBind NotEnoughResourcesTooltipText;

		[LinkableUIAsset(false)]
		public LocalizedTextBind ScrapTooltipText;

		private GeoFaction _faction;

		private GeoManufactureItem.ManufactureButtonState _state;

		/// <summary>
		/// Starts true, so a row looks interactable until UpdateCostData runs.
		/// </summary>
		private bool _canAfford = true;

		private bool _selected;

		private ItemStorage _storage;

		internal enum ManufactureButtonState
		{
			Normal,
			Disabled,
			Pressed
		}
	}
}
