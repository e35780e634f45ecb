/*
 * Draws one soldier as a row in a facility roster and reports clicks and hovers to listeners. Init
 * stores the character and the UseSoldiersFacilityComponent, and it can wire the roster button to
 * a callback. It then calls UpdateCharacterData, which fills in the name, class icons and level,
 * followed by the location spots, health and stamina bars, busy colouring and a status line.
 * UpdateLocation and UpdateStatus query every UseSoldiersFacilityComponent in the stored
 * component's base to find where the soldier sits as User or Worker. They are public, as is
 * UpdateState, so a caller can refresh parts of the row after slots change, but all three need
 * Init first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Entities.Sites;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase
{
	public class FacilityRosterSlot : UnityEngine.MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler, UnityEngine.EventSystems.IEventSystemHandler, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
	{
		public event FacilityRosterSlot.InteractHandler OnSelected;

		public event FacilityRosterSlot.InteractHandler OnPointerEntered;

		public event FacilityRosterSlot.InteractHandler OnPointerExited;

		/// <summary>
		/// ToEquipment is optional. The listener reads Character when clicked, so it follows the
		/// character bound at that time.
		/// </summary>
		public void Init(GeoCharacter character, UseSoldiersFacilityComponent soldierComponent, Action<GeoCharacter> ToEquipment = null)
		{
			this.Character = character;
			this._soldierComponent = soldierComponent;
			// Clearing first stops a reused row from firing an earlier callback; with no
			// ToEquipment the button gets no listener here.
			this.ToRosterScreenBtn.onClick.RemoveAllListeners();
			if (ToEquipment != null)
			{
				this.ToRosterScreenBtn.onClick.AddListener(delegate()
				{
					ToEquipment.Invoke(this.Character);
				});
			}
			this.UpdateCharacterData();
		}

		private void UpdateCharacterData()
		{
			this.CharacterName.text = this.Character.GetName();
			this.CharacterClassIcon.SetClassIcons(this.Character.GetClassViewElementDefs());
			this.CharacterLevel.text = this.Character.Progression.LevelProgression.Level.ToString();
			this.UpdateLocation();
			this.UpdateStatBars();
			this.UpdateState();
			this.UpdateStatus();
		}

		public GeoCharacter Character { get; private set; }

		/// <summary>
		/// Only stores the flag; nothing in this class reads it when drawing.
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
			}
		}

		public void UpdateState()
		{
			// Busy means a User or Worker slot of the stored component holds the soldier; it asks
			// only that component, unlike UpdateStatus and UpdateLocation.
			bool busy = this._soldierComponent.IsSoldierInAnySlot(this.Character, UseSoldiersFacilityComponent.SlotType.User) || this._soldierComponent.IsSoldierInAnySlot(this.Character, UseSoldiersFacilityComponent.SlotType.Worker);
			// The background takes its primary colour and a warning when busy. The other elements
			// switch to their secondary colour when busy and show a warning when not busy.
			this.BackgroundColorController.UseSecondaryColor = !busy;
			this.BackgroundColorController.SetWarningActive(busy, true);
			this.HealthColorController.UseSecondaryColor = busy;
			this.StaminaColorController.UseSecondaryColor = busy;
			this.HealthValueColorController.UseSecondaryColor = busy;
			this.StaminaValueColorController.UseSecondaryColor = busy;
			this.FirstLocationColorController.UseSecondaryColor = busy;
			this.FirstLocationColorController.SetWarningActive(!busy, true);
			this.SecondLocationColorController.UseSecondaryColor = busy;
			this.SecondLocationColorController.SetWarningActive(!busy, true);
			this.ThirdLocationColorController.UseSecondaryColor = busy;
			this.ThirdLocationColorController.SetWarningActive(!busy, true);
			this.ClassIconColorController.UseSecondaryColor = busy;
			this.ClassIconColorController.SetWarningActive(!busy, true);
			this.CharacterNameColorController.UseSecondaryColor = busy;
			this.CharacterNameColorController.SetWarningActive(!busy, true);
			this.LevelTextColorController.UseSecondaryColor = busy;
			this.LevelTextColorController.SetWarningActive(!busy, true);
			this.ClassIconColorController.SetWarningActive(!busy, true);
			this.SecondaryClassIconColorController.SetWarningActive(!busy, true);
		}

		private void UpdateStatBars()
		{
			// Integer values go to the bars as floats and to the text as, for example, "45/60".
			int health = this.Character.Health.IntValue;
			int maxHealth = this.Character.Health.IntMax;
			this.HPBar.SetValue((float)health, (float)maxHealth);
			this.HPValue.text = string.Format("{0}/{1}", health, maxHealth);
			int stamina = this.Character.Fatigue.Stamina.IntValue;
			int maxStamina = this.Character.Fatigue.Stamina.IntMax;
			this.StaminaBar.SetValue((float)stamina, (float)maxStamina);
			this.StaminaValue.text = string.Format("{0}/{1}", stamina, maxStamina);
		}

		public void UpdateStatus()
		{
			// Cleared and shown first; each branch below sets the text once and returns.
			this.CharacterStatusText.text = "";
			this.CharacterStatusText.gameObject.SetActive(true);
			// This deferred query is enumerated by both the FirstOrDefault and the Any below.
			IEnumerable<UseSoldiersFacilityComponent> soldierFacilities = this._soldierComponent.Context.Facility.PxBase.Layout.QueryFacilitiesWithComponent<UseSoldiersFacilityComponent>(true);
			// The first facility where the soldier is a User, or null when there is none.
			GeoPhoenixFacility userFacility = (from p in soldierFacilities
			where p.IsSoldierInAnySlot(this.Character, UseSoldiersFacilityComponent.SlotType.User)
			select p).FirstOrDefault<UseSoldiersFacilityComponent>()?.Context.Facility;
			// Working takes priority: a soldier in any Worker slot shows WorkingText even if it
			// also sits in a User slot elsewhere.
			if ((from c in soldierFacilities
			where c.IsSoldierInAnySlot(this.Character, UseSoldiersFacilityComponent.SlotType.Worker)
			select c).Any<UseSoldiersFacilityComponent>())
			{
				this.CharacterStatusText.text = this.WorkingText.Localize(null);
				return;
			}
			if (userFacility != null)
			{
				HealFacilityComponent healFacility = userFacility.GetComponent<HealFacilityComponent>();
				if (healFacility != null)
				{
					// With a positive BaseHeal, RecoveryTimeText is a format string whose {0} is
					// the missing health: Max 60 and current 45 give 15. Otherwise the soldier is
					// shown as resting.
					this.CharacterStatusText.text = ((healFacility.Def.BaseHeal > 0f) ? string.Format(this.RecoveryTimeText.Localize(null), (float)this.Character.Health.Max - (float)this.Character.Health) : this.RestingTimeText.Localize(null));
					return;
				}
				if (userFacility.GetComponent<ExperienceFacilityComponent>() != null)
				{
					this.CharacterStatusText.text = this.TrainingStatusText.Localize(null);
					return;
				}
			}
			// Injured, exhausted and tired are checked for a soldier in no slot too, and for one
			// in a User slot of a facility without heal or experience components. A soldier with
			// none of them is Ready.
			if (this.Character.IsInjured)
			{
				this.CharacterStatusText.text = this.InjuredStatusText.Localize(null);
				return;
			}
			// A null Fatigue counts as neither exhausted nor tired. Exhausted is checked before
			// tired, so it wins when both hold.
			if (this.Character.Fatigue?.IsExhausted ?? false)
			{
				this.CharacterStatusText.text = this.ExhaustedStatusText.Localize(null);
				return;
			}
			if (this.Character.Fatigue?.IsTired ?? false)
			{
				this.CharacterStatusText.text = this.TiredStatusText.Localize(null);
				return;
			}
			this.CharacterStatusText.text = this.ReadyStatusText.Localize(null);
		}

		/// <summary>
		/// Clears all three spots, then fills them from Third backwards: facility icon, then base
		/// sprite, then vehicle image with its ID. A soldier in a facility, at the base site and in
		/// a vehicle gets Third facility, Second base, First vehicle; a soldier only in a vehicle
		/// gets Third.
		/// </summary>
		public void UpdateLocation()
		{
			this.CharacterSubLocationText.text = "";
			this.CharacterLocationText.text = "";
			this.ThirdLocationSpot.enabled = false;
			this.ThirdLocationSpotText.text = "";
			this.SecondLocationSpot.enabled = false;
			this.SecondLocationSpotText.text = "";
			this.FirstLocationSpot.enabled = false;
			this.FirstLocationSpotText.text = "";
			Image spotImage = this.ThirdLocationSpot;
			Text spotText = this.ThirdLocationSpotText;
			// The first facility in the base whose User or Worker slots hold the soldier.
			UseSoldiersFacilityComponent occupiedFacilityComponent = this._soldierComponent.Context.Facility.PxBase.Layout.QueryFacilitiesWithComponent<UseSoldiersFacilityComponent>(true).FirstOrDefault((UseSoldiersFacilityComponent c) => c.IsSoldierInAnySlot(this.Character, UseSoldiersFacilityComponent.SlotType.User) || c.IsSoldierInAnySlot(this.Character, UseSoldiersFacilityComponent.SlotType.Worker));
			if (occupiedFacilityComponent != null)
			{
				GeoPhoenixFacility facility = occupiedFacilityComponent.Context.Facility;
				this.CharacterSubLocationText.enabled = true;
				this.CharacterSubLocationText.GetComponent<I2.Loc.Localize>().SetTerm(facility.Def.ViewElementDef.DisplayName1.LocalizationKey);
				spotImage.sprite = facility.Def.ViewElementDef.SmallIcon;
				spotText.text = "";
				spotImage.enabled = true;
				// Moves on to the next free spot so that later entries don't overwrite the
				// facility icon.
				spotImage = this.SecondLocationSpot;
				spotText = this.SecondLocationSpotText;
			}
			else
			{
				this.CharacterSubLocationText.enabled = false;
			}
			GeoPhoenixBase pxbase = this._soldierComponent.Context.Facility.PxBase;
			// The first vehicle parked at this base that carries the soldier.
			GeoVehicle vehicle = pxbase.VehiclesAtBase.FirstOrDefault((GeoVehicle p) => p.Characters.Contains(this.Character));
			bool atBaseSite = pxbase.Site.Characters.Contains(this.Character);
			bool inVehicle = vehicle != null;
			if (atBaseSite)
			{
				this.CharacterLocationText.enabled = true;
				this.CharacterLocationText.GetComponent<I2.Loc.Localize>().SetTerm(pxbase.Site.SiteName.LocalizationKey);
				spotImage.sprite = this.BaseSprite;
				spotText.text = "";
				spotImage.enabled = true;
				spotImage = this.FirstLocationSpot;
				spotText = this.FirstLocationSpotText;
			}
			if (vehicle != null)
			{
				spotImage.enabled = true;
				spotImage.sprite = vehicle.Image;
				spotText.text = vehicle.VehicleID.ToString();
				// The base site name takes precedence; the vehicle name is used as the location
				// only when the soldier is not on the base site. It is null when the vehicle def
				// has no ViewElement.
				if (!atBaseSite)
				{
					this.CharacterLocationText.enabled = true;
					this.CharacterLocationText.GetComponent<I2.Loc.Localize>().SetTerm((vehicle.VehicleDef.ViewElement != null) ? vehicle.VehicleDef.ViewElement.DisplayName1.LocalizationKey : null);
				}
			}
			// With neither a base nor a vehicle, the location text is hidden, though facility
			// spots may still show.
			if (!inVehicle && !atBaseSite)
			{
				this.CharacterLocationText.enabled = false;
			}
		}

		/// <summary>
		/// Only left clicks raise OnSelected; the row leaves selection handling to the listener.
		/// </summary>
		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (eventData.button != UnityEngine.EventSystems.PointerEventData.InputButton.Left)
			{
				return;
			}
			FacilityRosterSlot.InteractHandler onSelected = this.OnSelected;
			if (onSelected == null)
			{
				return;
			}
			onSelected(this);
		}

		public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
		{
			FacilityRosterSlot.InteractHandler onPointerEntered = this.OnPointerEntered;
			if (onPointerEntered == null)
			{
				return;
			}
			onPointerEntered(this);
		}

		public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
		{
			FacilityRosterSlot.InteractHandler onPointerExited = this.OnPointerExited;
			if (onPointerExited == null)
			{
				return;
			}
			onPointerExited(this);
		}

		[LinkableUIAsset]
		public ActorClassIconElement CharacterClassIcon;

		[LinkableUIAsset]
		public Text CharacterLevel;

		[LinkableUIAsset]
		public Text CharacterName;

		[LinkableUIAsset]
		public Text CharacterLocationText;

		[LinkableUIAsset]
		public Text CharacterSubLocationText;

		[LinkableUIAsset]
		public Text CharacterStatusText;

		[LinkableUIAsset]
		public UIStatBar HPBar;

		[LinkableUIAsset]
		public Text HPValue;

		[LinkableUIAsset]
		public UIStatBar StaminaBar;

		[LinkableUIAsset]
		public Text StaminaValue;

		[LinkableUIAsset]
		public Image FirstLocationSpot;

		[LinkableUIAsset]
		public Text FirstLocationSpotText;

		[LinkableUIAsset]
		public Image SecondLocationSpot;

		[LinkableUIAsset]
		public Text SecondLocationSpotText;

		[LinkableUIAsset]
		public Image ThirdLocationSpot;

		[LinkableUIAsset]
		public Text ThirdLocationSpotText;

		[LinkableUIAsset]
		public Button ToRosterScreenBtn;

		public Sprite BaseSprite;

		public LocalizedTextBind InjuredStatusText;

		public LocalizedTextBind ReadyStatusText;

		public LocalizedTextBind TiredStatusText;

		public LocalizedTextBind ExhaustedStatusText;

		public LocalizedTextBind RecoveryTimeText;

		public LocalizedTextBind RestingTimeText;

		public LocalizedTextBind TrainingStatusText;

		public LocalizedTextBind WorkingText;

		[LinkableUIAsset]
		public Image Backround;

		[LinkableUIAsset]
		public UIColorController BackgroundColorController;

		[LinkableUIAsset]
		public UIColorController HealthColorController;

		[LinkableUIAsset]
		public UIColorController HealthValueColorController;

		[LinkableUIAsset]
		public UIColorController StaminaColorController;

		[LinkableUIAsset]
		public UIColorController StaminaValueColorController;

		[LinkableUIAsset]
		public UIColorController FirstLocationColorController;

		[LinkableUIAsset]
		public UIColorController SecondLocationColorController;

		[LinkableUIAsset]
		public UIColorController ThirdLocationColorController;

		[LinkableUIAsset]
		public UIColorController CharacterNameColorController;

		[LinkableUIAsset]
		public UIColorController ClassIconColorController;

		[LinkableUIAsset]
		public UIColorController SecondaryClassIconColorController;

		[LinkableUIAsset]
		public UIColorController LevelTextColorController;

		[LinkableUIAsset]
		public RectTransform slotTransform;

		[LinkableUIAsset]
		public RectTransform RTransform;

		private bool _selected;

		/// <summary>
		/// Component given to Init; it both decides busy state and anchors the base-wide queries.
		/// </summary>
		private UseSoldiersFacilityComponent _soldierComponent;

		/// <summary>
		/// Passes the slot itself, so listeners can read Character directly.
		/// </summary>
		public delegate void InteractHandler(FacilityRosterSlot slot);
	}
}
