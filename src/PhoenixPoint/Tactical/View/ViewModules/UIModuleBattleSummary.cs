/*
 * Drives the end-of-mission summary screen, which lists the faction's soldiers and visible
 * objectives and reveals them with staged animations and sounds. Initialize builds every row
 * hidden at zero alpha, fills in the mission texts and totals, and registers a one-shot handler
 * for an animation event. When that event fires, soldier rows and objective rows start fading in
 * in parallel, and the two total rows follow once both sequences end. Every coroutine goes through
 * StartCrt into a shared list. StopRunningCrts stops everything in that list and snaps all rows to
 * their finished look; hiding the screen, leaving it and StopAnimations all call it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Entities.Animations;
using Base.Eventus;
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using PhoenixPoint.Tactical.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PhoenixPoint.Tactical.View.ViewModules
{
	public class UIModuleBattleSummary : UIModuleBehavior
	{
		public TacticalViewContext Context { get; set; }

		/// <summary>
		/// Hiding mid-reveal must not leave rows half faded, so running coroutines are stopped and
		/// the rows jump to their final state.
		/// </summary>
		protected override void OnHide()
		{
			base.OnHide();
			this.StopRunningCrts();
		}

		public void BackToGeoscape()
		{
			// Both animation handlers are removed before anything else, so an animation event that
			// arrives late cannot start a new reveal or sound after the screen has begun closing.
			this.AnimEventReceiver.RemoveEvent(_startAnimationsEventID, this._startProgressBarAnimations);
			this.AnimEventReceiver.RemoveEvent(_uiSoundEventID, new Action<AnimationEvent>(this.PlaySound));
			this.StopRunningCrts();
			this.Context.Eventus.PlayEventDirect(this.CloseSummaryEventDef, this);
			// The handler is optional. When none is assigned, the close event is still played and
			// the method simply returns.
			Action backToGeoscapeHandler = this.BackToGeoscapeHandler;
			if (backToGeoscapeHandler == null)
			{
				return;
			}
			backToGeoscapeHandler();
		}

		public void Initialize(TacticalFaction faction, TacMissionTypeDef missionType)
		{
			// The total is rebuilt from zero on each call because InitObjectiveElement adds to it
			// while objective rows are created.
			this._totalExperience = 0;
			// Sort key: living actors with a progression use their negated earned XP, dead ones
			// use 1, and actors without progression use 2. For example, earned 30 gives -30 and
			// earned 10 gives -10, so the order is 30, 10, then the dead, then those without
			// progression.
			IOrderedEnumerable<TacticalActor> orderedEnumerable = this.GetShowTacticalActors(faction).OrderBy((TacticalActor x) => (x.LevelProgression != null) ? (!x.IsDead ? (-x.LevelProgression.ExperienceEarned) : 1) : 2);
			IList<FactionObjective> showFactionObjectives = this.GetShowFactionObjectives(faction);
			List<SoldierResultElement> soldierResultElements = new List<SoldierResultElement>();
			// Elements are collected in the sorted order, so SoldierResultsCrt reveals them in
			// that same order. Each row starts fully transparent until its reveal runs.
			this.SoldierResultContainer.EnsureActiveComponentsInContainer(this.SoldierResultPrefab, orderedEnumerable, delegate(SoldierResultElement element, TacticalActor actor)
			{
				soldierResultElements.Add(element);
				this.InitSoldierElement(element, actor);
				element.GetComponent<CanvasGroup>().alpha = 0f;
			});
			List<ObjectiveResultElement> objectiveResults = new List<ObjectiveResultElement>();
			// Creating each objective row adds its XP to _totalExperience. That is why the total
			// text is written only after this call.
			this.ObjectivesResultContainer.EnsureActiveComponentsInContainer(this.ObjectiveResultPrefab, showFactionObjectives, delegate(ObjectiveResultElement element, FactionObjective objective)
			{
				this.InitObjectiveElement(element, objective);
				objectiveResults.Add(element);
				element.GetComponent<CanvasGroup>().alpha = 0f;
			});
			this.TotalExperienceRow.GetComponent<CanvasGroup>().alpha = 0f;
			this.TotalSkillPointRow.GetComponent<CanvasGroup>().alpha = 0f;
			this.MissionTypeText.GetComponent<Localize>().Term = missionType.TypeName.LocalizationKey;
			// The heading depends on the viewer faction's state, while the won or defeated sound
			// below depends on the faction passed in.
			if (this.Context.View.ViewerFaction.State == TacFactionState.Won)
			{
				this.MissionResultText.mTerm = this.MissionCompletedKey;
			}
			else
			{
				this.MissionResultText.mTerm = this.MissionFailedKey;
			}
			this.TotalSkillPoints.text = faction.Skillpoints.ToString();
			this.TotalExperience.text = this._totalExperience.ToString();
			// Any state other than Defeated, including one still in progress, plays the won event.
			if (faction.State == TacFactionState.Defeated)
			{
				this.Context.Eventus.PlayEventDirect(this.FactionDefeatedEventDef, this);
			}
			else
			{
				this.Context.Eventus.PlayEventDirect(this.FactionWonEventDef, this);
			}
			// The handler is stored in a field so it can unregister itself and so BackToGeoscape
			// can remove it. It starts the reveal at most once per registration.
			this._startProgressBarAnimations = delegate(AnimationEvent e)
			{
				IUpdateable soldierReveal = this.StartCrt(this.SoldierResultsCrt(soldierResultElements));
				IUpdateable objectiveReveal = this.StartCrt(this.ObjectiveResultsCrt(objectiveResults));
				// Soldier and objective reveals run side by side. RevealResults starts the totals
				// only after both have finished.
				this.StartCrt(this.RevealResults(Global.Enumerate(new IUpdateable[]
				{
					soldierReveal,
					objectiveReveal
				})));
				this.AnimEventReceiver.RemoveEvent(_startAnimationsEventID, this._startProgressBarAnimations);
			};
			this.AnimEventReceiver.AddEvent(_startAnimationsEventID, this._startProgressBarAnimations);
			this.AnimEventReceiver.AddEvent(_uiSoundEventID, new Action<AnimationEvent>(this.PlaySound));
		}

		public void StopAnimations()
		{
			this.StopRunningCrts();
		}

		/// <summary>
		/// Animation events tagged as UI sound carry their event definition in
		/// objectReferenceParameter. Events holding any other object are ignored.
		/// </summary>
		private void PlaySound(AnimationEvent animationEvent)
		{
			UIEventDef uieventDef = animationEvent.objectReferenceParameter as UIEventDef;
			if (uieventDef != null)
			{
				this.Context.Eventus.PlayEventDirect(uieventDef, this);
			}
		}

		private IList<FactionObjective> GetShowFactionObjectives(TacticalFaction faction)
		{
			// Objectives flagged as hidden from the summary get no row and add nothing to the
			// experience total.
			return faction.Objectives.Where((FactionObjective f) => !f.IsUiSummaryHidden).ToList<FactionObjective>();
		}

		private IList<TacticalActor> GetShowTacticalActors(TacticalFaction faction)
		{
			// Actors carrying any SpawnedActorTagDef tag are left out of the summary.
			return (from actor in faction.GetOwnedActors<TacticalActor>()
			where !actor.GameTags.Any((GameTagDef tag) => tag is SpawnedActorTagDef)
			select actor).ToList<TacticalActor>();
		}

		private void InitSoldierElement(SoldierResultElement element, TacticalActor actor)
		{
			element.Initialize(actor);
			element.SetBackgroundColor(this.SoldierSummaryBackgroundColorsDef.PrimaryUIColor);
		}

		private void InitObjectiveElement(ObjectiveResultElement element, FactionObjective objective)
		{
			element.Initialize(objective);
			this._totalExperience += element.Experience;
		}

		/// <summary>
		/// Each fade is started without waiting for it to finish, so objective rows appear
		/// staggered by RevealDelay and overlap one another. The coroutine ends one delay after the
		/// last start.
		/// </summary>
		private IEnumerator<NextUpdate> ObjectiveResultsCrt(IEnumerable<ObjectiveResultElement> objectiveResultElements)
		{
			foreach (ObjectiveResultElement ore in objectiveResultElements)
			{
				this.StartCrt(this.CurveAnimation<ObjectiveResultElement>(this.RevealAnimationCurve, ore, delegate(ObjectiveResultElement element, float value)
				{
					element.GetComponent<CanvasGroup>().alpha = Mathf.Clamp01(value);
				}, null, null));
				yield return NextUpdate.Seconds(this.RevealDelay);
			}
			yield break;
		}

		/// <summary>
		/// Waits for the given coroutines in sequence. It then fades in the experience row, and the
		/// skill point row one RevealDelay later.
		/// </summary>
		private IEnumerator<NextUpdate> RevealResults(IEnumerable<IUpdateable> coroutinesToWaitFor)
		{
			foreach (IUpdateable updateable in coroutinesToWaitFor)
			{
				yield return NextUpdate.WaitFor(updateable);
			}
			this.StartCrt(this.CurveAnimation<Transform>(this.RevealAnimationCurve, this.TotalExperienceRow, delegate(Transform row, float value)
			{
				row.GetComponent<CanvasGroup>().alpha = Mathf.Clamp01(value);
			}, null, null));
			yield return NextUpdate.Seconds(this.RevealDelay);
			this.StartCrt(this.CurveAnimation<Transform>(this.RevealAnimationCurve, this.TotalSkillPointRow, delegate(Transform row, float value)
			{
				row.GetComponent<CanvasGroup>().alpha = Mathf.Clamp01(value);
			}, null, null));
			yield break;
		}

		private IEnumerator<NextUpdate> SoldierResultsCrt(IEnumerable<SoldierResultElement> soldierResultElements)
		{
			foreach (SoldierResultElement element in soldierResultElements)
			{
				// The list scrolls to each row before it is revealed, so rows further down come
				// into view.
				this.ScrollController.ScrollToElement(element.transform as RectTransform);
				this.StartCrt(this.RevealSoldierResult(element));
				yield return NextUpdate.Seconds(this.RevealDelay);
			}
			yield break;
		}

		/// <summary>
		/// Places the XP bar at sliderValue within the span of its current level. The bar runs from
		/// the total XP of that level to the total XP of the next level. At MaxLevel both bounds
		/// move down one level, so a maxed soldier sees the last level's span instead of a range
		/// past the end. The "+N" label is floor(sliderValue) minus ExperienceReference. For
		/// example, 250.7 with a reference of 200 shows "+50".
		/// </summary>
		private void SetProgressSlider(SoldierResultElement soldierResultElement, float sliderValue, Color color)
		{
			LevelProgression levelProgression = soldierResultElement.Actor.LevelProgression;
			int level = levelProgression.Def.GetLevel(Mathf.FloorToInt(sliderValue));
			int nextLevel = level + 1;
			if (level == levelProgression.Def.MaxLevel)
			{
				level--;
				nextLevel--;
			}
			soldierResultElement.SetCurrentExperience(levelProgression.Def.GetXpForCurrentLevel(Mathf.FloorToInt(sliderValue)), levelProgression.Def.GetXpForLevel(nextLevel));
			soldierResultElement.SetCurrentExperienceColor(color);
			soldierResultElement.LevelProgress.minValue = (float)levelProgression.Def.GetTotalXpForLevel(level);
			soldierResultElement.LevelProgress.maxValue = (float)levelProgression.Def.GetTotalXpForLevel(nextLevel);
			soldierResultElement.LevelProgress.value = sliderValue;
			soldierResultElement.LevelProgress.fillRect.GetComponent<Image>().color = color;
			soldierResultElement.EarnedExperience.text = string.Format("+{0}", Mathf.FloorToInt(sliderValue - levelProgression.ExperienceReference));
		}

		private IEnumerator<NextUpdate> RevealSoldierResult(SoldierResultElement soldierResultElement)
		{
			Timing timing = this.Context.LevelController.Timing;
			SoldierResultElement.StatusType soldierStatus = soldierResultElement.GetSoldierStatus();
			soldierResultElement.SetStatus(soldierStatus);
			// A level-up status is held back as Default while the bar fills, and is applied once
			// the fill animation has finished.
			if (soldierStatus == SoldierResultElement.StatusType.LevelUp)
			{
				soldierResultElement.SetStatus(SoldierResultElement.StatusType.Default);
			}
			LevelProgression levelProgression = soldierResultElement.Actor.LevelProgression;
			if (levelProgression != null)
			{
				soldierResultElement.Level.text = string.Format("{0}", levelProgression.Def.GetLevel(levelProgression.ExperienceReference));
				// The bar starts at the reference XP in the secondary color. Actors without a
				// progression skip every bar step and only fade in.
				this.SetProgressSlider(soldierResultElement, soldierResultElement.Actor.LevelProgression.ExperienceReference, this.ProgressBarColorsDef.SecondaryUIColor);
			}
			CanvasGroup canvasGroupRoot = soldierResultElement.GetComponent<CanvasGroup>();
			// The fade is yielded through timing.Call, so the appear sound and the bar fill follow
			// it in order.
			yield return timing.Call(this.CurveAnimation<SoldierResultElement>(this.RevealAnimationCurve, soldierResultElement, delegate(SoldierResultElement element, float value)
			{
				canvasGroupRoot.alpha = Mathf.Clamp01(value);
			}, null, null), null);
			if (soldierResultElement.AppearSound.IsValid())
			{
				soldierResultElement.AppearSound.Post(soldierResultElement.gameObject);
			}
			if (levelProgression != null)
			{
				// The starting level is tracked so each level boundary crossed during the fill is
				// handled exactly once.
				int lastLevel = levelProgression.Def.GetLevel(levelProgression.ExperienceReference);
				IUpdateable levelUpUpdateable = null;
				yield return timing.Call(this.CurveAnimation<SoldierResultElement>(this.ProgressBarAnimationCurve, soldierResultElement, delegate(SoldierResultElement element, float value)
				{
					float blend = Mathf.Clamp01(value);
					// Linear blend from the reference XP to the current XP. For example, a blend
					// of 0.5 with reference 100 and experience 300 gives 200.
					float experience = (1f - blend) * levelProgression.ExperienceReference + blend * levelProgression.Experience;
					int level = levelProgression.Def.GetLevel(Mathf.FloorToInt(experience));
					if (lastLevel < level)
					{
						lastLevel = level;
						element.Level.transform.localScale = Vector3.one;
						element.Level.text = string.Format("{0}", level);
						// Crossing a level restarts the level label's pop-in animation, stopping
						// the previous one so only one scales the label at a time.
						if (levelUpUpdateable != null)
						{
							levelUpUpdateable.Stop(null);
							levelUpUpdateable = null;
						}
						levelUpUpdateable = this.StartCrt(this.CurveAnimation<SoldierResultElement>(this.LevelUpAnimationCurve, element, delegate(SoldierResultElement elem, float val)
						{
							elem.Level.transform.localScale = val * Vector3.one;
						}, null, null));
					}
					// The bar color moves from the secondary to the primary color as the blend
					// goes from 0 to 1.
					Color color = (1f - blend) * this.ProgressBarColorsDef.SecondaryUIColor + blend * this.ProgressBarColorsDef.PrimaryUIColor;
					this.SetProgressSlider(soldierResultElement, experience, color);
				}, delegate
				{
					if (this.ProgressBarStart.IsValid())
					{
						this.ProgressBarStart.Post(soldierResultElement.gameObject);
					}
				}, delegate
				{
					if (this.ProgressBarStop.IsValid())
					{
						this.ProgressBarStop.Post(soldierResultElement.gameObject);
					}
				}), null);
				// After the fill, the real level-up status is shown. Its icon scales in, and the
				// row background pulses along BackgroundBlinkCurve.
				if (soldierStatus == SoldierResultElement.StatusType.LevelUp)
				{
					soldierResultElement.SetStatus(soldierStatus);
					this.StartCrt(this.CurveAnimation<SoldierResultElement>(this.LevelUpAnimationCurve, soldierResultElement, delegate(SoldierResultElement element, float value)
					{
						element.Status.transform.localScale = value * Vector3.one;
					}, null, null));
					this.StartCrt(this.CurveAnimation<SoldierResultElement>(this.BackgroundBlinkCurve, soldierResultElement, delegate(SoldierResultElement element, float value)
					{
						float blend = Mathf.Clamp01(value);
						Color backgroundColor = (1f - blend) * this.SoldierSummaryBackgroundColorsDef.PrimaryUIColor + blend * this.SoldierSummaryBackgroundColorsDef.SecondaryUIColor;
						soldierResultElement.SetBackgroundColor(backgroundColor);
					}, null, null));
				}
				AK.Wwise.Event @event = null;
				SoldierResultElement.StatusType statusType = soldierStatus;
				// Dead and Destroyed post the KIA sound, LevelUp posts the level-up sound, and
				// Injured and Damaged post the injured sound. Any other status plays nothing.
				switch (statusType)
				{
				case SoldierResultElement.StatusType.Dead:
				case SoldierResultElement.StatusType.Destroyed:
					@event = this.SoldierKIA;
					break;
				case SoldierResultElement.StatusType.LevelUp:
					@event = this.SoldierLevelUp;
					break;
				default:
					if (statusType == SoldierResultElement.StatusType.Injured || statusType == SoldierResultElement.StatusType.Damaged)
					{
						@event = this.SoldierInjured;
					}
					break;
				}
				if (@event != null && @event.IsValid())
				{
					@event.Post(soldierResultElement.gameObject);
				}
			}
			yield break;
		}

		/// <summary>
		/// Sets the look a row has after its full animation: fully visible, unscaled, showing its
		/// real status, with the primary background. When the actor has a progression, the bar
		/// shows the full current XP in the primary color.
		/// </summary>
		private void SetSoldierRowToFinalState(SoldierResultElement soldierResultElement)
		{
			soldierResultElement.GetComponent<CanvasGroup>().alpha = 1f;
			soldierResultElement.Level.transform.localScale = Vector3.one;
			soldierResultElement.Status.transform.localScale = Vector3.one;
			soldierResultElement.SetStatus(soldierResultElement.GetSoldierStatus());
			soldierResultElement.SetBackgroundColor(this.SoldierSummaryBackgroundColorsDef.PrimaryUIColor);
			LevelProgression levelProgression = soldierResultElement.Actor.LevelProgression;
			if (levelProgression == null)
			{
				return;
			}
			this.SetProgressSlider(soldierResultElement, levelProgression.Experience, this.ProgressBarColorsDef.PrimaryUIColor);
		}

		private void SetObjectiveRowToFinalState(ObjectiveResultElement objectiveResultElement)
		{
			objectiveResultElement.GetComponent<CanvasGroup>().alpha = 1f;
		}

		private IUpdateable StartCrt(IEnumerator<NextUpdate> crt)
		{
			// Every started coroutine is recorded so StopRunningCrts can stop it. Entries stay in
			// the list until that method clears it.
			IUpdateable updateable = this.Context.LevelController.Timing.Start(crt, null);
			this._runningCoroutines.Add(updateable);
			return updateable;
		}

		private void StopRunningCrts()
		{
			// With nothing recorded, the method returns at once and leaves every row untouched,
			// including rows still at zero alpha.
			if (this._runningCoroutines.IsEmpty<IUpdateable>())
			{
				return;
			}
			foreach (IUpdateable updateable in this._runningCoroutines)
			{
				updateable.Stop(null);
			}
			this._runningCoroutines.Clear();
			foreach (SoldierResultElement soldierResult in this.SoldierResultContainer.GetComponentsInChildren<SoldierResultElement>())
			{
				this.SetSoldierRowToFinalState(soldierResult);
			}
			foreach (ObjectiveResultElement objectiveResult in this.ObjectivesResultContainer.GetComponentsInChildren<ObjectiveResultElement>())
			{
				this.SetObjectiveRowToFinalState(objectiveResult);
			}
			this.TotalExperienceRow.GetComponent<CanvasGroup>().alpha = 1f;
			this.TotalSkillPointRow.GetComponent<CanvasGroup>().alpha = 1f;
		}

		/// <summary>
		/// Runs a callback each frame with the curve value at the elapsed level time. The duration
		/// is the span between the first and last keys, for example 0.5 seconds for keys at 0 and
		/// 0.5. Elapsed time counts from zero, not from the first key's time.
		/// </summary>
		private IEnumerator<NextUpdate> CurveAnimation<T>(AnimationCurve animationCurve, T element, Action<T, float> action, Action onStart = null, Action onEnd = null)
		{
			Timing timing = this.Context.LevelController.Timing;
			float duration = animationCurve.keys[animationCurve.length - 1].time - animationCurve.keys[0].time;
			float startingTime = (float)timing.Now;
			float localTime = 0f;
			if (onStart != null)
			{
				onStart();
			}
			while (localTime < duration)
			{
				float value = animationCurve.Evaluate(localTime);
				action(element, value);
				yield return NextUpdate.NextFrame;
				localTime = (float)(timing.Now - (TimeUnit)startingTime);
			}
			// After the loop, the last key's value is applied exactly, so the element ends on the
			// final value even when a frame overshoots. When the duration is zero or less, this is
			// the only value applied.
			action(element, animationCurve.keys[animationCurve.length - 1].value);
			if (onEnd != null)
			{
				onEnd();
			}
			yield break;
		}

		/// <summary>
		/// Name of the animation event that starts the reveal. It must match the event name used in
		/// the screen's animation.
		/// </summary>
		private const string _startAnimationsEventID = "StartProgressBarAnimations";

		/// <summary>
		/// Name of the animation event whose object parameter carries a UI sound for PlaySound.
		/// </summary>
		private const string _uiSoundEventID = "UISoundEvent";

		[Header("Linkable objects")]
		[LinkableUIAsset]
		public AnimEventReceiver AnimEventReceiver;

		[LinkableUIAsset]
		public SoldierResultElement SoldierResultPrefab;

		[LinkableUIAsset]
		public Transform SoldierResultContainer;

		[LinkableUIAsset]
		public ObjectiveResultElement ObjectiveResultPrefab;

		[LinkableUIAsset]
		public Transform ObjectivesResultContainer;

		[LinkableUIAsset]
		public Text MissionTypeText;

		[LinkableUIAsset]
		public Text MainButtonText;

		/// <summary>
		/// Localization term shown in MissionResultText when the viewer faction won.
		/// MissionFailedKey is used for every other state.
		/// </summary>
		public string MissionCompletedKey;

		public string MissionFailedKey;

		[LinkableUIAsset]
		public Localize MissionResultText;

		[LinkableUIAsset]
		public Text TotalSkillPoints;

		[LinkableUIAsset]
		public Text TotalExperience;

		[LinkableUIAsset]
		public Transform TotalExperienceRow;

		[LinkableUIAsset]
		public Transform TotalSkillPointRow;

		[LinkableUIAsset]
		public VerticalScrollRectScroller ScrollController;

		public UIEventDef FactionWonEventDef;

		public UIEventDef FactionDefeatedEventDef;

		public UIEventDef CloseSummaryEventDef;

		/// <summary>
		/// Invoked last by BackToGeoscape, after the close event. It may be left null.
		/// </summary>
		public Action BackToGeoscapeHandler;

		[Header("Animation Controls")]
		public AnimationCurve ProgressBarAnimationCurve;

		public AnimationCurve RevealAnimationCurve;

		public AnimationCurve LevelUpAnimationCurve;

		public AnimationCurve BackgroundBlinkCurve;

		/// <summary>
		/// Seconds between the starts of consecutive row reveals, and between the two total rows.
		/// </summary>
		public float RevealDelay;

		[LinkableUIAsset]
		public UIColorsDef ProgressBarColorsDef;

		[LinkableUIAsset]
		public UIColorsDef SoldierSummaryBackgroundColorsDef;

		[Header("Sound Effects")]
		public AK.Wwise.Event ProgressBarStart;

		public AK.Wwise.Event ProgressBarStop;

		public AK.Wwise.Event SoldierLevelUp;

		public AK.Wwise.Event SoldierInjured;

		public AK.Wwise.Event SoldierKIA;

		/// <summary>
		/// Sum of the experience of all shown objective rows, rebuilt by each Initialize call.
		/// </summary>
		private int _totalExperience;

		private readonly List<IUpdateable> _runningCoroutines = new List<IUpdateable>();

		/// <summary>
		/// The registered start handler, kept so the same delegate instance can be passed to
		/// RemoveEvent.
		/// </summary>
		private Action<AnimationEvent> _startProgressBarAnimations;
	}
}
