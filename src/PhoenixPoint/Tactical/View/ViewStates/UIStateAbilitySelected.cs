/*
 * Drives the tactical screen while one ability of an actor is chosen but not yet carried out.
 * EnterState snapshots the ability's targets into _abilityTargets and _targetActors, fills in the
 * action bar predictions, markers and target list, and subscribes to the UI modules' events.
 * UpdateState then follows the cursor each frame to pick the hovered target, redraw the hover
 * marker and refresh health bar damage previews. Confirming by button, click or input calls
 * ActivateAbility, while switching ability, character or equipment replaces this state. ExitState
 * releases the targetable lock, clears the predictions and markers, and removes every handler that
 * EnterState added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Cameras;
using Base.Input;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.UI;
using PhoenixPoint.Tactical.View.ViewModules;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewStates;

public class UIStateAbilitySelected : TacticalViewState
{
	private TacticalAbility _selectedAbility;

	private MoveAbilityTargetData _moveAbilityTarget;

	private List<TacticalAbilityTarget> _abilityTargets;

	private List<TacticalActorBase> _targetActors;

	private int _selectedAbilityTargetIndex;

	/// <summary>
	/// Holds the target actors of damage-simulating abilities from EnterState until it is disposed
	/// first thing in ExitState.
	/// </summary>
	protected readonly MultiForceDummyTargetableLock _targetableLocker;

	/// <summary>
	/// Remembers the actor whose damage was last previewed, so UpdateState does not reset and
	/// re-simulate every frame while the cursor stays on the same actor.
	/// </summary>
	private TacticalActorBase _lastHoveredActor;

	/// <summary>
	/// Makes a multiple-target simulation run once per hover series instead of every frame.
	/// EnterState sets it to false.
	/// </summary>
	private bool _targetsAlreadyPredicted;

	/// <summary>
	/// Created lazily by UpdateSelectedTargetGroundMarker and then reused and moved rather than
	/// recreated.
	/// </summary>
	private GroundMarker _selectedTargetMarker;

	private UIModuleInputType _inputTypeModule => _tacticalModules.InputTypeModule;

	private UIModuleSquadManagement _squadManagementModule => _tacticalModules.SquadManagementModule;

	private UIModuleWeaponSelection _weaponSelectionModule => _tacticalModules.WeaponSelectionModule;

	private UIModuleAbilities _abilitiesModule => _tacticalModules.AbilitiesModule;

	private UIModuleAbilityConfirmationButton _abilityConfirmationButtonModule => _tacticalModules.AbilityConfirmationButtonModule;

	private UIModuleSpottedEnemies _spottedEnemiesModule => _tacticalModules.SpottedEnemiesModule;

	private UIModuleActionBar _actionBarModule => _tacticalModules.ActionBarModule;

	private UIModuleEndTurnContainer _endTurnModule => _tacticalModules.EndTurnContainer;

	private UIModuleNavigation _navigationModule => _tacticalModules.NavigationModule;

	public ForcedSelectionTarget ForcedSelectionTarget { get; set; }

	public TacticalAbilityTarget SelectedAbilityTarget
	{
		get
		{
			// The index is -1 until EnterState runs and can be -1 after an IndexOf miss, so any
			// out-of-range index yields null rather than throwing.
			if (GetSelectedAbilityTargetIndex() >= 0 && GetSelectedAbilityTargetIndex() < _abilityTargets.Count)
			{
				return _abilityTargets[GetSelectedAbilityTargetIndex()];
			}
			return null;
		}
	}

	public UIStateAbilitySelected(TacticalAbility ability, object abilityTarget = null)
	{
		// -1 means no target is selected. EnterState moves it to 0 once the targets are known.
		_selectedAbilityTargetIndex = -1;
		_targetableLocker = new MultiForceDummyTargetableLock();
		_selectedAbility = ability;
		// The as-cast leaves this null for any other target object. When it is set, the state
		// confirms a move to that fixed tile and ignores the cursor.
		_moveAbilityTarget = abilityTarget as MoveAbilityTargetData;
	}

	protected override void EnterState()
	{
		Context.View.MainUILayer.SetActiveState("AbilitySelected");
		Context.View.SetInputState("AbilitySelected");
		_inputTypeModule.SetInputType(Context.View, Context.Input.InputType);
		_weaponSelectionModule.SwitchInputHints(Context.Input.InputType);
		// For a preselected move, the hover marker sits on the destination tile and the AP and WP
		// costs come from the path length.
		if (_moveAbilityTarget != null)
		{
			Vector3 markerPosition = _moveAbilityTarget.Position + Vector3.up * Context.View.GroundMarkerVerticalOffset;
			MoveAbilitySceneViewElement moveViewElement = (MoveAbilitySceneViewElement)_selectedAbility.TacticalActor.GetAbility<MoveAbility>().SceneViewElement;
			moveViewElement.DrawHoverMarker(Context, markerPosition, markerPosition, null);
			moveViewElement.IsTileSelected(true);
			_abilityConfirmationButtonModule.SetDescriptionApAndWpValues(_selectedAbility, _moveAbilityTarget.PathLength);
			_actionBarModule.SetPredictions(_moveAbilityTarget.PathLength, _moveAbilityTarget);
		}
		else
		{
			// Without a move, negative infinity is passed as the path length. The action bar
			// prediction is then chosen by the ability's cost.
			_abilityConfirmationButtonModule.SetDescriptionApAndWpValues(_selectedAbility, float.NegativeInfinity);
			if (_selectedAbility.TacticalAbilityDef.EndsTurn)
			{
				// End-turn and enter-vehicle abilities preview no action point spend. Other
				// turn-ending abilities preview the full bar.
				if (_selectedAbility is EndTurnAbility || _selectedAbility is EnterVehicleAbility)
				{
					_actionBarModule.SetPredictions(0f);
				}
				else
				{
					_actionBarModule.SetMaxPrediction();
				}
			}
			else if (_selectedAbility.UsesActionPoints && _selectedAbility.FractActionPointCost > 0f)
			{
				_actionBarModule.SetPredictions(_selectedAbility.PredictionActionPointCost);
			}
			else if (!_selectedAbility.UsesActionPoints && _selectedAbility.PredictionActionPointCost == 0f)
			{
				// An ability that uses no action points and predicts zero cost clears the
				// prediction. Cases matching no branch leave the bar as it was.
				_actionBarModule.ResetPrediction();
			}
		}
		GroundMarker selectionMarker = new GroundMarker(GroundMarkerType.FriendlySelection, _selectedAbility.TacticalActor.Pos + Vector3.up * Context.View.GroundMarkerVerticalOffset);
		// The marker is added with setPosition false, so its visual object is placed by hand on
		// the next line.
		Context.View.Markers.AddGroundMarker(GroundMarkerGroup.Selection, selectionMarker, setPosition: false);
		// The position is set again on the visual object because the marker was added with
		// setPosition false.
		selectionMarker.VisualObject.transform.position = _selectedAbility.TacticalActor.Pos + Vector3.up * Context.View.GroundMarkerVerticalOffset;
		PlanarScrollCamera cameraOfType = Context.CameraDirector.Manager.GetCameraOfType<PlanarScrollCamera>();
		if (cameraOfType != null)
		{
			// Keeps selection marker visibility in step with the camera's floor level. ExitState
			// removes this handler, and the call at the end of EnterState applies the current
			// level once.
			cameraOfType.OnCameraChangeLevel += OnCameraLevelChanged;
		}
		_abilityConfirmationButtonModule.SetAbility(_selectedAbility, true, !_selectedAbility.TacticalAbilityDef.ViewElementDef.HideConfirmationButton);
		_abilityConfirmationButtonModule.OnAbilityConfirmed += AbilityConfirmed;
		_navigationModule.SetVisibleButtons(UIModuleNavigation.CharacterSelectedButtons);
		_navigationModule.OnButtonPress += OnNavigationButtonPress;
		_endTurnModule.OnButtonPress += EndTurn;
		_abilitiesModule.SelectedAbility = _selectedAbility;
		_abilitiesModule.OnAbilitySelected += OnAbilitySelected;
		_abilitiesModule.SetAbilities(_selectedAbility.TacticalActor, Context.Input);
		_abilitiesModule.ShowGamepadHints(Context.Input.InputType == InputType.Joystick, false);
		_squadManagementModule.OnSquadMemberSwitched += OnSquadMemberSwitched;
		_squadManagementModule.OnSelectConsequentCharacterEvent += SelectConsequentCharacter;
		_squadManagementModule.OnSwitchCharacterHotkeyClick += OnSwitchCharacterHotkeyClickHandler;
		_weaponSelectionModule.OnEquipmentSwitched += OnEquipmentSwitched;
		_weaponSelectionModule.OnEquipmentSelected += OnEquipmentSelected;
		// Targets are gathered once on entry and not refreshed while this state is active.
		_abilityTargets = _selectedAbility.GetTargets().ToList();
		_targetActors = (from at in _abilityTargets.Where((TacticalAbilityTarget at) => at.Actor != null)
			select at.Actor).ToList();
		// Read before SetSelectedAbilityTargetIndex(0), because that call pushes the first
		// target's actor into the module and would overwrite the earlier choice.
		TacticalActorBase selectedTarget = _spottedEnemiesModule.SelectedTarget;
		SetSelectedAbilityTargetIndex(0);
		_spottedEnemiesModule.ResetTargetButtons();
		_spottedEnemiesModule.ShowGamepadEnemyCycleButtons(isShown: false);
		if (_targetActors.Any())
		{
			// Healing abilities list allies in the spotted-targets panel and keep the previously
			// selected actor when it is among them. IndexOf gives -1 otherwise, which leaves
			// SelectedAbilityTarget null.
			if (_selectedAbility.TraitsToApply.Contains("heal"))
			{
				_spottedEnemiesModule.AddHealingObjects(_targetActors.ToList());
				if (selectedTarget != null)
				{
					SetSelectedAbilityTargetIndex(_targetActors.IndexOf(selectedTarget));
				}
				else
				{
					SetSelectedAbilityTargetIndex(0);
				}
				_spottedEnemiesModule.OnSpottedTargetSelected += OnTargetActorSelected;
			}
			else
			{
				List<TacticalActorBase> targetActors = _targetActors;
				if (_selectedAbility.SimulatesDamage)
				{
					// Damage-simulating abilities lock their target actors through
					// _targetableLocker until ExitState disposes it.
					_targetableLocker.Add(targetActors);
				}
				// Only living actors are listed, wrapped as fresh targets and sorted against the
				// position of the currently selected target's actor.
				List<TacticalAbilityTarget> aliveTargets = (from a in targetActors.Where((TacticalActorBase a) => a.IsAlive)
					select new TacticalAbilityTarget(a)).ToList();
				TacticalViewState.SortTargets(SelectedAbilityTarget.Actor.Pos, aliveTargets);
				// The list is skipped when the only living target is the acting actor itself, as
				// with a self-targeted ability.
				if (aliveTargets.Count != 1 || aliveTargets[0].Actor != _selectedAbility.TacticalActor)
				{
					_spottedEnemiesModule.SetAllEnemies(aliveTargets, _abilityTargets, SelectedAbilityTarget);
					_spottedEnemiesModule.ShowGamepadEnemyCycleButtons(Context.Input.InputType == InputType.Joystick);
					_spottedEnemiesModule.OnSpottedTargetSelected += OnTargetActorSelected;
				}
				// The first preview uses the target chosen above, and return fire is predicted
				// against that same target.
				SimulateDamagePrediction(SelectedAbilityTarget);
				CalculateReturnFirePredictions();
			}
			HighlightTargetActors(highlight: true);
		}
		// Target markers are drawn only for enabled abilities without a preset move destination.
		if (_moveAbilityTarget == null && _selectedAbility.IsEnabled())
		{
			_selectedAbility.SceneViewElement.DrawTargetMarkers(Context);
		}
		_targetsAlreadyPredicted = false;
		TacUtil.UpdateActionMarkers(_selectedAbility.TacticalActor, Context);
		TacUtil.UpdateHoveredAbilityActionMarkers(_selectedAbility.TacticalActor, Context, _selectedAbility);
		if (cameraOfType != null)
		{
			OnCameraLevelChanged();
		}
	}

	private int GetSelectedAbilityTargetIndex()
	{
		return _selectedAbilityTargetIndex;
	}

	private void SetSelectedAbilityTargetIndex(int index)
	{
		_selectedAbilityTargetIndex = index;
		UpdateSelectedTargetGroundMarker();
		// Keeps the spotted-targets panel's highlighted actor matched to the index. Ground-only
		// targets leave the panel untouched.
		if (SelectedAbilityTarget?.Actor != null)
		{
			_spottedEnemiesModule.SetSelectedTarget(SelectedAbilityTarget.Actor);
		}
	}

	private void UpdateSelectedTargetGroundMarker()
	{
		// Hides the marker when there is no target. If the target has no actor or the ability's
		// view definition asks for no marker, the marker is left as it was.
		if (SelectedAbilityTarget == null)
		{
			_selectedTargetMarker?.SetVisualObjectActive(active: false);
		}
		else if (SelectedAbilityTarget.Actor != null && _selectedAbility.SceneViewElement != null && _selectedAbility.SceneViewElement.Def != null && _selectedAbility.SceneViewElement.Def.SelectedTargetMarker != GroundMarkerType.None)
		{
			if (_selectedTargetMarker == null)
			{
				_selectedTargetMarker = new GroundMarker(_selectedAbility.SceneViewElement.Def.SelectedTargetMarker);
				Context.View.Markers.AddGroundMarker(GroundMarkerGroup.Selection, _selectedTargetMarker, setPosition: false);
			}
			_selectedTargetMarker.SetVisualObjectActive(active: true);
			_selectedTargetMarker.VisualObject.transform.position = SelectedAbilityTarget.Actor.Pos;
		}
	}

	private void CalculateReturnFirePredictions()
	{
		// Return fire is only predicted for attack abilities that have a selected target and at
		// least one target actor.
		if (!_targetActors.Any() || SelectedAbilityTarget == null || !(_selectedAbility is IAttackAbility))
		{
			return;
		}
		List<ReturnFireAbility> returnFireAbilities = Context.LevelController.GetReturnFireAbilities(_selectedAbility.TacticalActor, null, SelectedAbilityTarget);
		if (returnFireAbilities != null)
		{
			List<TacticalActorBase> attackers = returnFireAbilities.Select((ReturnFireAbility ab) => ab.TacticalActor).OfType<TacticalActorBase>().ToList();
			_spottedEnemiesModule.SetReturnFirePredictions(attackers);
		}
	}

	protected void HighlightTargetActors(bool highlight)
	{
		foreach (IHighlightable item in _targetActors.OfType<IHighlightable>())
		{
			item.Highlight(highlight, false, highlight);
		}
	}

	protected override void UpdateState()
	{
		// A NaN grid position means the cursor is not over the action grid, so this frame is
		// skipped.
		if (Utl.IsNaN(Context.View.SelectAtCursor().ActionGridPos))
		{
			return;
		}
		TacticalAbilityTarget abilityTargetAtCursor = GetAbilityTargetAtCursor();
		Vector3 actorOrWorkingPosition = abilityTargetAtCursor.GetActorOrWorkingPosition();
		float positionDelta = _selectedAbility.TacticalActor.TacticalNav.ValidPositionDelta();
		// If the hover marker already sits at the cursor's position within the navigation
		// tolerance, nothing has changed and redrawing is skipped.
		if (_selectedAbility.SceneViewElement.HoverMarker != null && Utl.Equals(actorOrWorkingPosition, _selectedAbility.SceneViewElement.HoverMarker.VisualObject.transform.position, positionDelta))
		{
			return;
		}
		bool foundTarget = false;
		if (_abilityTargets == null)
		{
			return;
		}
		if (_selectedAbility.SimulatesDamage)
		{
			// Area abilities simulate all their simulation targets once. Single-target abilities
			// re-simulate only when the hovered actor changes to one of the target actors.
			if (_selectedAbility.MultipleTargetSimulation)
			{
				if (!_targetsAlreadyPredicted)
				{
					_targetsAlreadyPredicted = true;
					ResetDamagePredictions();
					foreach (TacticalAbilityTarget simulationTargetActor in _selectedAbility.GetSimulationTargetActors())
					{
						SimulateDamagePrediction(simulationTargetActor);
					}
				}
			}
			else if (abilityTargetAtCursor.Actor != null && _lastHoveredActor != abilityTargetAtCursor.Actor)
			{
				ResetDamagePredictions();
				foreach (TacticalActorBase targetActor in _targetActors)
				{
					if (abilityTargetAtCursor.Actor == targetActor)
					{
						_lastHoveredActor = targetActor;
						SimulateDamagePrediction(abilityTargetAtCursor);
						break;
					}
				}
			}
		}
		// A target matches by same actor or by position within the tolerance. The loop does not
		// stop at the first match, so the last matching target becomes the selected one.
		foreach (TacticalAbilityTarget abilityTarget in _abilityTargets)
		{
			if ((abilityTargetAtCursor.Actor != null && abilityTargetAtCursor.Actor == abilityTarget.Actor) || Utl.Equals(actorOrWorkingPosition, abilityTarget.GetActorOrWorkingPosition(), positionDelta))
			{
				Vector3 now = _selectedAbility.TacticalActor.Pos + Vector3.up * Context.View.GroundMarkerVerticalOffset;
				foundTarget = true;
				_selectedAbility.SceneViewElement.DrawHoverMarker(Context, actorOrWorkingPosition, now, abilityTarget);
				_selectedAbility.SceneViewElement.SetupValidHoverMarker();
				SetSelectedAbilityTargetIndex(_abilityTargets.IndexOf(abilityTarget));
			}
		}
		// No target under the cursor draws the hover marker at the cursor along with the invalid
		// cursor.
		if (!foundTarget)
		{
			Vector3 actorMarkerPosition = _selectedAbility.TacticalActor.Pos + Vector3.up * Context.View.GroundMarkerVerticalOffset;
			_selectedAbility.SceneViewElement.DrawHoverMarker(Context, actorOrWorkingPosition, actorMarkerPosition, abilityTargetAtCursor);
			_selectedAbility.SceneViewElement.DrawInvalidCursor(actorMarkerPosition, Context);
		}
	}

	private void OnAbilitySelected(TacticalAbility ability)
	{
		// The filter ignores the no-valid-targets state, so this branch handles an ability
		// disabled for some other reason. It is still shown in a fresh selection state.
		if (!ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
		{
			UIStateAbilitySelected state = new UIStateAbilitySelected(ability);
			SwitchToState(state, StateStackAction.ReplaceTop);
		}
		else if (ability == _selectedAbility && ability.HasValidTargets)
		{
			AbilityConfirmed();
		}
		else if (ability is ShootAbility shootAbility)
		{
			UIStateShoot shootState = null;
			// Ground-targeting shots open the shoot state without a target list. Other shots pass
			// the ability's current targets.
			if (IsTargetingGround(shootAbility))
			{
				shootState = new UIStateShoot(ability, Context.View.SelectedActor, null);
			}
			else
			{
				shootState = new UIStateShoot(ability, Context.View.SelectedActor, ability.GetTargets().ToList());
			}
			SwitchToState(shootState, StateStackAction.ReplaceTop);
		}
		else if (ability is InventoryAbility)
		{
			Context.View.ToInventoryViewState();
		}
		else if (ability is OverwatchAbility overwatchAbility)
		{
			SwitchToState(new UIStateOverwatchAbilitySelected(overwatchAbility), StateStackAction.ReplaceTop);
		}
		else
		{
			SwitchToState(new UIStateAbilitySelected(ability), StateStackAction.ReplaceTop);
		}
	}

	protected override void ExitState()
	{
		// Disposing the lock and clearing previews come first, so health bars and locked actors do
		// not keep this state's preview once it is gone.
		_targetableLocker.Dispose();
		ResetDamagePredictions();
		PlanarScrollCamera cameraOfType = Context.CameraDirector.Manager.GetCameraOfType<PlanarScrollCamera>();
		if (cameraOfType != null)
		{
			cameraOfType.OnCameraChangeLevel -= OnCameraLevelChanged;
		}
		_abilityConfirmationButtonModule.OnAbilityConfirmed -= AbilityConfirmed;
		_abilitiesModule.SelectedAbility = null;
		_abilitiesModule.OnAbilitySelected -= OnAbilitySelected;
		_navigationModule.OnButtonPress -= OnNavigationButtonPress;
		_endTurnModule.OnButtonPress -= EndTurn;
		_squadManagementModule.OnSquadMemberSwitched -= OnSquadMemberSwitched;
		_squadManagementModule.OnSelectConsequentCharacterEvent -= SelectConsequentCharacter;
		_squadManagementModule.OnSwitchCharacterHotkeyClick -= OnSwitchCharacterHotkeyClickHandler;
		_weaponSelectionModule.OnEquipmentSwitched -= OnEquipmentSwitched;
		_weaponSelectionModule.OnEquipmentSelected -= OnEquipmentSelected;
		// Clears every ground marker, including the selection marker and _selectedTargetMarker.
		Context.View.Markers.ClearGroundMarkers();
		// The spotted-target handler and highlights were only set up when there were target
		// actors. Removing a handler that was never added does nothing for a C# event.
		if (_targetActors.Any())
		{
			_spottedEnemiesModule.OnSpottedTargetSelected -= OnTargetActorSelected;
			HighlightTargetActors(highlight: false);
		}
		_selectedAbility.SceneViewElement.StopDrawing();
	}

	private void OnCameraLevelChanged()
	{
		// The visibility threshold is the camera's final target height plus one floor height.
		float levelOffset = Context.View.CameraDirector.Manager.FinalTarget.y + TacticalView.FloorHeight;
		Context.View.Markers.UpdateGroundMarkersVisibility(GroundMarkerGroup.Selection, levelOffset);
	}

	private void OnTargetActorSelected(TacticalActorBase actor, Button selectedButton)
	{
		_spottedEnemiesModule.ResetButtonSelection();
		// The panel's selections are reset first so that only the clicked button shows its
		// selected icon.
		selectedButton.transform.Find("Selected_Icon").gameObject.SetActive(true);
		// The actor's index in _targetActors is used as the target index.
		SetSelectedAbilityTargetIndex(_targetActors.IndexOf(actor));
		actor.TacticalActorViewBase.DoCameraChase(false);
		ResetDamagePredictions();
		if (SelectedAbilityTarget != null)
		{
			SimulateDamagePrediction(SelectedAbilityTarget);
		}
	}

	private void SimulateDamagePrediction(TacticalAbilityTarget target)
	{
		if (_selectedAbility.SimulatesDamage)
		{
			// The prediction comes from the level's situation cache and is applied only while its
			// simulation count is below the view's limit.
			DamagePrediction predictionForTargetActor = Context.LevelController.SituationCache.GetPredictionForTargetActor(null, 0f, _selectedAbility.TacticalActorBase.Pos, target, false, -1, _selectedAbility);
			if (predictionForTargetActor != null && predictionForTargetActor.Simulations < Context.View.DamageSimulationsLimit)
			{
				// Only TacticalActor targets get a health bar preview. Other actors are skipped.
				TacticalActor tacticalActor = target.Actor as TacticalActor;
				if (tacticalActor != null)
				{
					tacticalActor.TacticalActorView.UpdateHealthbarPredictions(predictionForTargetActor);
				}
			}
		}
	}

	private void ResetDamagePredictions()
	{
		// Clears previews on every actor on the map, not only on this ability's targets.
		foreach (TacticalActorBase actor in Context.Map.GetActors<TacticalActorBase>())
		{
			if (actor.TacticalActorViewBase != null)
			{
				actor.TacticalActorViewBase.UpdateHealthbarPredictions(null);
			}
		}
	}

	private TacticalAbilityTarget GetAbilityTargetAtCursor()
	{
		if (_moveAbilityTarget != null)
		{
			return _moveAbilityTarget.ToTarget();
		}
		SelectionInfo selectionInfo = Context.View.SelectAtCursor();
		TacticalAbilityTarget tacticalAbilityTarget = null;
		// A hovered actor becomes the target. Otherwise the cursor's grid position does.
		tacticalAbilityTarget = ((!(selectionInfo.Actor != null)) ? new TacticalAbilityTarget(selectionInfo.ActionGridPos) : new TacticalAbilityTarget(selectionInfo.Actor));
		if (_selectedAbility is IConeTargetedAbility coneTargetedAbility)
		{
			// Cone abilities also get their shooting origin and a cone built from the target
			// position and the ability's spread.
			tacticalAbilityTarget.ShootFromPos = _selectedAbility.TacticalActor.Pos;
			tacticalAbilityTarget.Cone = coneTargetedAbility.GetAbilityTargetCone(tacticalAbilityTarget.PositionToApply, coneTargetedAbility.GetConeSpreadDegrees(), tacticalAbilityTarget);
		}
		return tacticalAbilityTarget;
	}

	private void AbilityConfirmed()
	{
		// Priority is the preset move destination, then the selected target, then the first
		// target. With an empty target list that is null.
		if (_moveAbilityTarget != null)
		{
			ActivateAbility(_moveAbilityTarget.ToTarget());
		}
		else if (SelectedAbilityTarget != null)
		{
			ActivateAbility(SelectedAbilityTarget);
		}
		else
		{
			ActivateAbility(_abilityTargets.FirstOrDefault());
		}
	}

	private void ActivateAbility(TacticalAbilityTarget target)
	{
		// An ability already executing is not activated again. ClearStackAndPush replaces this
		// whole state stack, and drawing stops in either case.
		if (!_selectedAbility.IsExecuting)
		{
			ActivateAbility(_selectedAbility, target, StateStackAction.ClearStackAndPush);
		}
		_selectedAbility.SceneViewElement.StopDrawing();
	}

	protected override void OnSelect()
	{
		// Clicks over the UI or on a disabled ability are ignored.
		if (CursorOverGui || !_selectedAbility.IsEnabled())
		{
			return;
		}
		if (_moveAbilityTarget != null)
		{
			GroundMarker hoverMarker = Context.View.SelectedActor.GetAbility<MoveAbility>().SceneViewElement.HoverMarker;
			// For a preset move, the click must land within 0.2 of the move's hover marker to
			// confirm. Any other click does nothing.
			if (Utl.Equals(Context.View.SelectAtCursor().ActionGridPos, hoverMarker.VisualObject.transform.position, 0.2f))
			{
				ActivateAbility(GetAbilityTargetAtCursor());
			}
			return;
		}
		TacticalAbilityTarget abilityTargetAtCursor = GetAbilityTargetAtCursor();
		Vector3 actorOrWorkingPosition = abilityTargetAtCursor.GetActorOrWorkingPosition();
		float valuePositionDelta = _selectedAbility.TacticalActor.TacticalNav.ValidPositionDelta();
		foreach (TacticalAbilityTarget abilityTarget in _abilityTargets)
		{
			// An actor click is checked by actor and a ground click by position.
			// ForcedSelectionTarget, when set, must approve the actor or the position before
			// activation.
			if (abilityTargetAtCursor.Actor != null && abilityTargetAtCursor.Actor == abilityTarget.Actor && (ForcedSelectionTarget == null || ForcedSelectionTarget.CheckSelectionTarget((TacticalActor)abilityTarget.Actor)))
			{
				ActivateAbility(abilityTarget);
			}
			else if (Utl.Equals(actorOrWorkingPosition, abilityTarget.GetActorOrWorkingPosition(), valuePositionDelta) && (ForcedSelectionTarget == null || ForcedSelectionTarget.CheckSelectionTarget(actorOrWorkingPosition)))
			{
				ActivateAbility(abilityTarget);
			}
		}
	}

	private void OnNavigationButtonPress(NavigationButtons button)
	{
		switch (button)
		{
		case NavigationButtons.EndTurn:
			EndTurn();
			break;
		case NavigationButtons.RotateCameraClockwise:
			RotateCameraClockwise();
			break;
		case NavigationButtons.RotateCameraCntrClockwise:
			RotateCameraCntrClockwise();
			break;
		case NavigationButtons.ShowOptions:
			ShowOptions();
			break;
		}
	}

	private void OnSwitchCharacterHotkeyClickHandler()
	{
		SelectNextCharacter();
	}

	private TacticalActor SelectConsequentCharacter(bool forwardDirection)
	{
		if (forwardDirection)
		{
			SelectNextCharacter();
		}
		else
		{
			SelectPrevCharacter();
		}
		// Always returns null.
		return null;
	}

	private void OnSquadMemberSwitched(TacticalActor actor)
	{
		// A dead squad member is only shown by the camera. Selection and state are left unchanged.
		if (actor.IsDead)
		{
			actor.TacticalActorView.DoCameraChase(false);
			return;
		}
		Context.View.SelectedActor = actor;
		SwitchToCharacterSelectedState();
	}

	private void OnEquipmentSelected(Equipment equipment, bool incrementWeaponWheel)
	{
		// Actors with the "terminal" trait cannot change equipment from here.
		if (!Context.View.SelectedActor.HasAbilityTrait("terminal"))
		{
			Context.View.SelectedActor.Equipments.SetSelectedEquipment(equipment);
			SwitchToCharacterSelectedState();
		}
	}

	private void OnEquipmentSwitched()
	{
		if (!Context.View.SelectedActor.HasAbilityTrait("terminal"))
		{
			int equipmentIndex = Context.View.SelectedActor.Equipments.Equipments.IndexOf(Context.View.SelectedActor.Equipments.SelectedEquipment);
			// Global.IncRotate gets the next index from the current index and the equipment count.
			equipmentIndex = Global.IncRotate(equipmentIndex, Context.View.SelectedActor.Equipments.Equipments.Count);
			_weaponSelectionModule.PlayPointerClickSound();
			Context.View.SelectedActor.Equipments.SetSelectedEquipment(Context.View.SelectedActor.Equipments.Equipments[equipmentIndex]);
			SwitchToCharacterSelectedState();
		}
	}

	protected override bool OnInputEvent(InputEvent ev)
	{
		// This check is independent of the Pressed check below, so both run on one event when they
		// apply.
		if (ev.Type == InputEventType.InputTypeChanged)
		{
			_inputTypeModule.SetInputType(Context.View, ev.InputType);
			_abilitiesModule.SwitchModuleInterface(ev.InputType);
			_abilitiesModule.ShowGamepadHints(ev.InputType == InputType.Joystick, false);
			_navigationModule.SwitchButtonInterfaces(ev.InputType == InputType.Joystick);
			_weaponSelectionModule.SwitchInputHints(ev.InputType);
		}
		if (ev.Type == InputEventType.Pressed)
		{
			if (ev.Name == "ActivateAbility")
			{
				if (_selectedAbility.IsEnabled())
				{
					AbilityConfirmed();
				}
			}
			else if (ev.Name == "SelectAbility" && ev.InputType == InputType.KeyboardMouse)
			{
				if (_selectedAbility.IsEnabled())
				{
					AbilityConfirmed();
				}
			}
			else if (ev.Name == "PrevAbility")
			{
				_abilitiesModule.CyclePrevAbility();
			}
			else if (ev.Name == "NextAbility")
			{
				_abilitiesModule.CycleNextAbility();
			}
			else if (ev.Name == "Hide UI Hotkey")
			{
				TacticalUIOverlayController.ToggleUI();
			}
			else if (ev.Name == "CycleWeapons")
			{
				OnEquipmentSwitched();
			}
			else
			{
				// Keyboard number keys pick a weapon by the name's last digit, for example
				// "NumKey3" to 3 and then index 2. A non-digit or 0 is ignored.
				if (ev.Name.Contains("NumKey") && ev.InputType == InputType.KeyboardMouse)
				{
					if (!int.TryParse(ev.Name.Last().ToString(), out var result))
					{
						return false;
					}
					if (result <= 0)
					{
						return false;
					}
					_weaponSelectionModule.SetWeaponByIndex(Context.View.SelectedActor.Equipments, result - 1);
					return false;
				}
				if (ev.Name == "NextCharacter")
				{
					SelectNextCharacter();
				}
				else if (ev.Name == "PrevCharacter")
				{
					SelectPrevCharacter();
				}
				else if (ev.Name == "Show Item Labels" && ev.InputType == InputType.Joystick && Context.View.SelectedActor.GetAbility<InventoryAbility>() != null)
				{
					Context.View.ToInventoryViewState();
				}
			}
		}
		// Every path of this method returns false.
		return false;
	}

	private void SelectPrevCharacter()
	{
		IList<TacticalActor> actors = GetSelectableActors();
		if (!actors.Any())
		{
			return;
		}
		int index = actors.IndexOf(Context.View.SelectedActor);
		// Steps back with wraparound. With 3 actors, index 0 becomes 2, and an actor not found
		// (-1) also becomes 2.
		index = ((index > 0) ? (index - 1) : (actors.Count - 1));
		TacticalActor actor = actors[index];
		_squadManagementModule.PlaySwitchSound();
		Context.View.SelectedActor = actor;
		SwitchToCharacterSelectedState();
	}

	private void SelectNextCharacter()
	{
		IList<TacticalActor> actors = GetSelectableActors();
		if (!actors.Any())
		{
			return;
		}
		int index = actors.IndexOf(Context.View.SelectedActor);
		// Steps forward with wraparound. With 3 actors, 2 becomes 0, and -1 for an actor not found
		// becomes 0.
		index = (index + 1) % actors.Count;
		TacticalActor actor = actors[index];
		_squadManagementModule.PlaySwitchSound();
		Context.View.SelectedActor = actor;
		SwitchToCharacterSelectedState();
	}

	private void SwitchToCharacterSelectedState()
	{
		UIStateCharacterSelected state = new UIStateCharacterSelected(false, true);
		SwitchToState(state, StateStackAction.ClearStackAndPush);
	}

	private IList<TacticalActor> GetSelectableActors()
	{
		// Only living actors of the current faction that can still act are selectable.
		return (from a in Context.Map.GetTacActors<TacticalActor>(Context.LevelController.CurrentFaction)
			where !a.IsDead && a.CanAct()
			select a).ToList();
	}

	private void ShowOptions()
	{
		// PushOnTop keeps this state under the options screen.
		SwitchToState(new UIStateTacticalOptions(), StateStackAction.PushOnTop);
	}

	private void RotateCameraCntrClockwise()
	{
		Context.CameraDirector.Hint(CameraHint.Rotate, -1);
	}

	private void RotateCameraClockwise()
	{
		Context.CameraDirector.Hint(CameraHint.Rotate, 1);
	}

	private void EndTurn()
	{
		_endTurnModule.PlayEndTurnSound();
		// Plays the sound and then asks the viewer's faction to end its turn.
		Context.View.ViewerFaction.RequestEndTurn();
	}
}
