/*
 * Drives one row of the geoscape roster. Init stores a character, or a bare GeoTacUnit, together
 * with its container. UpdateCharacterData then fills in the name, class icons and level, and for
 * full characters also the health and stamina bars, location icons, status text and warning
 * badges. Setting Selected, PrimaryContainer or Container repaints the row through UpdateColors,
 * SetColorMode and SetElementColors, which pick one of three StateColors sets. Clicks, double
 * clicks and hover go out through the four InteractHandler events, and the transfer and info
 * buttons through the two Action fields; each is skipped when nothing is subscribed.
 */
using System;
using System.Linq;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Roster
{
	public class GeoRosterItem : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public event GeoRosterItem.InteractHandler OnSelected;

		public event GeoRosterItem.InteractHandler OnDoubleClicked;

		/// <summary>
		/// Hover events pass this row as the argument, so one listener can serve every row in the
		/// list.
		/// </summary>
		public event GeoRosterItem.InteractHandler OnPointerEntered;

		public event GeoRosterItem.InteractHandler OnPointerExited;

		public GeoCharacter Character { get; private set; }

		public GeoTacUnit GeoTacUnit { get; private set; }

		/// <summary>
		/// Each assignment repaints the row, even when the value does not change.
		/// </summary>
		public bool Selected
		{
			get
			{
				return this._selected;
			}
			set
			{
				this._selected = value;
				this.UpdateColors();
			}
		}

		/// <summary>
		/// When this is non-null, any row whose Container differs from it is painted with
		/// AnotherLocationColors, unless that row is selected.
		/// </summary>
		public IGeoCharacterContainer PrimaryContainer
		{
			get
			{
				return this._primaryContainer;
			}
			set
			{
				this._primaryContainer = value;
				this.UpdateColors();
			}
		}

		/// <summary>
		/// Assigning goes through UpdateContainer, so it refreshes all displayed data and not just
		/// the colours.
		/// </summary>
		public IGeoCharacterContainer Container
		{
			get
			{
				return this._container;
			}
			set
			{
				this.UpdateContainer(value);
			}
		}

		/// <summary>
		/// Both buttons are null-checked, so a prefab may leave either unassigned. The info button
		/// starts hidden; only its click handler is wired here.
		/// </summary>
		private void Awake()
		{
			if (this.TransferButton != null)
			{
				this.TransferButton.PointerClicked += this.OnTransferButtonClicked;
			}
			if (this.CharacterInfoButton != null)
			{
				this.CharacterInfoButton.gameObject.SetActive(false);
				this.CharacterInfoButton.PointerClicked += this.OnCharacterInfoButtonClicked;
			}
		}

		/// <summary>
		/// Container is assigned before _faction, so the setter's UpdateCharacterData runs with
		/// whatever faction the row held before. The explicit call at the end repeats the update
		/// with the new faction, which UpdateLocations needs for base assignments and healing
		/// hours.
		/// </summary>
		public void Init(GeoCharacter character, IGeoCharacterContainer characterContainer, GeoFaction faction)
		{
			this.Character = character;
			this.GeoTacUnit = character;
			this.Container = characterContainer;
			this._faction = faction;
			this.UpdateCharacterData();
		}

		/// <summary>
		/// Character is cleared so that UpdateCharacterData takes the GeoTacUnit branch. _faction
		/// keeps its earlier value.
		/// </summary>
		public void Init(GeoTacUnit geoTacUnit, IGeoCharacterContainer container)
		{
			this.Character = null;
			this.GeoTacUnit = geoTacUnit;
			this.Container = container;
			this.UpdateCharacterData();
		}

		/// <summary>
		/// Refreshes only the name label and does nothing for GeoTacUnit-only rows.
		/// </summary>
		public void UpdateCharacterName()
		{
			if (this.Character != null)
			{
				this.CharacterName.text = this.Character.GetName();
			}
		}

		/// <summary>
		/// A character gets its level, stat bars and location and status. A GeoTacUnit-only row
		/// shows its single view element as the class icon and its class Volume in the level label.
		/// With neither set, only the colours are updated.
		/// </summary>
		public void UpdateCharacterData()
		{
			if (this.Character != null)
			{
				this.CharacterName.text = this.Character.GetName();
				this.CharacterClassIcon.SetClassIcons(this.Character.GetClassViewElementDefs());
				if (this.Character.Progression != null)
				{
					this.CharacterLevel.text = this.Character.Progression.LevelProgression.Level.ToString();
				}
				else
				{
					// Without progression the label is emptied, so it never keeps the level of a
					// previously shown character.
					this.CharacterLevel.text = string.Empty;
				}
				this.UpdateStatBars();
				this.UpdateLocations();
			}
			else if (this.GeoTacUnit != null)
			{
				this.CharacterName.text = this.GeoTacUnit.GetName();
				this.CharacterClassIcon.SetClassIcons(new ViewElementDef[]
				{
					this.GeoTacUnit.ViewElementDef
				});
				this.CharacterLevel.text = this.GeoTacUnit.ClassDef.Volume.ToString();
			}
			this.UpdateColors();
		}

		private void UpdateContainer(IGeoCharacterContainer container)
		{
			this._container = container;
			this.UpdateCharacterData();
		}

		/// <summary>
		/// Reads Character without a null check; it is only reached from the character branch of
		/// UpdateCharacterData.
		/// </summary>
		private void UpdateStatBars()
		{
			this.HealthBar.SetValue((float)this.Character.Health.Value, (float)this.Character.Health.Max);
			// The outer Format gets no arguments and returns the already built "current/max" text,
			// such as "12/20", unchanged.
			this.HealthValue.text = string.Format(string.Format("{0}/{1}", this.Character.Health.IntValue, this.Character.Health.IntMax), Array.Empty<object>());
			if (this.Character.Fatigue != null)
			{
				// The stamina bar's parent holds the whole stamina block, so the block is hidden
				// when the character has no Fatigue.
				this.StaminaBar.transform.parent.gameObject.SetActive(true);
				this.StaminaBar.SetValue((float)this.Character.Fatigue.Stamina.Value, (float)this.Character.Fatigue.Stamina.Max);
				this.StaminaValue.text = string.Format(string.Format("{0}/{1}", this.Character.Fatigue.Stamina.IntValue, this.Character.Fatigue.Stamina.IntMax), Array.Empty<object>());
				return;
			}
			this.StaminaBar.transform.parent.gameObject.SetActive(false);
		}

		private void UpdateLocations()
		{
			// Both location icons and every notification are switched off first, so a
			// re-initialised row never keeps icons or badges from an earlier character or
			// container.
			this.PhoenixBaseIcon.gameObject.SetActive(false);
			this.VehicleIcon.gameObject.SetActive(false);
			// A vehicle shows its large icon. A site counts as a base only when it carries a
			// GeoPhoenixBase component. Any other container leaves both icons hidden and the
			// tooltip unchanged.
			if (this._container is GeoVehicle)
			{
				this.VehicleIcon.gameObject.SetActive(true);
				this.VehicleIcon.sprite = (this._container as GeoVehicle).VehicleDef.ViewElement.LargeIcon;
				this.LocationTooltip.TipText = this._container.Name;
			}
			else if (this._container is GeoSite && (this._container as GeoSite).GetComponent<GeoPhoenixBase>() != null)
			{
				this.PhoenixBaseIcon.gameObject.SetActive(true);
				this.LocationTooltip.TipText = this._container.Name;
			}
			GeoPhoenixFaction geoPhoenixFaction = this._faction as GeoPhoenixFaction;
			GameObject levelUpNotification = this.LevelUpNotification;
			if (levelUpNotification != null)
			{
				levelUpNotification.gameObject.SetActive(false);
			}
			GameObject noAmmoNotification = this.NoAmmoNotification;
			if (noAmmoNotification != null)
			{
				noAmmoNotification.gameObject.SetActive(false);
			}
			GameObject noWeaponNotification = this.NoWeaponNotification;
			if (noWeaponNotification != null)
			{
				noWeaponNotification.gameObject.SetActive(false);
			}
			GameObject noProficiencyNotification = this.NoProficiencyNotification;
			if (noProficiencyNotification != null)
			{
				noProficiencyNotification.gameObject.SetActive(false);
			}
			GameObject missingHealthNotification = this.MissingHealthNotification;
			if (missingHealthNotification != null)
			{
				missingHealthNotification.gameObject.SetActive(false);
			}
			GameObject missingStaminaNotification = this.MissingStaminaNotification;
			if (missingStaminaNotification != null)
			{
				missingStaminaNotification.gameObject.SetActive(false);
			}
			// Facility and status details are filled only for a GeoPhoenixFaction. For other
			// factions the sub-location is emptied and the status text keeps its previous value.
			if (geoPhoenixFaction != null)
			{
				// The first base whose AssignmentCache holds the character decides the facility
				// shown. The assignment container is visible only when such a base exists.
				GeoPhoenixBase geoPhoenixBase = geoPhoenixFaction.Bases.FirstOrDefault((GeoPhoenixBase p) => p.AssignmentCache.ContainsKey(this.Character));
				this.FacilityAssignmentContainer.SetActive(geoPhoenixBase != null);
				if (geoPhoenixBase != null)
				{
					UseSoldiersFacilityComponent assignedComponent;
					geoPhoenixBase.AssignmentCache.TryGetValue(this.Character, out assignedComponent);
					// A facility without a ViewElementDef sets the icon sprite and sub-location
					// text to null.
					this.FacilityAssignmentIcon.sprite = ((assignedComponent.Facility.ViewElementDef != null) ? assignedComponent.Facility.ViewElementDef.SmallIcon : null);
					this.CharacterSubLocationText.text = ((assignedComponent.Facility.ViewElementDef != null) ? assignedComponent.Facility.ViewElementDef.DisplayName1.Localize(null) : null);
					// Status priority: a training facility first, then any worker slot, then a
					// user slot in a healing facility. If none matches, the status text stays as
					// it was.
					if (assignedComponent.Facility.GetComponent<ExperienceFacilityComponent>() != null)
					{
						this.CharacterStatusText.text = this.TrainingStatusText.Localize(null);
					}
					else if (assignedComponent.IsSoldierInAnySlot(this.Character, UseSoldiersFacilityComponent.SlotType.Worker))
					{
						this.CharacterStatusText.text = this.WorkingStatusText.Localize(null);
					}
					else if (assignedComponent.Facility.GetComponent<HealFacilityComponent>() != null && assignedComponent.IsSoldierInAnySlot(this.Character, UseSoldiersFacilityComponent.SlotType.User))
					{
						// RecoveryTimeText is a format string that receives the healing hours, for
						// example 12.
						this.CharacterStatusText.text = string.Format(this.RecoveryTimeText.Localize(null), this.GetHoursToHeal(this.Character));
					}
				}
				else
				{
					// For unassigned characters, a pending level-up wins over an injury, and an
					// injury wins over Ready.
					this.CharacterSubLocationText.text = string.Empty;
					if (this.Character.LevelProgression != null && this.Character.LevelProgression.HasNewLevel)
					{
						this.CharacterStatusText.text = this.LevelUpStatusText.Localize(null);
						GameObject levelUpNotification2 = this.LevelUpNotification;
						if (levelUpNotification2 != null)
						{
							levelUpNotification2.gameObject.SetActive(true);
						}
					}
					else if (this.Character.IsInjured)
					{
						// Zero comes back for a dead character or when GetCharacterHealingHours
						// returns 0. Metallic classes then read Damaged and all others read
						// Injured.
						if (this.GetHoursToHeal(this.Character) == 0)
						{
							this.CharacterStatusText.text = (this.Character.ClassDef.CheckIsMetallic() ? this.DamagedStatusText.Localize(null) : this.InjuredStatusText.Localize(null));
						}
						else
						{
							this.CharacterStatusText.text = string.Format(this.RecoveryTimeText.Localize(null), this.GetHoursToHeal(this.Character));
						}
					}
					else
					{
						this.CharacterStatusText.text = this.ReadyStatusText.Localize(null);
					}
					// The health and stamina badges do not depend on the status text. An injured
					// character awaiting a level-up therefore shows both the level-up and the
					// missing-health badge.
					if (this.Character.IsInjured)
					{
						GameObject missingHealthNotification2 = this.MissingHealthNotification;
						if (missingHealthNotification2 != null)
						{
							missingHealthNotification2.gameObject.SetActive(true);
						}
					}
					// Any stamina below its maximum, for example 39 of 40, raises the badge.
					if (this.Character.Fatigue != null && this.Character.Fatigue.Stamina.Value < this.Character.Fatigue.Stamina.Max)
					{
						GameObject missingStaminaNotification2 = this.MissingStaminaNotification;
						if (missingStaminaNotification2 != null)
						{
							missingStaminaNotification2.gameObject.SetActive(true);
						}
					}
					// Equipment badges are evaluated only for unassigned Phoenix characters that
					// have an equipment list.
					if (this.Character.EquipmentItems != null)
					{
						this.UpdateEquipmentNotifications();
					}
				}
			}
			else
			{
				this.CharacterSubLocationText.text = string.Empty;
			}
			// The location label and vehicle number are set for every character row, whatever the
			// faction, so Container must already be set. Containers that are not vehicles clear
			// the number.
			this.CharacterLocationText.text = this._container.Name;
			GeoVehicle geoVehicle = this._container as GeoVehicle;
			if (geoVehicle == null)
			{
				this.VehicleNumberText.text = string.Empty;
				return;
			}
			this.VehicleNumberText.text = geoVehicle.VehicleID.ToString();
		}

		/// <summary>
		/// Shows at most one of the three equipment badges: free slots first, then missing
		/// proficiency, then partly spent ammo. Proficiency and ammo are checked only when at least
		/// one item is carried.
		/// </summary>
		private void UpdateEquipmentNotifications()
		{
			if (!this.UpdateNoWeaponNotification() && this.Character.EquipmentItems.Count > 0)
			{
				if (!this.Character.IsProficientWithAllWeapons(this.AllClassesGameTag))
				{
					this.NoProficiencyNotification.gameObject.SetActive(true);
					return;
				}
				this.UpdateNoAmmoNotification();
			}
		}

		/// <summary>
		/// Only the first EquipmentComponentDef in the class template counts. A null Filter or a
		/// full loadout returns false, which lets the caller go on to the proficiency and ammo
		/// checks; true means the badge was shown.
		/// </summary>
		private bool UpdateNoWeaponNotification()
		{
			ObjectDef[] components = this.Character.ClassDef.TemplateComponentSetDef.Components;
			for (int i = 0; i < components.Length; i++)
			{
				if (components[i] is EquipmentComponentDef)
				{
					EquipmentComponentDef equipmentComponentDef = components[i] as EquipmentComponentDef;
					if (equipmentComponentDef.Filter == null)
					{
						return false;
					}
					int maxItems = equipmentComponentDef.Filter.MaxItems;
					if (this.Character.EquipmentItems.Count < maxItems)
					{
						this.NoWeaponNotification.gameObject.SetActive(true);
						string tooltipText = this.FreeReadySlots.Localize(null);
						// Free slots are MaxItems minus carried items. With MaxItems 3 and one
						// item, the tooltip format receives "2" and "3".
						tooltipText = string.Format(tooltipText, (maxItems - this.Character.EquipmentItems.Count).ToString(), maxItems.ToString());
						this.NoWeaponNotification.GetComponent<UITooltipText>().TipText = tooltipText;
						return true;
					}
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Stops at the first item that has an Ammo entry with CurrentCharges below
		/// ItemDef.ChargesMax, for example 4 of 6. Items without Ammo are skipped.
		/// </summary>
		private bool UpdateNoAmmoNotification()
		{
			foreach (GeoItem geoItem in this.Character.EquipmentItems)
			{
				if (geoItem.CommonItemData.Ammo != null && geoItem.CommonItemData.Ammo.CurrentCharges < geoItem.ItemDef.ChargesMax)
				{
					this.NoAmmoNotification.gameObject.SetActive(true);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns 0 for dead characters and for factions other than GeoPhoenixFaction; otherwise
		/// returns the faction's own healing-hour count.
		/// </summary>
		private int GetHoursToHeal(GeoCharacter character)
		{
			if (!character.IsAlive || !(this._faction is GeoPhoenixFaction))
			{
				return 0;
			}
			return ((GeoPhoenixFaction)this._faction).GetCharacterHealingHours(character);
		}

		/// <summary>
		/// A clickCount above 1 is the second click of a double click, which raises only
		/// OnDoubleClicked. The first click of the pair has already raised OnSelected.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.clickCount > 1)
			{
				GeoRosterItem.InteractHandler onDoubleClicked = this.OnDoubleClicked;
				if (onDoubleClicked == null)
				{
					return;
				}
				onDoubleClicked(this);
				return;
			}
			else
			{
				GeoRosterItem.InteractHandler onSelected = this.OnSelected;
				if (onSelected == null)
				{
					return;
				}
				onSelected(this);
				return;
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			GeoRosterItem.InteractHandler onPointerEntered = this.OnPointerEntered;
			if (onPointerEntered == null)
			{
				return;
			}
			onPointerEntered(this);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			GeoRosterItem.InteractHandler onPointerExited = this.OnPointerExited;
			if (onPointerExited == null)
			{
				return;
			}
			onPointerExited(this);
		}

		/// <summary>
		/// Forwards the click to OnRosterTransferButtonClicked with this row; with no listener the
		/// click is ignored.
		/// </summary>
		private void OnTransferButtonClicked()
		{
			Action<GeoRosterItem> onRosterTransferButtonClicked = this.OnRosterTransferButtonClicked;
			if (onRosterTransferButtonClicked == null)
			{
				return;
			}
			onRosterTransferButtonClicked(this);
		}

		private void OnCharacterInfoButtonClicked()
		{
			Action<GeoRosterItem> onCharacterInformationButtonClicked = this.OnCharacterInformationButtonClicked;
			if (onCharacterInformationButtonClicked == null)
			{
				return;
			}
			onCharacterInformationButtonClicked(this);
		}

		/// <summary>
		/// Selected beats Disabled, so a selected row uses SelectedColors even outside the primary
		/// container. With no primary container, every unselected row is Normal.
		/// </summary>
		private void UpdateColors()
		{
			GeoRosterItem.ColorMode colorMode = GeoRosterItem.ColorMode.Normal;
			if (this._primaryContainer != null && this._primaryContainer != this._container)
			{
				colorMode = GeoRosterItem.ColorMode.Disabled;
			}
			this.SetColorMode(this._selected ? GeoRosterItem.ColorMode.Selected : colorMode);
		}

		/// <summary>
		/// Normal uses SelectedLocationColors, which applies to rows inside the primary container
		/// or to any row when no primary container is set. Disabled uses AnotherLocationColors.
		/// </summary>
		private void SetColorMode(GeoRosterItem.ColorMode colorMode)
		{
			switch (colorMode)
			{
			case GeoRosterItem.ColorMode.Normal:
				this.SetElementColors(this.SelectedLocationColors);
				return;
			case GeoRosterItem.ColorMode.Disabled:
				this.SetElementColors(this.AnotherLocationColors);
				return;
			case GeoRosterItem.ColorMode.Selected:
				this.SetElementColors(this.SelectedColors);
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Name, level, class and facility icons share NameColor. Location, health and stamina
		/// texts share LocationColor. Every image in BackgroundImages takes BackgroundColor.
		/// </summary>
		private void SetElementColors(GeoRosterItem.StateColors stateColor)
		{
			this.CharacterName.color = stateColor.NameColor;
			this.CharacterLevel.color = stateColor.NameColor;
			this.CharacterClassIcon.MainClassIcon.color = stateColor.NameColor;
			this.CharacterClassIcon.SecondaryClassIcon.color = stateColor.NameColor;
			this.CharacterLocationText.color = stateColor.LocationColor;
			this.CharacterSubLocationText.color = stateColor.SubLocationColor;
			this.CharacterStatusText.color = stateColor.StatusColor;
			this.FacilityAssignmentIcon.color = stateColor.NameColor;
			// A selected row leaves the base icon's colour as it was.
			if (!this._selected)
			{
				this.PhoenixBaseIcon.color = stateColor.NameColor;
			}
			// The vehicle icon is recoloured in every case except a selected row of the soldiers roster.
			if ((this._selected && this.RowMode != GeoRosterFilterMode.Soldiers) || (!this._selected && this.RowMode == GeoRosterFilterMode.Deployment))
			{
				this.VehicleIcon.color = stateColor.NameColor;
			}
			else if (!this._selected && this.RowMode == GeoRosterFilterMode.Soldiers)
			{
				this.VehicleIcon.color = stateColor.NameColor;
			}
			this.HealthText.color = stateColor.LocationColor;
			this.StaminaText.color = stateColor.LocationColor;
			this.HealthValue.color = stateColor.LocationColor;
			this.StaminaValue.color = stateColor.LocationColor;
			foreach (Image image in this.BackgroundImages)
			{
				image.color = stateColor.BackgroundColor;
			}
		}

		/// <summary>
		/// These are plain delegate fields rather than events, so any holder can replace or clear
		/// them by assignment.
		/// </summary>
		public Action<GeoRosterItem> OnRosterTransferButtonClicked;

		public Action<GeoRosterItem> OnCharacterInformationButtonClicked;

		/// <summary>
		/// SetColorMode uses these three sets for Normal, Disabled and Selected in that order.
		/// </summary>
		[Header("Colors")]
		public GeoRosterItem.StateColors SelectedLocationColors;

		public GeoRosterItem.StateColors AnotherLocationColors;

		public GeoRosterItem.StateColors SelectedColors;

		[Header("Unity binds")]
		public ActorClassIconElement CharacterClassIcon;

		public Text CharacterLevel;

		public Text CharacterName;

		public Text CharacterLocationText;

		public Text CharacterSubLocationText;

		public Text CharacterStatusText;

		public UIStatBar HealthBar;

		public Text HealthValue;

		public UIStatBar StaminaBar;

		public Text StaminaValue;

		public Text HealthText;

		public Text StaminaText;

		public GameObject FacilityAssignmentContainer;

		public GameObject PhoenixBaseContainer;

		public GameObject VehicleContainer;

		public Image FacilityAssignmentIcon;

		public Image PhoenixBaseIcon;

		public Image VehicleIcon;

		public UITooltipText LocationTooltip;

		public Text VehicleNumberText;

		public PhoenixGeneralButton TransferButton;

		public GameObject TransferDisplayArrow;

		public PhoenixGeneralButton CharacterInfoButton;

		/// <summary>
		/// Passed to IsProficientWithAllWeapons when deciding whether to show the proficiency
		/// badge.
		/// </summary>
		public GameTagDef AllClassesGameTag;

		public Image[] BackgroundImages;

		[Header("Visible Texts")]
		public global::Base.UI.LocalizedTextBind LevelUpStatusText;

		public global::Base.UI.LocalizedTextBind DamagedStatusText;

		public global::Base.UI.LocalizedTextBind InjuredStatusText;

		public global::Base.UI.LocalizedTextBind ReadyStatusText;

		public global::Base.UI.LocalizedTextBind RecoveryTimeText;

		public global::Base.UI.LocalizedTextBind TrainingStatusText;

		public global::Base.UI.LocalizedTextBind WorkingStatusText;

		[Header("Tooltip Texts")]
		public global::Base.UI.LocalizedTextBind FreeReadySlots;

		/// <summary>
		/// UpdateLocations null-checks each of these before switching it on or off.
		/// </summary>
		[Header("Notifications")]
		public GameObject LevelUpNotification;

		public GameObject NoWeaponNotification;

		public GameObject NoAmmoNotification;

		public GameObject NoProficiencyNotification;

		public GameObject MissingHealthNotification;

		public GameObject MissingStaminaNotification;

		/// <summary>
		/// Read only by SetElementColors, to decide whether the vehicle icon is recoloured.
		/// </summary>
		public GeoRosterFilterMode RowMode;

		private bool _selected;

		private IGeoCharacterContainer _primaryContainer;

		private IGeoCharacterContainer _container;

		/// <summary>
		/// Set only by the character overload of Init; it is needed for base assignments and
		/// healing hours.
		/// </summary>
		private GeoFaction _faction;

		/// <summary>
		/// Holds one colour set per ColorMode. It is serializable so each set can be edited on the
		/// prefab.
		/// </summary>
		[Serializable]
		public struct StateColors
		{
			public Color NameColor;

			public Color LocationColor;

			public Color SubLocationColor;

			public Color StatusColor;

			public Color BackgroundColor;
		}

		public delegate void InteractHandler(GeoRosterItem slot);

		private enum ColorMode
		{
			Normal,
			Disabled,
			Selected
		}
	}
}
