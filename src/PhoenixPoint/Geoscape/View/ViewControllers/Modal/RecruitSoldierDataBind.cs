/*
 * Fills the haven recruit modal from a Data object, the haven plus the vehicle that triggered the
 * visit, read from the parent UIModal on each show. It picks the title and background by whether
 * the haven's available recruit is a vehicle or a human, and a matching RecruitVisuals entry can
 * override the background. It shows the recruit's name, class icons, level and cost.
 * ValidateRecruit then decides whether the confirm button is enabled; when it is not, the button
 * text is the name of the blocking state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	[RequireComponent(typeof(global::PhoenixPoint.Common.View.ViewControllers.UIModal))]
	public class RecruitSoldierDataBind : MonoBehaviour
	{
		/// <summary>
		/// Optional per-class background overrides; the first entry whose ClassDef equals the
		/// recruit's class wins.
		/// </summary>
		public List<RecruitVisualsBind> RecruitVisuals = new List<RecruitVisualsBind>();

		public Text HavenTypeText;

		public Text TitleText;

		public Text MaterialsPriceText;

		public Text TechPriceText;

		public Text FoodPriceText;

		public SoldierSlotController ActorInfo;

		public Button ConfirmButton;

		public Text ConfirmationButtonText;

		public Sprite SoldierPortraitsImage;

		public Sprite ArmadiloImage;

		public Image BackgroundImageHolder;

		public LocalizedTextBind AvailableRecruitTextKey;

		public LocalizedTextBind SoldierRecruitmentTextKey;

		public LocalizedTextBind ArmadilloRecruitmentTextKey;

		public LocalizedTextBind HavenTypeTextKey;

		private global::PhoenixPoint.Common.View.ViewControllers.UIModal _modal;

		private Data _data;

		private void Awake()
		{
			_modal = GetComponentInParent<global::PhoenixPoint.Common.View.ViewControllers.UIModal>();
			_modal.OnModalShow += ModalShowHandler;
		}

		private void ModalShowHandler()
		{
			_data = (Data)_modal.Data;
			// A recruit that is neither vehicle nor human keeps the previous title and background
			// unless RecruitVisuals matches it.
			if (_data.Haven.AvailableRecruit.ClassDef.IsVehicle)
			{
				TitleText.text = ArmadilloRecruitmentTextKey.Localize();
				BackgroundImageHolder.sprite = ArmadiloImage;
			}
			else if (_data.Haven.AvailableRecruit.ClassDef.IsHuman)
			{
				TitleText.text = SoldierRecruitmentTextKey.Localize();
				BackgroundImageHolder.sprite = SoldierPortraitsImage;
			}
			RecruitVisualsBind recruitVisualsBind = RecruitVisuals.FirstOrDefault((RecruitVisualsBind p) => p.ClassDef == _data.Haven.AvailableRecruit.ClassDef);
			if (recruitVisualsBind != null)
			{
				BackgroundImageHolder.sprite = recruitVisualsBind.Image;
			}
			HavenTypeText.text = string.Format(HavenTypeTextKey.Localize(), _data.Haven.Site.Owner.Def.Name.Localize().ToUpper());
			ActorInfo.NameLabel.text = _data.Haven.AvailableRecruit.GetName();
			ActorInfo.IconElement.SetClassIcons(_data.Haven.AvailableRecruit.GetClassViewElementDefs());
			// With no progression there is no level to show, so the label is hidden rather than
			// left showing an old value.
			if (_data.Haven.AvailableRecruit.Progression == null)
			{
				ActorInfo.LevelLabel.gameObject.SetActive(value: false);
			}
			else
			{
				ActorInfo.LevelLabel.gameObject.SetActive(value: true);
				ActorInfo.LevelLabel.text = _data.Haven.AvailableRecruit.Progression.LevelProgression.Level.ToString();
			}
			// Cost depends on the owner of the triggering vehicle, or on the Phoenix faction when
			// there is no triggering vehicle.
			ResourcePack recruitCost = _data.Haven.GetRecruitCost((_data.TriggeredVehicle != null) ? _data.TriggeredVehicle.Owner : _data.Haven.Site.GeoLevel.PhoenixFaction);
			// Costs are shown as rounded values, and the food label shows the Supplies resource.
			MaterialsPriceText.text = recruitCost.ByResourceType(ResourceType.Materials).RoundedValue.ToString();
			TechPriceText.text = recruitCost.ByResourceType(ResourceType.Tech).RoundedValue.ToString();
			FoodPriceText.text = recruitCost.ByResourceType(ResourceType.Supplies).RoundedValue.ToString();
			AbilityDisabledState abilityDisabledState = ValidateRecruit();
			if (abilityDisabledState == AbilityDisabledState.NotDisabled)
			{
				ConfirmButton.interactable = true;
				ConfirmationButtonText.text = AvailableRecruitTextKey.Localize();
			}
			else
			{
				ConfirmButton.interactable = false;
				// The disabled reason is shown as the enum member's name, not as a localized
				// string.
				ConfirmationButtonText.text = abilityDisabledState.ToString();
			}
			ConfirmButton.GetComponent<PhoenixGeneralButton>().ResetButtonAnimations();
		}

		/// <summary>
		/// Checks run in a fixed order and the first failure is returned. The order is: no
		/// triggering vehicle, then base capacity when the vehicle belongs to a GeoPhoenixFaction,
		/// then free room in the vehicle, then the Phoenix wallet. For example, SoldierCapacity 8
		/// with 8 soldiers blocks a human recruit even if the vehicle has room.
		/// </summary>
		private AbilityDisabledState ValidateRecruit()
		{
			if (_data.TriggeredVehicle == null)
			{
				return AbilityDisabledState.CantRecruitWhileTravelling;
			}
			if (_data.TriggeredVehicle.Owner is GeoPhoenixFaction)
			{
				GeoPhoenixFaction geoPhoenixFaction = (GeoPhoenixFaction)_data.TriggeredVehicle.Owner;
				if (_data.Haven.AvailableRecruit.ClassDef.IsHuman && geoPhoenixFaction.SoldierCapacity <= geoPhoenixFaction.Soldiers.Count())
				{
					return AbilityDisabledState.NotEnoughLivinQuartersSpaceForRecruitSoldier;
				}
				if (_data.Haven.AvailableRecruit.ClassDef.IsVehicle && geoPhoenixFaction.GroundVehicleCapacity <= geoPhoenixFaction.GroundVehicles.Count())
				{
					return AbilityDisabledState.NotEnoughVehicleSpaceForRecruitVehicle;
				}
			}
			// Free room is MaxCharacterSpace minus UsedCharacterSpace. With 6 and 5, a recruit
			// occupying 1 fits (1 < 1 is false), but one occupying 2 does not.
			if (_data.TriggeredVehicle.MaxCharacterSpace - _data.TriggeredVehicle.UsedCharacterSpace < _data.Haven.AvailableRecruit.OccupingSpace)
			{
				if (_data.Haven.AvailableRecruit.ClassDef.IsVehicle)
				{
					return AbilityDisabledState.NotEnoughSpaceForRecruitVehicle;
				}
				return AbilityDisabledState.NotEnoughSpaceForRecruitSoldier;
			}
			// The cost is computed for the vehicle's owner but checked against the Phoenix
			// faction's wallet.
			ResourcePack recruitCost = _data.Haven.GetRecruitCost(_data.TriggeredVehicle.Owner);
			if (!_data.Haven.Site.GeoLevel.PhoenixFaction.Wallet.HasResources(recruitCost))
			{
				return AbilityDisabledState.NotEnoughResourcesToRecruitSoldier;
			}
			return AbilityDisabledState.NotDisabled;
		}

		[Serializable]
		public class RecruitVisualsBind
		{
			public TacUnitClassDef ClassDef;

			public Sprite Image;
		}

		/// <summary>
		/// Payload expected in the modal's Data. A null TriggeredVehicle blocks recruiting, and
		/// prices are then computed for the Phoenix faction.
		/// </summary>
		public class Data
		{
			public GeoHaven Haven;

			public GeoVehicle TriggeredVehicle;
		}
	}
}
