/*
 * Drives the tactical HUD panel for the selected squad member. It filters the squad for the
 * scroller, fills the health and willpoint bars, action points, class names, level and
 * contribution, and passes scroller, hotkey, arrow-button and portrait clicks on as events.
 * SetSquad is the entry point: it filters the actors, refreshes the scroller, then calls
 * SetSelectedSquadMember. That method keeps _selectedActor as the one actor whose contribution
 * event is subscribed. Subscribers decide the actual switch: the arrow buttons ask
 * OnSelectConsequentCharacterEvent for the next actor and forward only a non-null result through
 * OnSquadMemberSwitched.
 */
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.View.ViewControllers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewModules
{
	public class UIModuleSquadManagement : Base.UI.UIModuleBehavior
	{
		/// <summary>
		/// Handlers return the actor to switch to; the next-soldier button passes true and the
		/// previous-soldier button passes false.
		/// </summary>
		public delegate TacticalActor OnSelectConsequentCharacter(bool forwardRotation);

		[Header("Linkable objects")]
		[Base.UI.LinkableUIAsset]
		public SquadMemberPortraitController SelectedSquadMemberPortrait;
		[Base.UI.LinkableUIAsset]
		public ValueBarElement HealthBar;
		[Base.UI.LinkableUIAsset]
		public Text HealthValue;
		[Base.UI.LinkableUIAsset]
		public ValueBarElement WillpointsBar;
		[Base.UI.LinkableUIAsset]
		public Text WillpointsValue;
		[Base.UI.LinkableUIAsset]
		public RectTransform WillPointsOverchargeIconsGroup;
		[Base.UI.LinkableUIAsset]
		public Image WillPointsOverIcon;
		[Base.UI.LinkableUIAsset]
		public SquadMemberScrollerController SquadMemberScroller;
		[Base.UI.LinkableUIAsset]
		public Button TabHotkey;
		[Base.UI.LinkableUIAsset]
		public Text APLeftValue;
		[Base.UI.LinkableUIAsset]
		public Text CharacterDescriptionText;
		public Text CharacterLevel;
		[Base.UI.LinkableUIAsset]
		public GameObject ContributionDisplay;
		[Base.UI.LinkableUIAsset]
		public Text ContributionValue;
		[Base.UI.LinkableUIAsset]
		public UIActionPoints ActionPointsBar;
		[Base.UI.LinkableUIAsset]
		public Common.View.ViewControllers.PhoenixGeneralButton PreviousSoldierButton;
		[Base.UI.LinkableUIAsset]
		public Common.View.ViewControllers.PhoenixGeneralButton NextSoldierButton;
		[Base.UI.LinkableUIAsset]
		public TacStatusDef ManualControlStatusDef;
		/// <summary>
		/// Actors carrying any of these tags are left out of the displayed squad.
		/// </summary>
		public List<GameTagDef> SkipActorsWithTags;

		[Header("Translation keys")]
		private TacticalActor _selectedActor;

		public event Action<TacticalActor> OnSquadMemberSwitched;
		public event Action<TacticalActor> OnPortraitIconClick;
		public event Action OnSwitchCharacterHotkeyClick;
		public event OnSelectConsequentCharacter OnSelectConsequentCharacterEvent;

		/// <summary>
		/// Wires each input source once. The show-contribution callback is assigned with =, so it
		/// replaces any handler already stored there instead of adding to it.
		/// </summary>
		public void Awake()
		{
			SquadMemberScroller.OnMemberSwitched += OnMemberSwitched;
			TabHotkey.onClick.AddListener(() => {OnSwitchCharacterHotkeyClick?.Invoke();});
			TacticalContribution.OnShowContributionChanged = ShowContributionHandler;

			PreviousSoldierButton.BaseButton.onClick.AddListener(() => {
				// With no subscriber, or a null answer, the click changes nothing.
				TacticalActor actor = OnSelectConsequentCharacterEvent?.Invoke(false);
				if (actor != null)
					OnMemberSwitched(actor);
			});
			NextSoldierButton.BaseButton.onClick.AddListener(() => {
				TacticalActor actor = OnSelectConsequentCharacterEvent?.Invoke(true);
				if (actor != null)
					OnMemberSwitched(actor);
			});
		}

		public void SetSquad(List<TacticalActor> actors, TacticalActor selectedActor)
		{
			// Only the scroller list is filtered; selectedActor is passed through as given and
			// still fills the detail panel.
			List<TacticalActor> squadToDisplay = actors.Where(ShouldPutActorInTheSquad).ToList();
			ContributionDisplay.SetActive(TacticalContribution.ShowContribution);
			SquadMemberScroller.SetScroller(squadToDisplay, selectedActor);
			SetSelectedSquadMember(selectedActor);
		}

		public void PlaySwitchSound()
		{
			SquadMemberScroller.PlaySquadSwitchSound();
		}

		public void UpdateSelectedActorAPValue(TacticalActor selectedActor)
		{
			int maxAP = 4;
			var apLeft = UIActionPoints.GetRoundedAPValue(selectedActor.CharacterStats.ActionPoints.Ratio);
			// The invariant culture keeps a dot as the decimal separator whatever the player's
			// locale.
			string stringValue = string.Format(CultureInfo.InvariantCulture, "{0:f1} / {1:D}", apLeft, maxAP);

			// Example: 2.5 prints as "2.5 / 4", while 3.0 or 3.05 has a fractional part under 0.1
			// and prints as the floored integer, "3 / 4".
			if (apLeft - Mathf.Floor(apLeft) < 0.1f)
			{
				stringValue = string.Format(CultureInfo.InvariantCulture, "{0:D} / {1:D}", Mathf.FloorToInt(apLeft), maxAP);
			}

			this.APLeftValue.text = stringValue;
			ActionPointsBar.SetActionPoints(selectedActor, -1);
		}

		public void UpdateApLeftValue(int apLeft)
		{
		}

		/// <summary>
		/// Order matters. Evacuated and tag-skipped actors are dropped even when manually
		/// controlled. Actors without AI evaluation are kept, and AI-evaluated ones are kept only
		/// if they carry ManualControlStatusDef.
		/// </summary>
		private bool ShouldPutActorInTheSquad(TacticalActor actor)
		{
			// first, exclude by statuses
			if (actor.Status.HasStatus<EvacuatedStatus>())
				return false;
			// then by tags
			if (actor.GameTags.Any((GameTagDef t) => SkipActorsWithTags.Contains(t)))
				return false;
			// finally, by AI status
			if (!actor.Status.HasStatus<AIEvaluationStatus>())
				return true;
			// check if marked for manual control
			if (actor.Status.HasStatus(ManualControlStatusDef))
				return true;

			return false;
		}

		private void SetSelectedSquadMember(TacticalActor actor)
		{
			// Unsubscribe from the previous actor first, so only the new actor's contribution
			// changes reach ContributionValue.
			if (_selectedActor?.Contribution != null)
				_selectedActor.Contribution.OnContributionChanged -= ActorContributionChangedHandler;

			// If Endurance is null, the whole product is null and the Health max is used instead,
			// then 0. Example: an Endurance max of 20 with a multiplier of 10 gives 200.
			float maxHealth = actor.CharacterStats.Endurance?.Max.EndValue * actor.TacticalActorBaseDef.EnduranceToHealthMultiplier ?? actor.Health?.Max.EndValue ?? 0.0f;
			// The limit is the Health max clamped against maxHealth, and the current value is
			// clamped against that limit, so the bar gets nested max, limit and current values.
			// The text rounds both numbers up.
			float limitHealth = Base.Global.ClampHigh(actor.Health?.Max.EndValue ?? 0.0f, maxHealth);
			float currentHealth = Base.Global.ClampHigh(actor.Health?.Value.EndValue ?? 0.0f, limitHealth);
			HealthBar.MaxValue = maxHealth;
			HealthBar.LimitValue = limitHealth;
			HealthBar.CurrentValue = currentHealth;
			HealthBar.UpdateValue(false);
			HealthValue.text = string.Format("{0} / {1}", Mathf.CeilToInt(currentHealth), Mathf.CeilToInt(maxHealth));

			// Actors with no willpoint maximum get a hidden bar and an empty label.
			if (actor.CharacterStats.WillPoints.Max > 0)
			{
				WillpointsBar.gameObject.SetActive(true);
				WillpointsBar.MaxValue = actor.CharacterStats.WillPoints.Max;
				WillpointsBar.LimitValue = actor.CharacterStats.WillPoints.Max;
				float willpoints = actor.CharacterStats.WillPoints.Value.EndValue;
				// Overcharge keeps the bar full and ensures one icon per whole multiple of the
				// maximum. For example, 25 with a max of 10 requests floor(2.5) = 2 icons.
				if (willpoints > actor.CharacterStats.WillPoints.Max)
				{
					WillpointsBar.CurrentValue = actor.CharacterStats.WillPoints.Max;
					WillPointsOverchargeIconsGroup.gameObject.SetActive(true);
					Base.UI.UIUtil.EnsureActiveComponentsInContainer(WillPointsOverchargeIconsGroup, WillPointsOverIcon, Mathf.FloorToInt(willpoints / (float)actor.CharacterStats.WillPoints.Max));
				}
				else
				{
					WillpointsBar.CurrentValue = willpoints;
					WillPointsOverchargeIconsGroup.gameObject.SetActive(false);
				}
				WillpointsBar.OverchargeValue = 0f;
				WillpointsBar.UpdateValue(false);
				WillpointsValue.text = string.Format("{0} / {1}", Mathf.CeilToInt(willpoints).ToString(), actor.CharacterStats.WillPoints.IntMax);
			}
			else
			{
				WillpointsBar.gameObject.SetActive(false);
				WillpointsValue.text = string.Empty;
			}
			
			SelectedSquadMemberPortrait.SetActor(actor);
			_selectedActor = actor;

			if (_selectedActor?.Contribution != null)
			{
				_selectedActor.Contribution.OnContributionChanged += ActorContributionChangedHandler;
				// The immediate call fills the label without waiting for the next change event.
				ActorContributionChangedHandler(actor.Contribution);
			}

			// Runs only when Contribution is set.
			if (ContributionDisplay.activeInHierarchy && actor.Contribution != null)
				ActorContributionChangedHandler(actor.Contribution);

			// class display
			List<string> classNames = new List<string>();
			foreach (ViewElementDef viewDef in actor.ClassViewElementDefs)
			{
				classNames.Add(viewDef.DisplayName2.Localize());
			}
			// Class names are joined with a backslash. Description and level are shown only for
			// actors with level progression.
			string value = string.Join("\\", classNames);
			if (actor.LevelProgression != null)
			{
				CharacterDescriptionText.gameObject.SetActive(true);
				CharacterDescriptionText.text = value ?? "";
				CharacterLevel.text = actor.LevelProgression.Level.ToString();
			}
			else
			{
				CharacterDescriptionText.gameObject.SetActive(false);
			}

			// only the selected member's portrait reacts to clicks
			SquadMemberScrollerElement[] components = SquadMemberScroller.PrimaryPortraitsContainer.GetComponentsInChildren<SquadMemberScrollerElement>();
			foreach (SquadMemberScrollerElement element in components)
			{
				// Clearing every element first means no earlier selection keeps a click handler;
				// only the portrait holding the selected actor is reassigned.
				element.SoldierPortrait.OnPortraitClicked = null;
				if (element.Actor == actor)
					element.SoldierPortrait.OnPortraitClicked = OnPortraitClickedHandler;
			}
		}

		/// <summary>
		/// Sets contribution display visibility based on TacticalContribution.ShowContribution value.
		/// </summary>
		private void ShowContributionHandler()
		{
			// Showing needs both the global flag and a selected actor that has a contribution.
			if (TacticalContribution.ShowContribution && _selectedActor?.Contribution != null)
			{
				ContributionDisplay.SetActive(true);
				ActorContributionChangedHandler(_selectedActor.Contribution);
			}
			else
				ContributionDisplay.SetActive(false);
		}

		/// <summary>
		/// Updates the displayed contribution value.
		/// </summary>
		private void ActorContributionChangedHandler(TacticalContribution contribution)
		{
			ContributionValue.text = contribution.Contribution.ToString();
		}
		
		private void OnMemberSwitched(TacticalActor actor)
		{
			OnSquadMemberSwitched?.Invoke(actor);
		}

		private void OnPortraitClickedHandler()
		{
			OnPortraitIconClick?.Invoke(_selectedActor);
		}
	}
}
