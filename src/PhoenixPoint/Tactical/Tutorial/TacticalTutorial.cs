/*
 * Runs a scripted tactical tutorial as a coroutine on the game's Timing. One live instance waits
 * for the level and its first playing turn, then runs the step sequence that a derived class
 * supplies. Most Wait* helpers first lock the game down to a single step: they narrow the allowed
 * input actions through InputSetDef, disable HUD modules, pin ForcedSelectionTarget and place
 * arrows or ground markers. They then poll once per frame until the player completes the step, and
 * finally restore default input and re-enable the modules. Guided-ability steps subscribe to the
 * level's ability events and detach those handlers before returning. The class also caches actors
 * by deploy zone, hides and restores abilities, raises health floors and builds forced AI actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.AI;
using Base.Core;
using Base.Cameras;
using Base.Entities.Abilities;
using Base.Input;
using Base.UI;
using Base.Utils.Maths;
using I2.Loc;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.AI.Actions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.View.ViewModules;
using PhoenixPoint.Tactical.View.ViewStates;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.Tutorial
{
	/// <summary>
	/// Abstract base that a derived class completes through TutorialSequence, by composing the
	/// protected Wait* coroutines with popups. Only the first instance to wake stays alive. Every
	/// step helper reads _view, _level and _input, so none of them may run before Initialization
	/// has filled those fields.
	/// </summary>
	public abstract class TacticalTutorial : MonoBehaviour
	{
		/// <summary>
		/// Input set handed to the InputController as the only override. Every step rewrites its
		/// action list, and OnDestroy empties it.
		/// </summary>
		public InputSetDef InputSetDef;
		/// <summary>
		/// Localized objective texts shown for each guided step. SetObjective drops them whenever
		/// the objectives module is using mission objectives.
		/// </summary>
		public TacticalTutorialObjectivesDataDef ObjectivesData;
		
		/// <summary>
		/// Read only once the first turn is playing. When false, Initialization still adjusts the
		/// UI, but it never installs the tutorial input set, never disables saving and never starts
		/// TutorialSequence.
		/// </summary>
		public bool IsEnabled = true;
		
		/// <summary>
		/// One reusable bind behind GetLocalizedString. Each call overwrites its key, so a caller
		/// must take the returned string before making the next call.
		/// </summary>
		private readonly LocalizedTextBind _anyTextLocalizedTextBind = new LocalizedTextBind();

		/// <summary>
		/// The only action allowed by WaitForCutsceneEnd while it waits for the cutscene state to
		/// come and go.
		/// </summary>
		private readonly string[] _cancelInputActions = new string[]
		{
			IA_Cancel
		};
		
		/// <summary>
		/// Camera rotation only. It is installed during timed waits and UI-state waits, and from
		/// the moment a guided ability starts activating, which leaves select, cancel and ability
		/// actions out of the set until the step restores defaults.
		/// </summary>
		private readonly string[] _dummyInputActions = new string[]
		{
			IA_RotateLeft,
			IA_RotateRight
		};
		
		
		/// <summary>
		/// Baseline set that almost every step restores when it finishes. It covers selection,
		/// cancel, the options menu, target cycling, camera pan, rotation and zoom, level change,
		/// overwatch spread and joystick cursor movement. It has no ability hotkeys, end turn or
		/// character cycling; steps add those one at a time with AddInputActions.
		/// </summary>
		protected readonly string[] _defaultInputActions = new string[]
		{
			TacticalTutorial.IA_Select,
			TacticalTutorial.IA_Cancel,
			TacticalTutorial.IA_OptionsMenu,
			TacticalTutorial.IA_PrevTarget,
			TacticalTutorial.IA_NextTarget,
			TacticalTutorial.IA_RightMouseClickMove,
			TacticalTutorial.IA_RotateLeft,
			TacticalTutorial.IA_RotateRight,
			TacticalTutorial.IA_MouseAxisX,
			TacticalTutorial.IA_MouseAxisY,
			TacticalTutorial.IA_ScrollZoom,
			TacticalTutorial.IA_ScrollHorizontal,
			TacticalTutorial.IA_ScrollVertical,
			TacticalTutorial.IA_DiscreteZoomIn,
			TacticalTutorial.IA_DiscreteZoomOut,
			TacticalTutorial.IA_ChangeLevel,
			TacticalTutorial.IA_ChangeLevelAscend,
			TacticalTutorial.IA_ChangeLevelDescend,
			TacticalTutorial.IA_OverwatchSpreadAxis,
			TacticalTutorial.IA_OverwatchSpreadIncrement,
			TacticalTutorial.IA_OverwatchSpreadDecrement,
			TacticalTutorial.IA_JoystickRotateLeft,
			TacticalTutorial.IA_JoystickRotateRight,
			TacticalTutorial.IA_JoystickScrollHorizontal,
			TacticalTutorial.IA_JoystickScrollVertical,
			TacticalTutorial.IA_JoystickCursorHorizontal,
			TacticalTutorial.IA_JoystickCursorVertical,
			TacticalTutorial.IA_JoystickFreeCursorHorizontal,
			TacticalTutorial.IA_JoystickFreeCursorVertical
		};

		/// <summary>
		/// Set installed by WaitForInventoryOpened once the inventory state appears. It allows
		/// select, cancel, vertical list scrolling and joystick D-pad and free-cursor navigation,
		/// and no camera controls.
		/// </summary>
		protected readonly string[] _inventoryInputActions = new string[]
		{
			TacticalTutorial.IA_Select,
			TacticalTutorial.IA_Cancel,
			TacticalTutorial.IA_ScrollVerticalUp,
			TacticalTutorial.IA_ScrollVerticalDown,
			TacticalTutorial.IA_JoystickScrollUIVertical,
			TacticalTutorial.IA_JoystickFreeCursorHorizontal,
			TacticalTutorial.IA_JoystickFreeCursorVertical,
			TacticalTutorial.IA_JoystickDPadLeft,
			TacticalTutorial.IA_JoystickDPadRight,
			TacticalTutorial.IA_JoystickDPadUp,
			TacticalTutorial.IA_JoystickDPadDown
		};
		
		/// <summary>
		/// Set installed while the character status screen is open in WaitForCharacterInfo: select,
		/// cancel, UI scrolling and the joystick free cursor.
		/// </summary>
		private readonly string[] _characterInfoInputActions = new string[]
		{
			TacticalTutorial.IA_Select,
			TacticalTutorial.IA_Cancel,
			TacticalTutorial.IA_JoystickScrollUIVertical,
			TacticalTutorial.IA_JoystickFreeCursorHorizontal,
			TacticalTutorial.IA_JoystickFreeCursorVertical
		};
		
		/// <summary>
		/// Stand-by and end-turn-ability actions. Neither appears in _defaultInputActions.
		/// </summary>
		protected readonly string[] _standByActions = new string[]
		{
			TacticalTutorial.IA_PutStandByOnCharacter,
			TacticalTutorial.IA_SetEndTurnAbility
		};
		
		/// <summary>
		/// Shared marker instances, one per marker type. A step that needs a marker somewhere
		/// reuses the same instance, and AddGroundMarker moves its VisualObject to the new
		/// position.
		/// </summary>
		protected readonly GroundMarker _arrowsMarker = new GroundMarker(GroundMarkerType.TutorialArrows);
		
		/// <summary>
		/// Pointer marker used to point at a selectable actor or at a target spot.
		/// </summary>
		protected readonly GroundMarker _pointerMarker = new GroundMarker(GroundMarkerType.TutorialPointer);
		
		/// <summary>
		/// Selection-hover marker placed on shot, grenade and overwatch targets.
		/// </summary>
		protected readonly GroundMarker _selectionMarker = new GroundMarker(GroundMarkerType.CharacterSelectionHover);
		
		/// <summary>
		/// Cache filled lazily by GetActor. A zone with no matching actor is stored as null and is
		/// never searched again.
		/// </summary>
		private readonly Dictionary<TacticalDeployZone, TacticalActor> _actorsByZone = new Dictionary<TacticalDeployZone, TacticalActor>();
		
		/// <summary>
		/// Abilities taken off each actor by TakeAwayAbilitiesWithDef. ReturnAbilitiesByDef re-adds
		/// these same objects later, so this list is the only record of them.
		/// </summary>
		private readonly Dictionary<TacticalActor, List<TacticalAbility>> _removedAbilitiesByActor = new Dictionary<TacticalActor, List<TacticalAbility>>();
		
		/// <summary>
		/// Set in Initialization from the level controller. It stays null until the level exists.
		/// </summary>
		protected TacticalView _view;
		
		/// <summary>
		/// Input controller fetched from the game in Initialization. Every input-set change
		/// re-requests its override.
		/// </summary>
		protected InputController _input;
		
		/// <summary>
		/// Level controller that owns this object. It supplies turn state, the current faction and
		/// the ability events.
		/// </summary>
		protected TacticalLevelController _level;
		
		/// <summary>
		/// Taken in Awake. It starts Initialization and runs nested sub-steps through Call.
		/// </summary>
		protected Timing _timing;

		/// <summary>
		/// Input action names as plain strings. They must equal the action names the input system
		/// reports, because the set lists and the handlers compare ev.Name against them directly.
		/// </summary>
		private const string IA_Submit = "Submit";
		private const string IA_Close = "Close";
		private const string IA_Select = "Select";
		private const string IA_Cancel = "Cancel";
		private const string IA_EndTurn = "EndTurn";
		private const string IA_OptionsMenu = "OptionsMenu";
		private const string IA_CycleWeapons = "CycleWeapons";
		private const string IA_PrevTarget = "PrevTarget";
		private const string IA_NextTarget = "NextTarget";
		private const string IA_PrevCharacter = "PrevCharacter";
		private const string IA_NextCharacter = "NextCharacter";
		private const string IA_RightMouseClickMove = "Right Mouse Click Move";
		private const string IA_ActivateAbility = "ActivateAbility";
		private const string IA_SelectAbility = "SelectAbility";
		private const string IA_SetShootAbility = "SetShootAbility";
		private const string IA_SetShootAbilityFPS = "SetShootAbilityFPS";
		private const string IA_SetOverwatchAbility = "SetOverwatchAbility";
		private const string IA_SetInventoryAbility = "SetInventoryAbility";
		private const string IA_SetEndTurnAbility = "SetEndTurnAbility";
		private const string IA_PutStandByOnCharacter = "PutStandByOnCharacter";
		private const string IA_ShowItemLabels = "Show Item Labels";
		private const string IA_RotateLeft = "Rotate Left";
		private const string IA_RotateRight = "Rotate Right";
		private const string IA_MouseAxisX = "Mouse Axis X";
		private const string IA_MouseAxisY = "Mouse Axis Y";
		private const string IA_ScrollZoom = "Scroll Zoom";
		private const string IA_ScrollHorizontal = "Scroll Horizontal";
		private const string IA_ScrollVertical = "Scroll Vertical";
		private const string IA_ScrollVerticalUp = "Scroll Vertical Up";
		private const string IA_ScrollVerticalDown = "Scroll Vertical Down";
		private const string IA_DiscreteZoomIn = "Discrete Zoom In";
		private const string IA_DiscreteZoomOut = "Discrete Zoom Out";
		private const string IA_ChangeLevel = "Change Level";
		private const string IA_ChangeLevelAscend = "Change Level Ascend";
		private const string IA_ChangeLevelDescend = "Change Level Descend";
		private const string IA_OverwatchSpreadAxis = "OverwatchSpreadAxis";
		private const string IA_OverwatchSpreadIncrement = "OverwatchSpreadIncrement";
		private const string IA_OverwatchSpreadDecrement = "OverwatchSpreadDecrement";
		private const string IA_JoystickRotateLeft = "Joystick Rotate Left";
		private const string IA_JoystickRotateRight = "Joystick Rotate Right";
		private const string IA_JoystickScrollHorizontal = "Joystick Scroll Horizontal";
		private const string IA_JoystickScrollVertical = "Joystick Scroll Vertical";
		private const string IA_JoystickScrollUIVertical = "Joystick Scroll UI Vertical";
		private const string IA_JoystickCursorHorizontal = "Joystick Cursor Horizontal";
		private const string IA_JoystickCursorVertical = "Joystick Cursor Vertical";
		private const string IA_JoystickFreeCursorHorizontal = "Joystick Free Cursor Horizontal";
		private const string IA_JoystickFreeCursorVertical = "Joystick Free Cursor Vertical";
		private const string IA_JoystickDPadLeft = "Joystick DPad Left";
		private const string IA_JoystickDPadRight = "Joystick DPad Right";
		private const string IA_JoystickDPadUp = "Joystick DPad Up";
		private const string IA_JoystickDPadDown = "Joystick DPad Down";

		/// <summary>
		/// Handle to the Initialization coroutine, which also runs TutorialSequence as a nested
		/// call. OnDestroy stops it so the sequence cannot outlive this object.
		/// </summary>
		private IUpdateable _tutorialCrt;

		/// <summary>
		/// Scripted steps written by the derived class. Initialization starts them through
		/// _timing.Call once the first turn is playing, and only when IsEnabled is true.
		/// </summary>
		protected abstract IEnumerator<NextUpdate> TutorialSequence();

		/// <summary>
		/// Set in Awake. It is cleared in OnDestroy, but only by the instance that holds it.
		/// </summary>
		public static TacticalTutorial Instance { get; private set; }

		/// <summary>
		/// Keeps a single tutorial. A later copy destroys its own GameObject before it touches
		/// Instance or starts anything, while the first copy registers itself and launches
		/// Initialization.
		/// </summary>
		private void Awake()
		{
			if (TacticalTutorial.Instance != null)
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
			TacticalTutorial.Instance = this;
			this._timing = GameUtl.GameComponent<PhoenixGame>().Timing;
			this._tutorialCrt = this._timing.Start(this.Initialization(), null);
		}

		/// <summary>
		/// Only the registered instance tears down. It frees Instance, replaces the input set's
		/// action names with an empty array and stops the coroutine. A duplicate destroyed in Awake
		/// skips all of this.
		/// </summary>
		private void OnDestroy()
		{
			if (TacticalTutorial.Instance == this)
			{
				TacticalTutorial.Instance = null;
				this.InputSetDef.ActionNames = new string[0];
				if (this._tutorialCrt != null)
				{
					this._tutorialCrt.Stop(null);
					this._tutorialCrt = null;
				}
			}
		}

		/// <summary>
		/// Polls once per frame in two stages: first until a level exists, then, after the UI
		/// setup, until the level reports TurnIsPlaying. Only after that does the tutorial touch
		/// input.
		/// </summary>
		private IEnumerator<NextUpdate> Initialization()
		{
			while (GameUtl.CurrentLevel() == null)
			{
				yield return NextUpdate.NextFrame;
			}
			// Clears any popup, arrow, highlight and raycast blocker left in the tutorial UI
			// before the level references are fetched.
			TacticalTutorialUI.Instance.ClosePopupInstant();
			TacticalTutorialUI.Instance.RemoveArrow();
			TacticalTutorialUI.Instance.RemoveHighlight();
			TacticalTutorialUI.Instance.RemoveRaycastBlocker();
			this._input = GameUtl.Game().GetComponent<InputController>();
			// The level controller is found through the level that owns this GameObject, and the
			// view through that controller. Every later helper reads through these two fields.
			this._level = GameUtl.LevelComponentOf(base.gameObject).GetComponent<TacticalLevelController>();
			this._view = this._level.View;
			// The localizer on the battle summary button is switched off first, so the text
			// written on the next line is not replaced by its localized key.
			this._view.TacticalModules.BattleSummaryModule.MainButtonText.GetComponent<Localize>().enabled = false;
			this._view.TacticalModules.BattleSummaryModule.MainButtonText.text = this.GetLocalizedString("KEY_MISSION_OK");
			// Puts the common modules' canvas one sorting step above the tutorial UI canvas. For
			// example, a tutorial canvas at order 10 gives the common modules order 11, so they
			// draw over it.
			this._view.CommonModules.GetComponent<Canvas>().sortingOrder = TacticalTutorialUI.Instance.GetComponent<Canvas>().sortingOrder + 1;
			while (!this._level.TurnIsPlaying)
			{
				yield return NextUpdate.NextFrame;
			}
			// With IsEnabled false the coroutine ends here. The UI tweaks above stay, and input
			// and saving are left as they were.
			if (this.IsEnabled)
			{
				this.SetInputActions(this._defaultInputActions);
				// Saving and loading stay off for the rest of the tutorial. Nothing in this class
				// turns them back on.
				GameUtl.GameComponent<PhoenixGame>().SaveManager.IsSaveLoadEnabled = false;
				// Runs the derived sequence as a nested coroutine, so Initialization ends only
				// when the sequence does.
				yield return this._timing.Call(this.TutorialSequence(), null);
			}
			yield break;
		}

		/// <summary>
		/// Localizes the title and text when the popup opens, and forwards the image, close-button
		/// flag and screen position to the tutorial UI.
		/// </summary>
		protected static void OpenPopup(PopupData popupData)
		{
			TacticalTutorialUI.Instance.OpenPopup(popupData.Title.Localize(null), popupData.Text.Localize(null), popupData.Image, popupData.HasCloseButton, popupData.ScreenPosition, 0f);
		}

		/// <summary>
		/// Closes through the tutorial UI's normal close. Initialization uses the instant variant
		/// instead.
		/// </summary>
		protected static void ClosePopup()
		{
			TacticalTutorialUI.Instance.ClosePopup();
		}

		/// <summary>
		/// Returns the first TacticalActor whose Source is the given zone. The result is cached per
		/// zone on the first call, null included, so an actor that arrives in that zone later is
		/// not picked up.
		/// </summary>
		protected TacticalActor GetActor(TacticalDeployZone zone)
		{
			if (!this._actorsByZone.ContainsKey(zone))
			{
				TacticalActor zoneActor = (from a in this._level.Map.GetActors<TacticalActor>(null)
				where (TacticalDeployZone)a.Source == zone
				select a).FirstOrDefault<TacticalActor>();
				this._actorsByZone[zone] = zoneActor;
			}
			return this._actorsByZone[zone];
		}

		/// <summary>
		/// Returns the current view state only when its runtime type is exactly T. A subclass of T,
		/// any other state or no state at all gives null. The wait loops use this as their
		/// per-frame probe.
		/// </summary>
		protected T GetUIState<T>() where T : TacticalViewState
		{
			if (this._view.CurrentState != null && this._view.CurrentState.GetType() == typeof(T))
			{
				return (T)((object)this._view.CurrentState);
			}
			return default(T);
		}

		/// <summary>
		/// Adds the marker to the Tutorial group first, then moves its visual object to the
		/// position. ClearGroundMarkers removes the whole group at once.
		/// </summary>
		protected void AddGroundMarker(Vector3 position, GroundMarker groundMarker)
		{
			this._view.Markers.AddGroundMarker(GroundMarkerGroup.Tutorial, groundMarker, false);
			groundMarker.VisualObject.transform.position = position;
		}

		protected void ClearGroundMarkers()
		{
			this._view.Markers.ClearGroundMarkers(GroundMarkerGroup.Tutorial);
		}

		/// <summary>
		/// Replaces the tutorial set's action list with the given actions, then re-requests the
		/// override with this single set. AddInputActions and RemoveInputActions follow the same
		/// pattern but edit the current list.
		/// </summary>
		protected void SetInputActions(params string[] actions)
		{
			this.InputSetDef.SetActions(actions);
			this._input.RequestOverrideInputSet(new InputSetDef[]
			{
				this.InputSetDef
			});
		}

		/// <summary>
		/// Extends the current list. Steps call this to open up extra actions on top of the
		/// defaults.
		/// </summary>
		private void AddInputActions(params string[] actions)
		{
			this.InputSetDef.AddActions(actions);
			this._input.RequestOverrideInputSet(new InputSetDef[]
			{
				this.InputSetDef
			});
		}

		/// <summary>
		/// Narrows the current list. Removing an action that is not present is passed straight to
		/// InputSetDef.
		/// </summary>
		private void RemoveInputActions(params string[] actions)
		{
			this.InputSetDef.RemoveActions(actions);
			this._input.RequestOverrideInputSet(new InputSetDef[]
			{
				this.InputSetDef
			});
		}

		/// <summary>
		/// Skipped entirely while the objectives module is showing mission objectives, so tutorial
		/// hints never replace them.
		/// </summary>
		private void SetObjective(string description)
		{
			if (this._view.TacticalModules.ObjectivesModule.UseMissionObjectives)
			{
				return;
			}
			this._view.TacticalModules.ObjectivesModule.SetObjective(description);
		}

		private void ClearObjectives()
		{
			this._view.TacticalModules.ObjectivesModule.ClearObjectives();
		}

		/// <summary>
		/// Walks every Button under the module, inactive ones included, and sets its interactable
		/// flag. It also calls SetInteractable on any PhoenixGeneralButton found under that button.
		/// A null module is ignored.
		/// </summary>
		private void SetModuleInteractable_Internal(UIModuleBehavior module, bool interactable)
		{
			if (module == null)
			{
				return;
			}
			foreach (Button button in module.GetComponentsInChildren<Button>(true))
			{
				button.interactable = interactable;
				PhoenixGeneralButton phoenixGeneralButton = button.GetComponentInChildren<PhoenixGeneralButton>(true).Ref<PhoenixGeneralButton>();
				if (phoenixGeneralButton != null)
				{
					phoenixGeneralButton.SetInteractable(interactable);
				}
			}
		}

		/// <summary>
		/// Picks a handling by module type. For weapon selection, every button is toggled, and on
		/// disable the selected equipment's button is switched back on so the current weapon stays
		/// clickable. For squad management no buttons are touched: disabling places a raycast
		/// blocker over the member scroller and enabling removes the blocker. Any other module has
		/// all of its buttons toggled.
		/// </summary>
		protected void SetModuleInteractable(UIModuleBehavior module, bool interactable)
		{
			if (module == null)
			{
				return;
			}
			if (module is UIModuleWeaponSelection)
			{
				this.SetModuleInteractable_Internal(module, interactable);
				if (!interactable)
				{
					// Runs only on disable. The blanket pass above has just turned this button off
					// too.
					this._view.TacticalModules.WeaponSelectionModule.GetSelectedEquipmentButton().SetInteractable(true);
					return;
				}
			}
			else
			{
				if (module is UIModuleSquadManagement)
				{
					if (interactable)
					{
						TacticalTutorialUI.Instance.RemoveRaycastBlocker();
						return;
					}
					// The squad member scroller's rect is the area whose raycasts get blocked.
					RectTransform placementRect = (RectTransform)this._view.TacticalModules.SquadManagementModule.SquadMemberScroller.transform;
					TacticalTutorialUI.Instance.BlockRaycastsForElement(placementRect);
					return;
				}
				else
				{
					this.SetModuleInteractable_Internal(module, interactable);
				}
			}
		}

		/// <summary>
		/// Sets the shared bind's key and localizes it. The key stays on the bind until the next
		/// call.
		/// </summary>
		protected string GetLocalizedString(string localizationKey)
		{
			this._anyTextLocalizedTextBind.LocalizationKey = localizationKey;
			return this._anyTextLocalizedTextBind.Localize(null);
		}

		/// <summary>
		/// Does nothing unless the view is exactly in UIStateCharacterSelected. Otherwise it
		/// selects the actor in that state and chases the camera to it.
		/// </summary>
		protected void SelectActor(TacticalActor actor)
		{
			if (this.GetUIState<UIStateCharacterSelected>() == null)
			{
				return;
			}
			this.GetUIState<UIStateCharacterSelected>().SelectCharacter(actor, false);
			actor.TacticalActorView.DoCameraChase(false, false, false, false);
		}

		/// <summary>
		/// Puts a health floor of 30 on the actor and on each of its parts and items;
		/// MakeActorMortal lowers the same floors back to 0.
		/// </summary>
		protected static void MakeActorImmortal(TacticalActor actor)
		{
			TacticalTutorial.SetActorMinHealth(actor, 30f);
		}

		protected static void MakeActorMortal(TacticalActor actor)
		{
			TacticalTutorial.SetActorMinHealth(actor, 0f);
		}

		/// <summary>
		/// Applies one minimum to the actor's own health, to each health slot of its body state and
		/// to each TacticalItem in its equipment and inventory. Items the actor gains after this
		/// call keep whatever floor they already had.
		/// </summary>
		private static void SetActorMinHealth(TacticalActor actor, float minHealth)
		{
			actor.GetHealth().SetMin(minHealth, true);
			foreach (ItemSlot itemSlot in actor.BodyState.GetHealthSlots())
			{
				itemSlot.GetHealth().SetMin(minHealth, true);
			}
			foreach (TacticalItem tacticalItem in actor.Equipments.Items.OfType<TacticalItem>())
			{
				tacticalItem.GetHealth().SetMin(minHealth, true);
			}
			foreach (TacticalItem inventoryItem in actor.Inventory.Items.OfType<TacticalItem>())
			{
				inventoryItem.GetHealth().SetMin(minHealth, true);
			}
		}

		/// <summary>
		/// Closes the popup and returns true on a press of Submit or Close from keyboard and mouse,
		/// or of Select or Cancel from a joystick. Releases, other actions and other device types
		/// return false and leave the popup open.
		/// </summary>
		private static bool ClosePopupOnInput(InputEvent ev)
		{
			if (ev.Type == InputEventType.Pressed)
			{
				if (ev.InputType == InputType.KeyboardMouse)
				{
					if (ev.Name == TacticalTutorial.IA_Submit || ev.Name == TacticalTutorial.IA_Close)
					{
						TacticalTutorialUI.Instance.ClosePopup();
						return true;
					}
				}
				else if (ev.InputType == InputType.Joystick && (ev.Name == TacticalTutorial.IA_Select || ev.Name == TacticalTutorial.IA_Cancel))
				{
					TacticalTutorialUI.Instance.ClosePopup();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Blocks until the player closes the current popup. Input is narrowed to closing and
		/// camera moves, most HUD modules are disabled and ClosePopupOnInput is hooked in. The step
		/// then waits for the popup to open fully, points an arrow at its close button and waits
		/// for it to close. It unhooks the handler and waits out any pause screen before restoring
		/// default input, the modules and the forced target.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForPopupManualClose()
		{
			this.SetInputActions(new string[]
			{
				TacticalTutorial.IA_Submit,
				TacticalTutorial.IA_Close,
				TacticalTutorial.IA_Select,
				TacticalTutorial.IA_Cancel,
				TacticalTutorial.IA_RotateLeft,
				TacticalTutorial.IA_RotateRight,
				TacticalTutorial.IA_JoystickRotateLeft,
				TacticalTutorial.IA_JoystickRotateRight,
				TacticalTutorial.IA_ScrollHorizontal,
				TacticalTutorial.IA_ScrollVertical,
				TacticalTutorial.IA_JoystickScrollHorizontal,
				TacticalTutorial.IA_JoystickScrollVertical
			});
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, false);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
			// Pins a NaN forced position for the duration of the popup, and sets it back to null
			// at the end. GetUIState returns null in any other state, so this step must start, and
			// end, in UIStateCharacterSelected.
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(Utl.Vector3NaN)
			};
			// Registered through the static method, so the Remove below, which is built from the
			// same method, finds and detaches it.
			this._input.EventHandlers.AddUnique(new InputController.HandlerMethod(TacticalTutorial.ClosePopupOnInput), -9000);
			// While waiting, weapon selection is disabled again on every frame. A missing tutorial
			// UI is only logged, and the loop keeps waiting for it.
			while (TacticalTutorialUI.Instance == null || !TacticalTutorialUI.Instance.IsPopupFullyOpened())
			{
				if (TacticalTutorialUI.Instance == null)
				{
					Debug.LogError("TacticalTutorialUI Instance missing! Was the tutorial restarted?");
				}
				else
				{
					this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				}
				yield return NextUpdate.NextFrame;
			}
			// The arrow sits at the middle of the close button's left edge and points right,
			// toward the button.
			TacticalTutorialUI.Instance.PlaceArrow(TacticalTutorialUI.Instance.GetCloseButtonRectTransform().GetRectMiddleLeft(), Vector2.right);
			while (TacticalTutorialUI.Instance == null || TacticalTutorialUI.Instance.IsPopupOpened())
			{
				if (TacticalTutorialUI.Instance == null)
				{
					Debug.LogError("TacticalTutorialUI Instance missing! Was the tutorial restarted?");
				}
				else
				{
					this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				}
				yield return NextUpdate.NextFrame;
			}
			TacticalTutorialUI.Instance.RemoveArrow();
			this._input.EventHandlers.Remove(new InputController.HandlerMethod(TacticalTutorial.ClosePopupOnInput));
			// A pause screen opened during the popup is waited out before default input comes
			// back.
			while (this._view.CommonModules.PauseScreenModule.gameObject.activeInHierarchy)
			{
				yield return NextUpdate.NextFrame;
			}
			this.SetInputActions(this._defaultInputActions);
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, true);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, true);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = null;
			yield break;
		}

		/// <summary>
		/// Allows only camera rotation for the given number of seconds, then restores default
		/// input. Modules and markers are not touched.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForSeconds(float seconds)
		{
			this.SetInputActions(this._dummyInputActions);
			yield return NextUpdate.Seconds(seconds);
			this.SetInputActions(this._defaultInputActions);
			yield break;
		}

		/// <summary>
		/// Returns at once for a level loaded from a save. Otherwise it allows only Cancel and
		/// waits first for the cutscene state to appear and then for it to leave. If only the
		/// second loop ran, it would end immediately whenever the cutscene had not started yet.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForCutsceneEnd()
		{
			if (this._level.IsFromSaveGame)
			{
				yield break;
			}
			this.SetInputActions(this._cancelInputActions);
			while (this.GetUIState<UIStateTacticalCutscene>() == null)
			{
				yield return NextUpdate.NextFrame;
			}
			while (this.GetUIState<UIStateTacticalCutscene>() != null)
			{
				yield return NextUpdate.NextFrame;
			}
			this.SetInputActions(this._defaultInputActions);
			yield break;
		}

		/// <summary>
		/// Uses exact type comparison, as GetUIState does. The null-conditionals keep polling while
		/// the view state is null instead of throwing. Only rotation input is allowed during the
		/// wait.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForUIState(Type stateType)
		{
			this.SetInputActions(this._dummyInputActions);
			while (this._view.Ref<TacticalView>()?.CurrentState?.GetType() != stateType)
			{
				yield return NextUpdate.NextFrame;
			}
			this.SetInputActions(this._defaultInputActions);
			yield break;
		}

		/// <summary>
		/// Chases the camera to the actor, places the pointer on it, allows character cycling and
		/// forces selection onto that actor. It then waits until the view's selected actor is that
		/// one. Unlike most steps, the squad management module is not disabled here.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForActorSelected(TacticalActor actorToSelect)
		{
			actorToSelect.TacticalActorView.DoCameraChase(false, false, false, false);
			this.SetObjective(this.ObjectivesData.SelectAnActor.Localize(null));
			this.AddGroundMarker(actorToSelect.Pos, this._pointerMarker);
			this.AddInputActions(new string[]
			{
				TacticalTutorial.IA_PrevCharacter,
				TacticalTutorial.IA_NextCharacter
			});
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, false);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Actor = actorToSelect
			};
			while (this._view.SelectedActor != actorToSelect)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				yield return NextUpdate.NextFrame;
			}
			this.ClearObjectives();
			this.ClearGroundMarkers();
			this.SetInputActions(this._defaultInputActions);
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, true);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, true);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = null;
			yield break;
		}

		/// <summary>
		/// Precondition: the instigator is already selected, or an InvalidOperationException is
		/// thrown. The destination is forced through ForcedSelectionTarget and marked with arrows.
		/// The step ends when the actor starts navigating and the view then reaches
		/// waitForStateType, which defaults to UIStateCharacterSelected.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForMoveAbility(TacticalActor instigator, Vector3 targetPosition, bool interruptOnActorSpotted = true, bool doCameraChase = true, Type waitForStateType = null)
		{
			if (this._view.SelectedActor != instigator)
			{
				throw new InvalidOperationException(string.Format("{0} is not selected", instigator));
			}
			if (doCameraChase)
			{
				// Camera chase toward the destination, so the arrows marker is in view before the
				// player has to click it.
				instigator.TacticalActorView.DoCameraChaseParam(null, new Vector3?(targetPosition), false, false, false);
			}
			this.SetObjective(this.ObjectivesData.MoveAnActor.Localize(null));
			// Controls whether spotting an actor stops the move. It is reset to true after the
			// step, whatever value was passed in.
			instigator.OverrideShouldStopMovingOnActorSpotted = interruptOnActorSpotted;
			this.AddGroundMarker(targetPosition, this._arrowsMarker);
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, false);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(targetPosition)
			};
			// Stage one ends once navigation has begun. Stage two, inside WaitForUIState, waits
			// for the end state with only rotation allowed meanwhile.
			while (!instigator.NavigationComponent.IsNavigating)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				yield return NextUpdate.NextFrame;
			}
			if (waitForStateType == null)
			{
				waitForStateType = typeof(UIStateCharacterSelected);
			}
			yield return this._timing.Call(this.WaitForUIState(waitForStateType), null);
			this.ClearObjectives();
			instigator.OverrideShouldStopMovingOnActorSpotted = true;
			this.ClearGroundMarkers();
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, true);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, true);
			// Guarded because a non-default waitForStateType can leave the view in another state,
			// where GetUIState returns null.
			if (this.GetUIState<UIStateCharacterSelected>() != null)
			{
				this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = null;
			}
			yield break;
		}

		
		
		/// <summary>
		/// Guides one shot at a given target with the selected weapon's default shoot ability. Each
		/// frame the loop reacts to the view state. While aiming at the intended actor, activation
		/// and the confirm button are enabled; aiming at anyone else disables them. The step ends
		/// once that ability executes and the view is back in character-selected.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForShootAbility(TacticalActor instigator, TacticalActor target, bool targetDies)
		{
			if (this._view.SelectedActor != instigator)
			{
				throw new InvalidOperationException(string.Format("{0} is not selected", instigator));
			}
			this.SetObjective(this.ObjectivesData.ShootAnActor.Localize(null));
			this.AddGroundMarker(target.Pos, this._selectionMarker);
			this.AddInputActions(new string[]
			{
				TacticalTutorial.IA_SelectAbility,
				TacticalTutorial.IA_SetShootAbility
			});
			// Zoom stays off for the whole step. The final SetInputActions with the defaults
			// brings it back.
			this.RemoveInputActions(new string[]
			{
				TacticalTutorial.IA_ScrollZoom,
				TacticalTutorial.IA_DiscreteZoomIn,
				TacticalTutorial.IA_DiscreteZoomOut
			});
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, false);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(Utl.Vector3NaN)
			};
			// The shoot ability is taken from the weapon selected when the step starts. The
			// handlers compare against this exact object, so a shot from another weapon does not
			// end the step.
			ShootAbility shootAbility = instigator.Equipments.SelectedWeapon.DefaultShootAbility;
			AbilityButtonController button = this._view.TacticalModules.AbilitiesModule.GetButtonForAbility(shootAbility);
			button.Button.SetInteractable(true);
			bool shootAbilityExecuted = false;
			// If targetDies is set and the target survived the shot, it takes its current health
			// plus one as damage. For example, a target left at 12 health takes 13 damage, one
			// more than it has.
			TacticalLevelController.AbilityEventHandler onAbilityExecuted = delegate(TacticalAbility ability, object parameter)
			{
				if (ability == shootAbility)
				{
					shootAbilityExecuted = true;
					if (targetDies && target.IsAlive)
					{
						target.ApplyDamage(new DamageResult
						{
							HealthDamage = (float)target.GetHealth() + 1f
						});
					}
				}
			};
			// Fires as the guided shot begins. Input shrinks to rotation, and the popup and arrow
			// are cleared, so the rest of the step runs with rotation input only.
			TacticalLevelController.AbilityEventHandler onAbilityActivating = delegate(TacticalAbility ability, object parameter)
			{
				if (ability == shootAbility)
				{
					this.SetInputActions(this._dummyInputActions);
					TacticalTutorial.ClosePopup();
					TacticalTutorialUI.Instance.RemoveArrow();
				}
			};
			// Both handlers are detached right after the loop. Left attached, their closures would
			// keep reacting to later uses of the same ability, including the forced kill.
			this._level.AbilityExecutedEvent += onAbilityExecuted;
			this._level.AbilityActivatingEvent += onAbilityActivating;
			while (!shootAbilityExecuted)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				UIStateShoot stateShoot = this.GetUIState<UIStateShoot>();
				if (stateShoot != null)
				{
					// Checked every frame, so switching targets mid-aim flips the allowed actions
					// and the confirm button's state on the next frame.
					if (stateShoot.AbilityTarget.Actor == target)
					{
						this.AddInputActions(new string[]
						{
							TacticalTutorial.IA_SelectAbility,
							TacticalTutorial.IA_ActivateAbility
						});
						button.Button.SetInteractable(true);
						this._view.TacticalModules.AbilityConfirmationButtonModule.SetOverrideState(AbilityDisabledState.NotDisabled, false);
					}
					else
					{
						this.RemoveInputActions(new string[]
						{
							TacticalTutorial.IA_SelectAbility,
							TacticalTutorial.IA_ActivateAbility
						});
						button.Button.SetInteractable(false);
						this._view.TacticalModules.AbilityConfirmationButtonModule.SetOverrideState(AbilityDisabledState.NoValidTarget, false);
					}
					// Joystick scroll and cursor axes are removed while aiming. The
					// character-selected branch adds them back.
					this.RemoveInputActions(new string[]
					{
						TacticalTutorial.IA_JoystickScrollHorizontal,
						TacticalTutorial.IA_JoystickScrollVertical,
						TacticalTutorial.IA_JoystickCursorHorizontal,
						TacticalTutorial.IA_JoystickCursorVertical
					});
					this._view.TacticalModules.ShootingHintsModule.ShowBasicHints(false);
					RectTransform highlightPlacementRect = (RectTransform)this._view.TacticalModules.AbilityConfirmationButtonModule.ConfirmationAbilityButton.transform;
					// The arrow points down at the top edge of the confirm button while the player
					// is aiming.
					TacticalTutorialUI.Instance.PlaceArrow(highlightPlacementRect.GetRectUpperCenter(), Vector2.down);
				}
				else if (this.GetUIState<UIStateCharacterSelected>() != null)
				{
					this.AddInputActions(new string[]
					{
						TacticalTutorial.IA_JoystickScrollHorizontal,
						TacticalTutorial.IA_JoystickScrollVertical,
						TacticalTutorial.IA_JoystickCursorHorizontal,
						TacticalTutorial.IA_JoystickCursorVertical
					});
					RectTransform buttonRect = (RectTransform)button.transform;
					TacticalTutorialUI.Instance.PlaceArrow(buttonRect.GetRectMiddleCenter(), Vector2.down);
				}
				yield return NextUpdate.NextFrame;
			}
			this._level.AbilityExecutedEvent -= onAbilityExecuted;
			this._level.AbilityActivatingEvent -= onAbilityActivating;
			// Waits for the view to settle back in character-selected before anything is restored,
			// with only rotation input meanwhile.
			yield return this._timing.Call(this.WaitForUIState(typeof(UIStateCharacterSelected)), null);
			this.ClearObjectives();
			this.ClearGroundMarkers();
			this.SetInputActions(this._defaultInputActions);
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, true);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, true);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = null;
			TacticalTutorialUI.Instance.RemoveArrow();
			yield break;
		}
		
		
		/// <summary>
		/// Free-aim variant of the shot step. The first-person camera's yaw is clamped to ±30°
		/// around the direction from shootPos to the target, so yaw can swing from 30° left to 30°
		/// right of that line, a 60° arc. In the shoot state the player is led to the alternate
		/// button. In free cam, Select and the shoot actions are allowed only while the aimed
		/// damage receiver belongs to the target.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForShootAbilityFPS(TacticalActor instigator, TacticalActor target, Vector3 shootPos, bool targetDies)
		{
			if (this._view.SelectedActor != instigator)
			{
				throw new InvalidOperationException(string.Format("{0} is not selected", instigator));
			}
			// First throws if the camera manager has no FirstPersonCamera behaviour.
			FirstPersonCamera fpsCam = this._view.CameraManager.CameraBehaviors.OfType<FirstPersonCamera>().First<FirstPersonCamera>();
			fpsCam.ClampYawDegrees = true;
			fpsCam.YawForwardReference = (target.Pos - shootPos).normalized;
			fpsCam.MinYawDeg = -30f;
			fpsCam.MaxYawDeg = 30f;
			this.SetObjective(this.ObjectivesData.ShootAnActorWithFreeAim.Localize(null));
			this.AddGroundMarker(target.Pos, this._selectionMarker);
			this.AddInputActions(new string[]
			{
				TacticalTutorial.IA_SelectAbility,
				TacticalTutorial.IA_SetShootAbility,
				TacticalTutorial.IA_SetShootAbilityFPS
			});
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, false);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(Utl.Vector3NaN)
			};
			ShootAbility shootAbility = instigator.Equipments.SelectedWeapon.DefaultShootAbility;
			AbilityButtonController button = this._view.TacticalModules.AbilitiesModule.GetButtonForAbility(shootAbility);
			button.Button.SetInteractable(true);
			bool shootAbilityExecuted = false;
			TacticalLevelController.AbilityEventHandler onAbilityExecuted = delegate(TacticalAbility ability, object parameter)
			{
				if (ability == shootAbility)
				{
					shootAbilityExecuted = true;
					if (targetDies && target.IsAlive)
					{
						target.ApplyDamage(new DamageResult
						{
							HealthDamage = (float)target.GetHealth() + 1f
						});
					}
				}
			};
			TacticalLevelController.AbilityEventHandler onAbilityActivating = delegate(TacticalAbility ability, object parameter)
			{
				if (ability == shootAbility)
				{
					this.SetInputActions(this._dummyInputActions);
					TacticalTutorial.ClosePopup();
					TacticalTutorialUI.Instance.RemoveArrow();
				}
			};
			this._level.AbilityExecutedEvent += onAbilityExecuted;
			this._level.AbilityActivatingEvent += onAbilityActivating;
			while (!shootAbilityExecuted)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				// Select is added back at the top of every frame. The free-cam branch removes it
				// again on the same frame whenever the aim is off target.
				this.AddInputActions(new string[]
				{
					TacticalTutorial.IA_Select
				});
				if (this.GetUIState<UIStateShoot>() != null)
				{
					this.RemoveInputActions(new string[]
					{
						TacticalTutorial.IA_SelectAbility,
						TacticalTutorial.IA_SetShootAbility
					});
					button.Button.SetInteractable(false);
					this._view.TacticalModules.AbilityConfirmationButtonModule.SetOverrideState(AbilityDisabledState.NoValidTarget, false);
					// In the shoot state the normal button and confirmation are disabled, the
					// alternate button is forced visible and the arrow points at it.
					this._view.TacticalModules.AbilityConfirmationButtonModule.AlternateAbilityButton.gameObject.SetActive(true);
					RectTransform alternateButtonRect = (RectTransform)this._view.TacticalModules.AbilityConfirmationButtonModule.AlternateAbilityButton.transform;
					TacticalTutorialUI.Instance.PlaceArrow(alternateButtonRect.GetRectUpperCenter(), Vector2.down);
				}
				else if (this.GetUIState<UIStateFreeCam>() != null)
				{
					// The aimed receiver's actor is compared with the target. A null receiver
					// gives null, which never equals the target, so the actions are removed.
					if ((UnityEngine.Object)this.GetUIState<UIStateFreeCam>().SelectedDamageReceiver?.GetActor() == target)
					{
						this.AddInputActions(new string[]
						{
							TacticalTutorial.IA_Select,
							TacticalTutorial.IA_SelectAbility,
							TacticalTutorial.IA_SetShootAbility
						});
					}
					else
					{
						this.RemoveInputActions(new string[]
						{
							TacticalTutorial.IA_Select,
							TacticalTutorial.IA_SelectAbility,
							TacticalTutorial.IA_SetShootAbility
						});
					}
					TacticalTutorialUI.Instance.RemoveArrow();
				}
				else if (this.GetUIState<UIStateCharacterSelected>() != null)
				{
					this.AddInputActions(new string[]
					{
						TacticalTutorial.IA_SelectAbility,
						TacticalTutorial.IA_SetShootAbility
					});
					button.Button.SetInteractable(true);
					RectTransform buttonRect = (RectTransform)button.transform;
					TacticalTutorialUI.Instance.PlaceArrow(buttonRect.GetRectMiddleCenter(), Vector2.down);
				}
				yield return NextUpdate.NextFrame;
			}
			this._level.AbilityExecutedEvent -= onAbilityExecuted;
			this._level.AbilityActivatingEvent -= onAbilityActivating;
			yield return this._timing.Call(this.WaitForUIState(typeof(UIStateCharacterSelected)), null);
			this.ClearObjectives();
			this.ClearGroundMarkers();
			this.SetInputActions(this._defaultInputActions);
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, true);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, true);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = null;
			// Only the clamp flag is reset. The yaw limits and the forward reference stay set on
			// the camera.
			fpsCam.ClampYawDegrees = false;
			yield break;
		}
		
		
		/// <summary>
		/// Waits until the instigator's selected equipment is the first equipment whose def matches
		/// equipmentDef; First throws if none does. Weapon selection stays enabled here, unlike in
		/// most steps, and an arrow marks that equipment's button.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForEquipmentSelected(TacticalActor instigator, EquipmentDef equipmentDef, string objectiveDescription)
		{
			if (this._view.SelectedActor != instigator)
			{
				throw new InvalidOperationException(string.Format("{0} is not selected", instigator));
			}
			this.SetObjective(objectiveDescription);
			this.AddInputActions(new string[]
			{
				TacticalTutorial.IA_CycleWeapons
			});
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, false);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, false);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(Utl.Vector3NaN)
			};
			RectTransform highlightPlacementRect = (RectTransform)this._view.TacticalModules.WeaponSelectionModule.GetButtonForEquipment(equipmentDef).transform;
			TacticalTutorialUI.Instance.PlaceArrow(highlightPlacementRect.GetRectUpperCenter(), Vector2.down);
			Equipment selectedEquipment = instigator.Equipments.Equipments.First((Equipment eq) => eq.EquipmentDef == equipmentDef);
			// A null SelectedEquipment makes the comparison null rather than false, which also
			// ends the loop.
			while (instigator.Equipments.SelectedEquipment?.Equals(selectedEquipment) == false)
			{
				yield return NextUpdate.NextFrame;
			}
			TacticalTutorialUI.Instance.RemoveArrow();
			this.ClearObjectives();
			this.SetInputActions(this._defaultInputActions);
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, true);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, true);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = null;
			yield break;
		}

		/// <summary>
		/// Works in two stages. First the player is brought into the shoot state with the default
		/// shoot ability. Then the aim is pinned to targetPos, Cancel and OptionsMenu are removed
		/// so the aim cannot be abandoned, and the step waits for the ability to execute.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForGrenadeThrown(TacticalActor instigator, Vector3 targetPos)
		{
			if (this._view.SelectedActor != instigator)
			{
				throw new InvalidOperationException(string.Format("{0} is not selected", instigator));
			}
			this.SetObjective(this.ObjectivesData.ThrowGrenade.Localize(null));
			this.AddInputActions(new string[]
			{
				TacticalTutorial.IA_SelectAbility,
				TacticalTutorial.IA_SetShootAbility
			});
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, false);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(Utl.Vector3NaN)
			};
			ShootAbility shootAbility = instigator.Equipments.SelectedWeapon.DefaultShootAbility;
			AbilityButtonController button = this._view.TacticalModules.AbilitiesModule.GetButtonForAbility(shootAbility);
			button.Button.SetInteractable(true);
			RectTransform highlightPlacementRect = (RectTransform)button.transform;
			TacticalTutorialUI.Instance.PlaceArrow(highlightPlacementRect.GetRectMiddleCenter(), Vector2.down);
			while (this.GetUIState<UIStateShoot>() == null)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				yield return NextUpdate.NextFrame;
			}
			TacticalTutorialUI.Instance.RemoveArrow();
			// Both markers go on the same spot. Being separate instances, both are shown there.
			this.AddGroundMarker(targetPos, this._pointerMarker);
			this.AddGroundMarker(targetPos, this._selectionMarker);
			this.RemoveInputActions(new string[]
			{
				TacticalTutorial.IA_Cancel,
				TacticalTutorial.IA_OptionsMenu
			});
			// The throw target is forced on the shoot state itself, not on the character-selected
			// state.
			this.GetUIState<UIStateShoot>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(targetPos)
			};
			bool shootAbilityExecuted = false;
			TacticalLevelController.AbilityEventHandler onAbilityExecuted = delegate(TacticalAbility ability, object parameter)
			{
				if (ability == shootAbility)
				{
					shootAbilityExecuted = true;
				}
			};
			// On activation only the input shrinks. Unlike the shot steps, no popup or arrow is
			// closed here.
			TacticalLevelController.AbilityEventHandler onAbilityActivating = delegate(TacticalAbility ability, object parameter)
			{
				if (ability == shootAbility)
				{
					this.SetInputActions(this._dummyInputActions);
				}
			};
			this._level.AbilityExecutedEvent += onAbilityExecuted;
			this._level.AbilityActivatingEvent += onAbilityActivating;
			while (!shootAbilityExecuted)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				yield return NextUpdate.NextFrame;
			}
			this._level.AbilityExecutedEvent -= onAbilityExecuted;
			this._level.AbilityActivatingEvent -= onAbilityActivating;
			yield return this._timing.Call(this.WaitForUIState(typeof(UIStateCharacterSelected)), null);
			this.ClearObjectives();
			this.ClearGroundMarkers();
			this.SetInputActions(this._defaultInputActions);
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, true);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, true);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = null;
			yield break;
		}

		/// <summary>
		/// Heal variant. It points out the HealAbility bound to the first equipment that matches
		/// medkitDef (First throws if none). Once the ability-selected state appears, the arrow
		/// moves to the confirm button, back-out actions are removed and the forced target becomes
		/// the given actor.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForHealAbility(TacticalActor instigator, TacticalActor target, EquipmentDef medkitDef)
		{
			if (this._view.SelectedActor != instigator)
			{
				throw new InvalidOperationException(string.Format("{0} is not selected", instigator));
			}
			this.SetObjective(this.ObjectivesData.HealAnActor.Localize(null));
			this.AddInputActions(new string[]
			{
				TacticalTutorial.IA_SelectAbility,
				TacticalTutorial.IA_ActivateAbility
			});
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, false);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(Utl.Vector3NaN)
			};
			Equipment medkit = instigator.Equipments.Equipments.First((Equipment eq) => eq.EquipmentDef == medkitDef);
			HealAbility healAbility = instigator.GetAbility<HealAbility>(medkit);
			AbilityButtonController button = this._view.TacticalModules.AbilitiesModule.GetButtonForAbility(healAbility);
			button.Button.SetInteractable(true);
			RectTransform highlightPlacementRect = (RectTransform)button.transform;
			TacticalTutorialUI.Instance.PlaceArrow(highlightPlacementRect.GetRectMiddleCenter(), Vector2.down);
			while (this.GetUIState<UIStateAbilitySelected>() == null)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				yield return NextUpdate.NextFrame;
			}
			// One more frame passes before the confirmation button's rect is read for the arrow.
			yield return NextUpdate.NextFrame;
			RectTransform confirmationHighlightRect = (RectTransform)this._view.TacticalModules.AbilityConfirmationButtonModule.ConfirmationAbilityButton.transform;
			TacticalTutorialUI.Instance.PlaceArrow(confirmationHighlightRect.GetRectUpperCenter(), Vector2.down);
			this.AddGroundMarker(target.Pos, this._pointerMarker);
			this.RemoveInputActions(new string[]
			{
				TacticalTutorial.IA_Cancel,
				TacticalTutorial.IA_OptionsMenu
			});
			// Forces the target on the ability-selected state as an actor rather than a position.
			this.GetUIState<UIStateAbilitySelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Actor = target
			};
			bool healAbilityExecuted = false;
			TacticalLevelController.AbilityEventHandler onAbilityExecuted = delegate(TacticalAbility ability, object parameter)
			{
				if (ability == healAbility)
				{
					healAbilityExecuted = true;
				}
			};
			TacticalLevelController.AbilityEventHandler onAbilityActivating = delegate(TacticalAbility ability, object parameter)
			{
				if (ability == healAbility)
				{
					this.SetInputActions(this._dummyInputActions);
					TacticalTutorialUI.Instance.RemoveArrow();
				}
			};
			this._level.AbilityExecutedEvent += onAbilityExecuted;
			this._level.AbilityActivatingEvent += onAbilityActivating;
			while (!healAbilityExecuted)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				yield return NextUpdate.NextFrame;
			}
			this._level.AbilityExecutedEvent -= onAbilityExecuted;
			this._level.AbilityActivatingEvent -= onAbilityActivating;
			yield return this._timing.Call(this.WaitForUIState(typeof(UIStateCharacterSelected)), null);
			this.ClearObjectives();
			this.ClearGroundMarkers();
			this.SetInputActions(this._defaultInputActions);
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, true);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, true);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = null;
			yield break;
		}

		/// <summary>
		/// Guides a jet jump to targetPos. Arrows mark the spot from the start and the ability
		/// button is pointed out. Once the ability-selected state appears, the camera chases toward
		/// the spot, back-out actions are removed and the landing position is forced.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForJetJumpAbility(TacticalActor instigator, Vector3 targetPos)
		{
			if (this._view.SelectedActor != instigator)
			{
				throw new InvalidOperationException(string.Format("{0} is not selected", instigator));
			}
			this.AddGroundMarker(targetPos, this._arrowsMarker);
			this.SetObjective(this.ObjectivesData.UseJetJumpAbility.Localize(null));
			this.AddInputActions(new string[]
			{
				TacticalTutorial.IA_SelectAbility
			});
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, false);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(Utl.Vector3NaN)
			};
			// Takes the instigator's JetJumpAbility without any def; the handlers watch this
			// object.
			JetJumpAbility jetJumpAbility = instigator.GetAbility<JetJumpAbility>();
			AbilityButtonController button = this._view.TacticalModules.AbilitiesModule.GetButtonForAbility(jetJumpAbility);
			button.Button.SetInteractable(true);
			RectTransform highlightPlacementRect = (RectTransform)button.transform;
			TacticalTutorialUI.Instance.PlaceArrow(highlightPlacementRect.GetRectMiddleCenter(), Vector2.down);
			while (this.GetUIState<UIStateAbilitySelected>() == null)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				yield return NextUpdate.NextFrame;
			}
			TacticalTutorialUI.Instance.RemoveArrow();
			instigator.TacticalActorView.DoCameraChaseParam(null, new Vector3?(targetPos), false, false, false);
			this.RemoveInputActions(new string[]
			{
				TacticalTutorial.IA_Cancel,
				TacticalTutorial.IA_OptionsMenu
			});
			this.GetUIState<UIStateAbilitySelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(targetPos)
			};
			bool jetJumpAbilityExecuted = false;
			TacticalLevelController.AbilityEventHandler onAbilityExecuted = delegate(TacticalAbility ability, object parameter)
			{
				if (ability == jetJumpAbility)
				{
					jetJumpAbilityExecuted = true;
				}
			};
			TacticalLevelController.AbilityEventHandler onAbilityActivating = delegate(TacticalAbility ability, object parameter)
			{
				if (ability == jetJumpAbility)
				{
					this.SetInputActions(this._dummyInputActions);
				}
			};
			this._level.AbilityExecutedEvent += onAbilityExecuted;
			this._level.AbilityActivatingEvent += onAbilityActivating;
			while (!jetJumpAbilityExecuted)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				yield return NextUpdate.NextFrame;
			}
			this._level.AbilityExecutedEvent -= onAbilityExecuted;
			this._level.AbilityActivatingEvent -= onAbilityActivating;
			yield return this._timing.Call(this.WaitForUIState(typeof(UIStateCharacterSelected)), null);
			this.ClearObjectives();
			this.ClearGroundMarkers();
			this.SetInputActions(this._defaultInputActions);
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, true);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, true);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = null;
			yield break;
		}

		/// <summary>
		/// Guides an overwatch toward targetPos. After the overwatch-selected state appears, the
		/// camera chases toward the spot, pointer and selection markers are placed, back-out
		/// actions are removed and the direction is forced on that state.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForOverwatchAbility(TacticalActor instigator, Vector3 targetPos)
		{
			if (this._view.SelectedActor != instigator)
			{
				throw new InvalidOperationException(string.Format("{0} is not selected", instigator));
			}
			this.SetObjective(this.ObjectivesData.UseOverwatchAbility.Localize(null));
			this.AddInputActions(new string[]
			{
				TacticalTutorial.IA_SelectAbility,
				TacticalTutorial.IA_SetOverwatchAbility,
				TacticalTutorial.IA_ActivateAbility
			});
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, false);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(Utl.Vector3NaN)
			};
			OverwatchAbility overwatchAbility = instigator.GetAbility<OverwatchAbility>();
			AbilityButtonController button = this._view.TacticalModules.AbilitiesModule.GetButtonForAbility(overwatchAbility);
			button.Button.SetInteractable(true);
			RectTransform highlightPlacementRect = (RectTransform)button.transform;
			TacticalTutorialUI.Instance.PlaceArrow(highlightPlacementRect.GetRectMiddleCenter(), Vector2.down);
			while (this.GetUIState<UIStateOverwatchAbilitySelected>() == null)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				yield return NextUpdate.NextFrame;
			}
			TacticalTutorialUI.Instance.RemoveArrow();
			instigator.TacticalActorView.DoCameraChaseParam(null, new Vector3?(targetPos), false, false, false);
			this.AddGroundMarker(targetPos, this._pointerMarker);
			this.AddGroundMarker(targetPos, this._selectionMarker);
			this.RemoveInputActions(new string[]
			{
				TacticalTutorial.IA_Cancel,
				TacticalTutorial.IA_OptionsMenu
			});
			// Forced on UIStateOverwatchAbilitySelected, the state the loop above waited for.
			this.GetUIState<UIStateOverwatchAbilitySelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(targetPos)
			};
			bool overwatchAbilityExecuted = false;
			TacticalLevelController.AbilityEventHandler onAbilityExecuted = delegate(TacticalAbility ability, object parameter)
			{
				if (ability == overwatchAbility)
				{
					overwatchAbilityExecuted = true;
				}
			};
			TacticalLevelController.AbilityEventHandler onAbilityActivating = delegate(TacticalAbility ability, object parameter)
			{
				if (ability == overwatchAbility)
				{
					this.SetInputActions(this._dummyInputActions);
				}
			};
			this._level.AbilityExecutedEvent += onAbilityExecuted;
			this._level.AbilityActivatingEvent += onAbilityActivating;
			while (!overwatchAbilityExecuted)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				yield return NextUpdate.NextFrame;
			}
			this._level.AbilityExecutedEvent -= onAbilityExecuted;
			this._level.AbilityActivatingEvent -= onAbilityActivating;
			yield return this._timing.Call(this.WaitForUIState(typeof(UIStateCharacterSelected)), null);
			this.ClearObjectives();
			this.ClearGroundMarkers();
			this.SetInputActions(this._defaultInputActions);
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, true);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, true);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = null;
			yield break;
		}

		/// <summary>
		/// Generic step for any ability the instigator has with the given def; extraActions are
		/// added alongside SelectAbility. In the ability-selected state ActivateAbility is allowed,
		/// rotation is removed and the arrow points at confirm. Back in character-selected this is
		/// reversed and the arrow returns to the ability button. There is no activating handler, so
		/// input is not cut to rotation while the ability runs.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForSimpleAbility(TacticalActor instigator, TacticalAbilityDef abilityDef, string objectiveDescription, params string[] extraActions)
		{
			if (this._view.SelectedActor != instigator)
			{
				throw new InvalidOperationException(string.Format("{0} is not selected", instigator));
			}
			this.SetObjective(objectiveDescription);
			this.AddInputActions(new string[]
			{
				TacticalTutorial.IA_SelectAbility
			});
			this.AddInputActions(extraActions);
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, false);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(Utl.Vector3NaN)
			};
			// Found by def, so the handler's identity check matches only this actor's own instance
			// of the ability.
			TacticalAbility ability = instigator.GetAbilityWithDef<TacticalAbility>(abilityDef);
			AbilityButtonController button = this._view.TacticalModules.AbilitiesModule.GetButtonForAbility(ability);
			button.Button.SetInteractable(true);
			bool abilityExecuted = false;
			TacticalLevelController.AbilityEventHandler onAbilityExecuted = delegate(TacticalAbility ab, object param)
			{
				if (ab == ability)
				{
					abilityExecuted = true;
				}
			};
			this._level.AbilityExecutedEvent += onAbilityExecuted;
			while (!abilityExecuted)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				if (this.GetUIState<UIStateAbilitySelected>() != null)
				{
					this.AddInputActions(new string[]
					{
						TacticalTutorial.IA_ActivateAbility
					});
					this.RemoveInputActions(new string[]
					{
						TacticalTutorial.IA_RotateLeft,
						TacticalTutorial.IA_RotateRight,
						TacticalTutorial.IA_JoystickRotateLeft,
						TacticalTutorial.IA_JoystickRotateRight
					});
					RectTransform highlightPlacementRect = (RectTransform)this._view.TacticalModules.AbilityConfirmationButtonModule.ConfirmationAbilityButton.transform;
					TacticalTutorialUI.Instance.PlaceArrow(highlightPlacementRect.GetRectUpperCenter(), Vector2.down);
				}
				else if (this.GetUIState<UIStateCharacterSelected>() != null)
				{
					this.RemoveInputActions(new string[]
					{
						TacticalTutorial.IA_ActivateAbility
					});
					this.AddInputActions(new string[]
					{
						TacticalTutorial.IA_RotateLeft,
						TacticalTutorial.IA_RotateRight,
						TacticalTutorial.IA_JoystickRotateLeft,
						TacticalTutorial.IA_JoystickRotateRight
					});
					RectTransform buttonRect = (RectTransform)button.transform;
					TacticalTutorialUI.Instance.PlaceArrow(buttonRect.GetRectMiddleCenter(), Vector2.down);
				}
				yield return NextUpdate.NextFrame;
			}
			TacticalTutorialUI.Instance.RemoveArrow();
			this._level.AbilityExecutedEvent -= onAbilityExecuted;
			yield return this._timing.Call(this.WaitForUIState(typeof(UIStateCharacterSelected)), null);
			this.ClearObjectives();
			this.SetInputActions(this._defaultInputActions);
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, true);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, true);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = null;
			yield break;
		}

		/// <summary>
		/// Opens the inventory step and leaves it open. After the inventory state appears, the
		/// inventory input set is installed, compatibility auto-updates are turned off and every
		/// slot is disabled while still marked compatible. Modules and the forced target stay
		/// locked, so WaitForInventoryClosed must follow to undo them.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForInventoryOpened(TacticalActor instigator)
		{
			if (this._view.SelectedActor != instigator)
			{
				throw new InvalidOperationException(string.Format("{0} is not selected", instigator));
			}
			this.SetObjective(this.ObjectivesData.OpenInventory.Localize(null));
			this.AddInputActions(new string[]
			{
				TacticalTutorial.IA_SetInventoryAbility,
				TacticalTutorial.IA_ShowItemLabels
			});
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, false);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(Utl.Vector3NaN)
			};
			InventoryAbility inventoryAbility = instigator.GetAbility<InventoryAbility>();
			AbilityButtonController button = this._view.TacticalModules.AbilitiesModule.GetButtonForAbility(inventoryAbility);
			button.Button.SetInteractable(true);
			RectTransform highlightPlacementRect = (RectTransform)button.transform;
			TacticalTutorialUI.Instance.PlaceArrow(highlightPlacementRect.GetRectMiddleCenter(), Vector2.right);
			// Arrow and highlight both mark the inventory button, and both are removed once the
			// inventory state appears.
			TacticalTutorialUI.Instance.HighlightElement(highlightPlacementRect);
			while (this.GetUIState<UIStateInventory>() == null)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				yield return NextUpdate.NextFrame;
			}
			TacticalTutorialUI.Instance.RemoveArrow();
			TacticalTutorialUI.Instance.RemoveHighlight();
			this.ClearObjectives();
			this.SetInputActions(this._inventoryInputActions);
			this._view.TacticalModules.TacticalSoldierEquipModule.AutoUpdateCompatibility = false;
			this.SetAllInventorySlotsEnabledAndCompatible(false, true);
			yield break;
		}

		/// <summary>
		/// Counterpart to WaitForInventoryOpened. Squad management comes back first and the arrow
		/// points at the close button. Once the inventory state ends, slots, auto-update, modules,
		/// the forced target and default input are restored.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForInventoryClosed()
		{
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, true);
			RectTransform highlightPlacementRect = (RectTransform)this._view.TacticalModules.TacticalSoldierEquipModule.CloseButton.transform;
			TacticalTutorialUI.Instance.PlaceArrow(highlightPlacementRect.GetRectMiddleCenter(), Vector2.left);
			while (this.GetUIState<UIStateInventory>() != null)
			{
				yield return NextUpdate.NextFrame;
			}
			TacticalTutorialUI.Instance.RemoveArrow();
			this._view.TacticalModules.TacticalSoldierEquipModule.AutoUpdateCompatibility = true;
			this.SetAllInventorySlotsEnabledAndCompatible(true, true);
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, true);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, true);
			// Needs the view back in UIStateCharacterSelected after the inventory closes, or
			// GetUIState returns null here.
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = null;
			this.SetInputActions(this._defaultInputActions);
			yield break;
		}

		/// <summary>
		/// Hides the actor's inventory ability while the status screen is the goal, marks the actor
		/// and forces selection onto it. It then waits for the status state, swaps to the status
		/// input set and points at that screen's close button. After the screen closes, the
		/// inventory ability is returned.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForCharacterInfo(TacticalActor actor)
		{
			if (this._view.SelectedActor != actor)
			{
				throw new InvalidOperationException(string.Format("{0} is not selected", actor));
			}
			InventoryAbility inventoryAbility = actor.GetAbility<InventoryAbility>();
			// TakeAwayAbilitiesWithDef and ReturnAbilitiesByDef bracket the step. Stopping between
			// them leaves the actor without its inventory ability.
			this.TakeAwayAbilitiesWithDef(actor, inventoryAbility.InventoryAbilityDef);
			this.SetObjective(this.ObjectivesData.OpenCharacterInfo.Localize(null));
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, false);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Actor = actor
			};
			this.AddGroundMarker(actor.Pos, this._pointerMarker);
			while (this.GetUIState<UIStateCharacterStatus>() == null)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				yield return NextUpdate.NextFrame;
			}
			this.ClearGroundMarkers();
			// Any popup still open is closed as soon as the status screen appears.
			TacticalTutorial.ClosePopup();
			this.SetInputActions(this._characterInfoInputActions);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, true);
			RectTransform highlightPlacementRect = (RectTransform)this._view.TacticalModules.CharacterStatusModule.CloseButton.transform;
			TacticalTutorialUI.Instance.PlaceArrow(highlightPlacementRect.GetRectMiddleLeft(), Vector2.right);
			while (this.GetUIState<UIStateCharacterStatus>() != null)
			{
				yield return NextUpdate.NextFrame;
			}
			TacticalTutorialUI.Instance.RemoveArrow();
			this.SetInputActions(this._defaultInputActions);
			this.ReturnAbilitiesByDef(actor, inventoryAbility.InventoryAbilityDef);
			this.ClearObjectives();
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, true);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, true);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = null;
			yield break;
		}

		/// <summary>
		/// Ends when either the handler sees a rotate press or the camera's Euler angles leave the
		/// starting angles by more than a 0.01 tolerance, so rotation from any source counts.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForCameraRotationInput()
		{
			this.SetObjective(this.ObjectivesData.RotateTheCamera.Localize(null));
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, false);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(Utl.Vector3NaN)
			};
			bool cameraRotationInputHandled = false;
			// Only records that a rotate press happened. Returning false leaves the event as it
			// was.
			InputController.HandlerMethod onRotationInput = delegate(InputEvent ev)
			{
				if (ev.Type == InputEventType.Pressed)
				{
					if (ev.Name == TacticalTutorial.IA_RotateLeft || ev.Name == TacticalTutorial.IA_RotateRight || ev.Name == TacticalTutorial.IA_JoystickRotateLeft || ev.Name == TacticalTutorial.IA_JoystickRotateRight)
					{
						cameraRotationInputHandled = true;
					}
				}
				return false;
			};
			// The handler is detached right after the loop, so later presses no longer reach this
			// closure.
			this._input.EventHandlers.AddUnique(onRotationInput, -9000);
			Transform cameraTransform = this._view.CameraManager.Camera.transform;
			Vector3 initialCameraRotation = cameraTransform.rotation.eulerAngles;
			while (!cameraRotationInputHandled && Utl.Equals(initialCameraRotation, cameraTransform.rotation.eulerAngles, 0.01f))
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				yield return NextUpdate.NextFrame;
			}
			this._input.EventHandlers.Remove(onRotationInput);
			this.ClearObjectives();
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.EndTurnContainer, true);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, true);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = null;
			yield break;
		}
		
		/// <summary>
		/// Adds EndTurn and waits until the level's current faction changes. EndTurnContainer stays
		/// enabled. With placeArrow, it first waits for the container to reach anchored position
		/// zero within 0.1, then points an arrow up at the bottom edge of its button.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForEndTurn(bool placeArrow = true)
		{
			this.SetObjective(this.ObjectivesData.EndYourTurn.Localize(null));
			this.AddInputActions(new string[]
			{
				TacticalTutorial.IA_EndTurn
			});
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, false);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
			this.GetUIState<UIStateCharacterSelected>().ForcedSelectionTarget = new ForcedSelectionTarget
			{
				Position = new Vector3?(Utl.Vector3NaN)
			};
			if (placeArrow)
			{
				RectTransform endTurnContainerRect = (RectTransform)this._view.TacticalModules.EndTurnContainer.transform;
				// Waits for the container to settle near its resting spot, so the arrow is placed
				// against the button where it finally sits.
				while (!Utl.Equals(endTurnContainerRect.anchoredPosition, Vector2.zero, 0.1f))
				{
					yield return NextUpdate.NextFrame;
				}
				RectTransform highlightPlacementRect = (RectTransform)this._view.TacticalModules.EndTurnContainer.Button.transform;
				TacticalTutorialUI.Instance.PlaceArrow(highlightPlacementRect.GetRectLowerCenter(), Vector2.up);
			}
			// The faction is captured before the wait, so the step ends as soon as any other
			// faction becomes current.
			TacticalFaction currentFaction = this._level.CurrentFaction;
			while (this._level.CurrentFaction == currentFaction)
			{
				this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, false);
				yield return NextUpdate.NextFrame;
			}
			if (placeArrow)
			{
				TacticalTutorialUI.Instance.RemoveArrow();
			}
			this.ClearObjectives();
			this.SetInputActions(this._defaultInputActions);
			this.SetModuleInteractable(this._view.TacticalModules.AbilitiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.SquadManagementModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.SpottedEnemiesModule, true);
			this.SetModuleInteractable(this._view.TacticalModules.WeaponSelectionModule, true);
			yield break;
		}

		/// <summary>
		/// Returns at once if the given faction is not current. Otherwise it waits until a
		/// different faction is current.
		/// </summary>
		protected IEnumerator<NextUpdate> WaitForFactionTurn(TacticalFaction faction)
		{
			while (this._level.CurrentFaction == faction)
			{
				yield return NextUpdate.NextFrame;
			}
			yield break;
		}

		/// <summary>
		/// Applies both flags to every slot of every list in the soldier equip module. Opening the
		/// inventory uses (false, true) and closing uses (true, true).
		/// </summary>
		protected void SetAllInventorySlotsEnabledAndCompatible(bool slotsEnabled, bool slotsCompatible)
		{
			foreach (UIInventoryList uiinventoryList in this._view.TacticalModules.TacticalSoldierEquipModule.AllLists)
			{
				foreach (UIInventorySlot uiinventorySlot in uiinventoryList.Slots)
				{
					uiinventorySlot.EventHandlersEnabled = slotsEnabled;
					uiinventorySlot.Compatible = slotsCompatible;
				}
			}
		}

		/// <summary>
		/// Removes every ability on the actor whose AbilityDef equals abilityDef and records it.
		/// Returns true if any were removed, false when none matched. The matches are copied into a
		/// list first, so the loop does not walk a sequence that RemoveAbility may change. Repeated
		/// calls append to the same per-actor list.
		/// </summary>
		protected bool TakeAwayAbilitiesWithDef(TacticalActor actor, TacticalAbilityDef abilityDef)
		{
			List<TacticalAbility> removedAbilities;
			if (!this._removedAbilitiesByActor.TryGetValue(actor, out removedAbilities))
			{
				removedAbilities = new List<TacticalAbility>();
				this._removedAbilitiesByActor.Add(actor, removedAbilities);
			}
			bool result = false;
			foreach (TacticalAbility tacticalAbility in (from ta in actor.GetAbilitiesFiltered<TacticalAbility>((Ability ta) => ta.AbilityDef == abilityDef)
			select ta).ToList<TacticalAbility>())
			{
				actor.RemoveAbility(tacticalAbility);
				removedAbilities.Add(tacticalAbility);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Re-adds recorded abilities whose TacticalAbilityDef equals abilityDef, each with its own
		/// Source, and drops them from the record. Returns false when the actor has no record or
		/// nothing matches. ToList is required because the loop removes items from the very list it
		/// filters.
		/// </summary>
		protected bool ReturnAbilitiesByDef(TacticalActor actor, TacticalAbilityDef abilityDef)
		{
			List<TacticalAbility> removedAbilities;
			if (!this._removedAbilitiesByActor.TryGetValue(actor, out removedAbilities))
			{
				return false;
			}
			bool result = false;
			foreach (TacticalAbility tacticalAbility in (from ta in removedAbilities.Where((TacticalAbility ta) => ta.TacticalAbilityDef == abilityDef)
			select ta).ToList<TacticalAbility>())
			{
				actor.AddAbility(tacticalAbility, tacticalAbility.Source);
				removedAbilities.Remove(tacticalAbility);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Unlike the bulk setter, one flag drives both the enabled and the compatible state.
		/// </summary>
		protected static void SetInventorySlotEnabled(UIInventorySlot slot, bool slotsEnabled)
		{
			slot.EventHandlersEnabled = slotsEnabled;
			slot.Compatible = slotsEnabled;
		}

		/// <summary>
		/// Builds a forced move-and-attack for the instigator against the target from sourcePos,
		/// with a path length of zero. It uses the first equipment tagged with weaponTagDef, and
		/// First throws if the instigator has none. The optional callbacks are stored on the action
		/// unchanged.
		/// </summary>
		protected static ForcedAIAction CreateAttackForcedAIAction(Vector3 sourcePos, TacticalActor instigator, TacticalActor target, GameTagDef weaponTagDef, Action beforeExecution = null, Action afterExecution = null)
		{
			return new ForcedAIAction
			{
				AIAction = new AIActionMoveAndAttack(),
				AIScoredTarget = new AIScoredTarget
				{
					Actor = instigator,
					Target = new TacAITarget
					{
						Actor = target,
						Equipment = instigator.Equipments.Equipments.First((Equipment eq) => eq.GameTags.Contains(weaponTagDef)),
						Pos = sourcePos,
						PathLength = 0f
					}
				},
				BeforeExecution = beforeExecution,
				AfterExecution = afterExecution
			};
		}

		/// <summary>
		/// Builds a forced move of the actor to the position, with a path length of zero, carrying
		/// the optional callbacks.
		/// </summary>
		protected static ForcedAIAction CreateMoveToPositionForcedAIAction(TacticalActor actor, Vector3 position, Action beforeExecution = null, Action afterExecution = null)
		{
			return new ForcedAIAction
			{
				AIAction = new AIActionMoveToPosition(),
				AIScoredTarget = new AIScoredTarget
				{
					Actor = actor,
					Target = new TacAITarget
					{
						Pos = position,
						PathLength = 0f
					}
				},
				BeforeExecution = beforeExecution,
				AfterExecution = afterExecution
			};
		}

		/// <summary>
		/// Builds a forced shield deployment facing the given direction. Only Direction is set on
		/// the target.
		/// </summary>
		protected static ForcedAIAction CreateDeployShieldForcedAIAction(TacticalActor actor, Vector3 direction, Action beforeExecution = null, Action afterExecution = null)
		{
			return new ForcedAIAction
			{
				AIAction = new AIActionDeployShield(),
				AIScoredTarget = new AIScoredTarget
				{
					Actor = actor,
					Target = new TacAITarget
					{
						Direction = direction
					}
				},
				BeforeExecution = beforeExecution,
				AfterExecution = afterExecution
			};
		}

		/// <summary>
		/// Builds a forced end of this character's turn, with the actor set as both the acting
		/// actor and the target actor.
		/// </summary>
		protected static ForcedAIAction CreateEndTurnForcedAIAction(TacticalActor actor, Action beforeExecution = null, Action afterExecution = null)
		{
			return new ForcedAIAction
			{
				AIAction = new AIActionEndCharacterTurn(),
				AIScoredTarget = new AIScoredTarget
				{
					Actor = actor,
					Target = new TacAITarget
					{
						Actor = actor
					}
				},
				BeforeExecution = beforeExecution,
				AfterExecution = afterExecution
			};
		}
	}
}
