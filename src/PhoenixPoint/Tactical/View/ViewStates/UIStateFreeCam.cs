/*
 * Runs first-person free aiming for a shoot ability, where the player aims the camera at a point
 * rather than picking from a list. EnterState locks the targetables in line of sight, computes
 * weapon spread, slows game time and subscribes to ability selection. InitCamera then turns a
 * first-person camera toward a starting point. Until the camera reports its blend is over,
 * _isBlendingOver stays false, and both ConfirmShoot and UpdateInfoAtRay do nothing. After that,
 * each UpdateState casts a ray from the camera to find the damage receiver under the crosshair,
 * updating the shoot target, per-body-part health bars and damage predictions. ExitState undoes
 * the entry steps and passes the chosen target back to the state that opened this one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Destruction;
using PhoenixPoint.Tactical.Cameras;
using PhoenixPoint.Tactical.View.ViewModules;
using PhoenixPoint.Tactical.View.ViewControllers;
using Base;
using Base.Cameras;
using Base.Core;
using Base.Entities;
using Base.Entities.Effects;
using Base.Eventus;
using Base.Input;
using Base.Levels;
using Base.Utils.Dbg;
using Base.UI;
using Base.Utils.Maths;

namespace PhoenixPoint.Tactical.View.ViewStates
{
	/// <summary>
	/// Keeps the launching shoot state in _sendingState so that exit can hand the selected target
	/// back to it and ask it to exit as well.
	/// </summary>
	public class UIStateFreeCam : UIStateShoot
	{
		/// <summary>
		/// SelectedDamageReceiver starts as the base target's DamageReceiver, or null when there is
		/// no AbilityTarget.
		/// </summary>
		public UIStateFreeCam(TacticalAbility selectedAbility, TacticalActor shootOrigin, TacticalActorBase selectedEnemy, List<TacticalAbilityTarget> selectedValidShoots, UIStateShoot sendingState) : base(selectedAbility, shootOrigin, selectedEnemy, selectedValidShoots, false)
		{
			this._sendingState = sendingState;
			this._targetableLocker = new MultiForceTargetableLock();
			this.SelectedDamageReceiver = ((this.AbilityTarget != null) ? this.AbilityTarget.DamageReceiver : null);
		}

		protected override bool ProcessBackToPreviousState
		{
			get
			{
				return false;
			}
		}

		private UIModuleShootingHints _shootingHintsModule
		{
			get
			{
				return base._tacticalModules.ShootingHintsModule;
			}
		}

		/// <summary>
		/// This false value is passed to GetBestShootPositionFor and to the situation-cache
		/// prediction calls below.
		/// </summary>
		protected override bool _useSimulation
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The offset is zero unless TurnFPSCamToActor found a step-out position.
		/// GetCameraPosByCameraTarget zeroes it again when the player faces along the step-out
		/// axis.
		/// </summary>
		protected Vector3 ShootPosition
		{
			get
			{
				return this._controlledActor.Pos + this._stepoutOffset;
			}
		}

		protected override void EnterState()
		{
			this._cursorHandle.SetActive(true);
			this._controlledActor = base.SelectedActor;
			base.Context.View.SetOverwatchVisuals(true, false, false);
			// Dead actors are kept only when their DieAbility exists and its MakeBodyInvisible
			// flag is false. A dead actor with no DieAbility yields null, and null == false is
			// false, so it is dropped.
			IEnumerable<TacticalActorBase> valuesToAdd = from a in TacticalViewState.GetActorsInLOS(this._shootAbility.TacticalActorBase, FactionRelation.All, true)
			where a.IsAlive || a.GetAbility<DieAbility>()?.DieAbilityDef.MakeBodyInvisible == false
			select a;
			this._targetableLocker.Add(valuesToAdd);
			this.InitState();
			// Spread in degrees is the console multiplier times the ability's projectile spread
			// multiplier times the weapon spread for this attack type, given the actor's spread
			// multipliers and accuracy.
			this._weaponSpreadDegrees = TacticalActor.ConsoleVar_WeaponSpread * this._shootAbility.ShootAbilityDef.ProjectileSpreadMultiplier * this._shootAbility.Weapon.GetWeaponSpread(this._shootAbility.AttackType, this._shootAbility.Weapon.GetAllSpreadMultipliers(this._controlledActor), (float)this._controlledActor.CharacterStats.Accuracy, -1f);
			this._shootingHintsModule.ShowBasicHints(true);
			this._shootingHintsModule.ShowFPSHints(true);
			// ExitState removes this handler.
			this._abilitiesModule.OnAbilitySelected += this.AbilitySelected;
			// Game time runs at the first-person scale until ConfirmShoot sets it back to 1.
			base.Context.LevelController.Timing.Scale = base.Context.LevelController.FirstPersonShootingTimeScale;
		}

		protected override void InitSpecificUI()
		{
			this._abilityConfirmationButtonModule.HideModule();
			this._abilitiesModule.SelectedAbility = this._ability;
			this._abilitiesModule.SetAbilities(this._controlledActor, base.Context.Input);
			this._abilitiesModule.ShowGamepadHints(base.Context.Input.InputType == InputType.Joystick, false);
		}

		/// <summary>
		/// OnCameraBlendOver removes itself from OnBlendingOver when it runs, and ExitState removes
		/// it too. _cameraMoving is set before TurnFPSCamToActor so that GetCameraPosByCameraTarget
		/// skips the step-out cancel check during this first turn.
		/// </summary>
		protected override void InitCamera(TacticalAbilityTarget abilityTarget)
		{
			base.Context.CameraDirector.OnBlendingOver += this.OnCameraBlendOver;
			base.Context.CameraDirector.Hint(CameraDirectorHint.ManualAim, new TacCamDirectorParams
			{
				Actor = this._controlledActor
			});
			if (this._abilityTargetActor != null)
			{
				this._cameraMoving = true;
				this.TurnFPSCamToActor(this._abilityTargetActor, true);
				return;
			}
			Camera camera = base.Context.CameraDirector.Manager.Camera;
			// First throws if the camera manager has no FirstPersonCamera behaviour.
			float maxFOV = base.Context.View.CameraManager.CameraBehaviors.OfType<FirstPersonCamera>().First<FirstPersonCamera>().MaxFOV;
			this._stepoutOffset = Vector3.zero;
			TacticalActorBase actor = TacticalViewState.GetActorsInLOS(this._controlledActor, FactionRelation.Enemy, false).FirstOrDefault<TacticalActorBase>();
			// Without a locked target, the camera aims at the first enemy in line of sight, but
			// only when that enemy is one of the valid shoots.
			if (actor != null && this._selectedValidShoots != null && this._selectedValidShoots.Any((TacticalAbilityTarget t) => t.Actor == actor))
			{
				// The aim point lies a third of the way from the shooter's vision point to the
				// enemy's. For example, with vision points at (0,1.5,0) and (9,1.5,0) it is
				// (3,1.5,0), then it is jittered by up to 0.1 units.
				Vector3 position = this._controlledActor.VisionPoint + (actor.VisionPoint - this._controlledActor.VisionPoint) / 3f;
				position += UnityEngine.Random.insideUnitSphere * 0.1f;
				this.TurnFPSCamToPos(true, position, maxFOV);
				return;
			}
			// The fallback aims 10 units ahead along the camera forward, flattened onto the
			// horizontal plane.
			Vector3 target = this._controlledActor.VisionPoint + Utl.GetYFlatDirection(camera.transform.forward) * 10f;
			this.TurnFPSCamToPos(true, target, maxFOV);
		}

		protected override float GetTimescale(TacticalActorBase target)
		{
			return base.Context.LevelController.FirstPersonShootingTimeScale;
		}

		public override bool ShouldTransitionToFreeCam()
		{
			return false;
		}

		/// <summary>
		/// The point 1000 units along the ray through the centre of the screen, which is where the
		/// crosshair points.
		/// </summary>
		protected Vector3 GetTargetPos()
		{
			Camera camera = base.Context.CameraDirector.Camera;
			return camera.ScreenPointToRay(new Vector3(camera.pixelWidth / 2f, camera.pixelHeight / 2f)).GetPoint(1000f);
		}

		/// <summary>
		/// Builds a target aimed at the crosshair. When a receiver is selected, it also binds that
		/// receiver's actor and the receiver itself. TacticalItem becomes null when the receiver is
		/// not an item.
		/// </summary>
		private TacticalAbilityTarget GetAbilityTarget()
		{
			Vector3 targetPos = this.GetTargetPos();
			TacticalAbilityTarget abilityTarget = this.GetAbilityTarget(targetPos);
			if (this.SelectedDamageReceiver == null)
			{
				return abilityTarget;
			}
			abilityTarget.Actor = this.SelectedDamageReceiver.GetActor();
			abilityTarget.TacticalItem = (this.SelectedDamageReceiver as TacticalItem);
			abilityTarget.DamageReceiver = this.SelectedDamageReceiver;
			return abilityTarget;
		}

		private TacticalAbilityTarget GetAbilityTarget(Vector3 targetPos)
		{
			return new TacticalAbilityTarget
			{
				AttackType = this._shootAbility.AttackType,
				ShootFromPos = this.ShootPosition,
				PositionToApply = targetPos
			};
		}

		/// <summary>
		/// Asks the selected weapon for a shoot target on the actor. Only when one exists does it
		/// ask perception for the best shoot position and store the step-out offset. A NaN position
		/// leaves the offset at zero.
		/// </summary>
		private void TurnFPSCamToActor(TacticalActorBase actor, bool animate)
		{
			TacticalAbilityTarget shootTarget = new TacticalAbilityTarget(actor, this._shootAbility.AttackType);
			TacticalAbilityTarget tacticalAbilityTarget = this._controlledActor.Equipments.SelectedWeapon.GetShootTarget(shootTarget, null, null);
			this._stepoutOffset = Vector3.zero;
			bool hasShootTarget = tacticalAbilityTarget != null;
			if (tacticalAbilityTarget != null)
			{
				Vector3 stepoutPos;
				this._controlledActor.TacticalPerception.GetBestShootPositionFor(this._controlledActor.Pos, this._controlledActor.Equipments.SelectedWeapon, tacticalAbilityTarget, out stepoutPos, true, this._useSimulation);
				if (!Utl.IsNaN(stepoutPos))
				{
					this._stepoutOffset = stepoutPos - this._controlledActor.Pos;
				}
			}
			// Aims at the shoot target's receiver when there is one, otherwise at the actor's own
			// aim point. The FOV is measured from the camera position that
			// GetCameraPosByCameraTarget returns for that point.
			Vector3 position = hasShootTarget ? tacticalAbilityTarget.DamageReceiver.GetAimPoint().position : actor.GetAimPoint().position;
			Vector3 cameraPosByCameraTarget = this.GetCameraPosByCameraTarget(position);
			float verticalFOVNeededForActor = this.GetVerticalFOVNeededForActor(cameraPosByCameraTarget, actor);
			this.TurnFPSCamToPos(animate, position, verticalFOVNeededForActor);
		}

		/// <summary>
		/// Frames the target vertically. It takes the highest aim point and the actor's base, both
		/// relative to the view point. It stretches the height between them by
		/// InitialFramingZoomOutFactor and takes the angle between the two offsets. For a height of
		/// 2, the top is raised by 0.6, giving an effective height of 2.6.
		/// </summary>
		private float GetVerticalFOVNeededForActor(Vector3 viewPoint, TacticalActorBase targetActor)
		{
			Vector3 highestAimOffset = (from v in (from aimPoint in targetActor.GetAimPoints()
			select aimPoint.position).ToList<Vector3>()
			orderby v.y
			select v).Last<Vector3>() - viewPoint;
			Vector3 baseOffset = targetActor.Pos - viewPoint;
			float heightSpan = highestAimOffset.y - baseOffset.y;
			highestAimOffset.y += heightSpan * UIStateFreeCam.InitialFramingZoomOutFactor - heightSpan;
			float verticalFov = Vector3.Angle(highestAimOffset, baseOffset);
			Weapon selectedWeapon = this._controlledActor.Equipments.SelectedWeapon;
			// The FOV is never narrower than twice the spread cone plus 5%. For example, with
			// spread 5°, multiplier 1 and console scale 1, the floor is 10.5°.
			verticalFov = Mathf.Max(TacticalActor.ConsoleVar_WeaponSpread * selectedWeapon.GetWeaponSpread(this._shootAbility.AttackType, selectedWeapon.GetAllSpreadMultipliers(this._controlledActor), (float)this._controlledActor.CharacterStats.Accuracy, -1f) * (2f * this._shootAbility.ShootAbilityDef.ProjectileSpreadMultiplier) * 1.05f, verticalFov);
			return verticalFov;
		}

		/// <summary>
		/// CamOffset makes the camera call GetCameraPosByCameraTarget to place itself, so that
		/// method's side effects run through the camera as well. ExitCall lets the camera leave to
		/// the previous state.
		/// </summary>
		private void TurnFPSCamToPos(bool animate, Vector3 pos, float fov)
		{
			Vector3 cameraPosByCameraTarget = this.GetCameraPosByCameraTarget(pos);
			FreeCameraParams freeCameraParams = new FreeCameraParams
			{
				Position = cameraPosByCameraTarget,
				Target = pos,
				FOV = fov,
				MoveOverCallback = new FreeCameraParams.FreeCameraMoveOverCallback(this.OnCamMovementEnded),
				CamOffset = new FreeCameraParams.FreeCameraOffset(this.GetCameraPosByCameraTarget),
				ExitCall = new FreeCameraParams.ExitStateCall(base.SwitchToPreviousState)
			};
			// Without animation the camera just focuses, and _cameraMoving is left unchanged.
			if (!animate)
			{
				base.Context.CameraDirector.Hint(CameraHint.FocusOnShootTarget, freeCameraParams);
				return;
			}
			// A rotation marks the camera as moving until OnCamMovementEnded clears the flag.
			base.Context.CameraDirector.Hint(CameraHint.Rotate, freeCameraParams);
			this._cameraMoving = true;
		}

		protected override void OnEnemySelected(TacticalActorBase target)
		{
			// No shown code sets _autoselecting, so it stays false.
			if (this._autoselecting)
			{
				return;
			}
			// Bars for the old target are removed before turning to the new one.
			this.DestroyAimPointHealthbars();
			this.TurnFPSCamToActor(target, true);
		}

		/// <summary>
		/// Marks the blend as over, which unlocks shooting and the per-frame info updates. It then
		/// hides the shooter's own view and builds the first-person layout. UpdateState may also
		/// call it directly when no blend is running.
		/// </summary>
		protected void OnCameraBlendOver()
		{
			this._cameraMoving = false;
			this._isBlendingOver = true;
			this.ResetSelectedDamageReceiver();
			this._controlledActor.TacticalActorView.RequestForceHidden();
			base.Context.CameraDirector.OnBlendingOver -= this.OnCameraBlendOver;
			this._freeFirstPersonShootingModule.InitFirstPersonShootingLayout(base.Context);
		}

		private void OnCamMovementEnded()
		{
			this._cameraMoving = false;
			this.ResetSelectedDamageReceiver();
		}

		/// <summary>
		/// Only abilities with UpdatePrediction keep a receiver here; otherwise it is cleared. The
		/// module is told whether the receiver's aim point is within range.
		/// </summary>
		private void ResetSelectedDamageReceiver()
		{
			this.SelectedDamageReceiver = (this._shootAbility.ShootAbilityDef.UpdatePrediction ? ((this.AbilityTarget != null) ? this.AbilityTarget.DamageReceiver : null) : null);
			this._freeFirstPersonShootingModule.OnNewDamageReceiverSelected(this.SelectedDamageReceiver, this.SelectedDamageReceiver != null && this.IsTargetInRange(this.SelectedDamageReceiver.GetAimPoint().position));
			if (this.SelectedDamageReceiver == null)
			{
				return;
			}
			FirstPersonCamera firstPersonCamera = base.Context.CameraDirector.Manager.CurrentBehavior as FirstPersonCamera;
			// Bars are checked from the first-person camera's last position, or from the
			// perception shot origin when the current camera behaviour is not first-person.
			this.CreateOrUpdateTargetActorHealthbars(this.SelectedDamageReceiver.GetActor(), this.SelectedDamageReceiver, firstPersonCamera?.GetLastPosition() ?? this._controlledActor.TacticalPerception.GetShotOrigin(this._shootAbility.Weapon, this.ShootPosition, this.GetAbilityTarget(), null, 0));
		}

		/// <summary>
		/// Checks whether the camera's near-plane rectangle would overlap a character. A thin box
		/// is placed one near-plane distance ahead of the shot origin along the shot direction and
		/// cast for the single nearest hit on the character layer.
		/// </summary>
		private bool IsCameraClippingThroughCharacter(Vector3 shotOrigin, Vector3 shotDirection)
		{
			if (this._charCast == null)
			{
				// The cast is built once and reused. The filter is set again on every call because
				// the controlled actor can change.
				this._charCast = new PhysicsCast();
				this._charCast.SetOrderByDistance();
				this._charCast.SingleResult = true;
				this._charCast.LayerMask = UnityLayers.Characters;
			}
			this._charCast.FilterPredicate = this._controlledActor.TacticalPerception.IgnoreSelfFilter;
			Camera camera = base.Context.CameraDirector.Camera;
			// Half the height of the near-plane rectangle, from the vertical FOV clamped to at
			// least 50 degrees. For a 60 degree FOV and a near plane of 0.3, this is tan(30°)·0.3
			// ≈ 0.173. The halfWidth below scales it by the aspect ratio. Both are padded by 10% to form
			// the box.
			float halfHeight = Mathf.Tan(Mathf.Deg2Rad * Mathf.Max(50f, camera.fieldOfView) / 2f) * camera.nearClipPlane;
			float halfWidth = camera.aspect * halfHeight;
			Vector3 size = new Vector3(halfWidth * 1.1f, halfHeight * 1.1f, 0.01f);
			Box box = Box.FromCenterExtents(shotOrigin + camera.nearClipPlane * shotDirection, size, camera.transform.rotation);
			this._charCast.Box = new Box?(box);
			return this._charCast.CastAndReset();
		}

		/// <summary>
		/// Called with each camera target, and also repeatedly by the camera through CamOffset.
		/// Besides returning a position, it may cancel the step-out, sets _shootingDisabled and
		/// updates the crosshair and confirm button. The returned position is the weapon shot
		/// origin, pulled back 0.3 units along the aim when blocked. A wall hit is checked first,
		/// then a character on the weapon line, then the camera box.
		/// </summary>
		private Vector3 GetCameraPosByCameraTarget(Vector3 cameraTarget)
		{
			Camera camera = base.Context.CameraDirector.Camera;
			Ray ray = camera.ScreenPointToRay(new Vector3(camera.pixelWidth / 2f, camera.pixelHeight / 2f));
			TacticalAbilityTarget abilityTarget = this.GetAbilityTarget(cameraTarget);
			Weapon selectedWeapon = this._controlledActor.Equipments.SelectedWeapon;
			Vector3 position = this._controlledActor.TacticalPerception.GetShotOrigin(selectedWeapon, this.ShootPosition, abilityTarget, null, 0);
			// Only while the camera is still. Zeroing the offset first makes ShouldCancelStepout
			// return false next time, and the animated turn sets _cameraMoving, so the turn is not
			// restarted from inside the camera callback.
			if (!this._cameraMoving && this.ShouldCancelStepout(ray.direction))
			{
				this._stepoutOffset = Vector3.zero;
				Vector3 point = ray.GetPoint(1000f);
				this.TurnFPSCamToPos(true, point, base.Context.CameraDirector.Manager.Camera.fieldOfView);
			}
			Vector3 wallHitPos;
			// A weapon reaching through a wall between the shot origin and the stepped-out vision
			// point disables shooting.
			bool clipsWall = this._controlledActor.TacticalPerception.IsWeaponClippingThroughWall(position, this._controlledActor.VisionPoint + this._stepoutOffset, out wallHitPos, false);
			this._shootingDisabled = clipsWall;
			this._freeFirstPersonShootingModule.UpdateCrosshairStatus(!this._shootingDisabled);
			if (this._shootingDisabled)
			{
				this._abilityConfirmationButtonModule.SetOverrideState(AbilityDisabledState.WeaponClippingIntoTarget, false);
			}
			else
			{
				this._abilityConfirmationButtonModule.SetOverrideState(AbilityDisabledState.NotDisabled, this.CanEnterFreeCam());
			}
			Vector3 aimDirection = cameraTarget - position;
			aimDirection.Normalize();
			Vector3 characterHitPos;
			// aimDirection is normalised, so this checks the unit segment from the shot origin
			// back toward the shooter.
			bool clipsCharacter = this._controlledActor.TacticalPerception.IsWeaponClippingthroughCharacter(position, position - aimDirection, out characterHitPos);
			if (clipsWall)
			{
				return wallHitPos - aimDirection * 0.3f;
			}
			if (clipsCharacter)
			{
				return characterHitPos - aimDirection * 0.3f;
			}
			if (this.IsCameraClippingThroughCharacter(position, aimDirection))
			{
				return position - aimDirection * 0.3f;
			}
			return position;
		}

		/// <summary>
		/// When valid shoots remain, this replaces itself with a normal shoot state for the same
		/// ability, actor and target actor. Otherwise it returns to the previous state.
		/// </summary>
		protected override void OnCancel()
		{
			if (this._selectedValidShoots.Count > 0)
			{
				UIStateShoot state = new UIStateShoot(this._shootAbility, this._controlledActor, this._abilityTargetActor, this._selectedValidShoots, false);
				base.SwitchToState(state, StateStackAction.ReplaceTop);
				return;
			}
			base.SwitchToPreviousState();
		}

		protected override void UpdateState()
		{
			// The cursor is forced hidden every frame.
			this._cursorHandle.CursorVisible = new bool?(false);
			if (this._mouseButtonDown)
			{
				// ConfirmShoot itself refuses to fire until the camera blend is over.
				this.ConfirmShoot();
			}
			// When the sending state asked for free camera and no target is locked, the frame only
			// waits for any camera blend to finish, then runs the blend-over handler directly.
			if (!this._isBlendingOver && this._sendingState.ShouldTransitionToFreeCam() && this._abilityTargetActor == null)
			{
				if (!base.Context.CameraDirector.Blending)
				{
					this._isBlendingOver = true;
					this.OnCameraBlendOver();
				}
				return;
			}
			// Crosshair info is refreshed only for abilities with UpdatePrediction, and only once
			// the camera has stopped blending.
			if (this._shootAbility.ShootAbilityDef.UpdatePrediction && !base.Context.CameraDirector.Blending)
			{
				FirstPersonCamera firstPersonCamera = base.Context.CameraDirector.Manager.CurrentBehavior as FirstPersonCamera;
				if (firstPersonCamera != null)
				{
					Vector3 origin = firstPersonCamera.GetLastPosition();
					Vector3 direction = (firstPersonCamera.Target - origin).normalized;
					this.UpdateInfoAtRay(new Ray(origin, direction), firstPersonCamera.FOV);
				}
			}
		}

		/// <summary>
		/// Both directions are flattened and normalised. The threshold is cos 45°, about 0.707, so
		/// the check is true when facing within 45° of the step-out direction or of its opposite.
		/// With offset (1,0,0), facing (1,0,0.5) gives dot 0.894 and cancels the step-out, while
		/// facing (0,0,1) gives 0 and keeps it.
		/// </summary>
		private bool ShouldCancelStepout(Vector3 faceDirection)
		{
			// Without a step-out there is nothing to cancel.
			if (Utl.Equals(this._stepoutOffset, Vector3.zero, 1E-05f))
			{
				return false;
			}
			Vector3 stepoutOffset = this._stepoutOffset;
			stepoutOffset.y = 0f;
			faceDirection.y = 0f;
			stepoutOffset.Normalize();
			faceDirection.Normalize();
			float dot = Vector3.Dot(stepoutOffset, faceDirection);
			return dot > this._disableStepoutThreshold || dot < -this._disableStepoutThreshold;
		}

		/// <summary>
		/// Reverses EnterState and InitCamera. It frees the cursor, removes the bars, unhides the
		/// shooter and clears the layout, hints and handlers. It then passes back the valid shoot
		/// whose actor matches the spotted-enemies selection, which is null when none does.
		/// </summary>
		protected override void ExitState()
		{
			this._cursorHandle.Release();
			this.DestroyAimPointHealthbars();
			base.SelectedActor.FPSMode = false;
			this._controlledActor.TacticalActorView.UIActorElement.SetHidden(false);
			this._controlledActor.TacticalActorView.ClearForceHidden();
			this._freeFirstPersonShootingModule.ClearFirstPersonShootingLayout();
			base.Context.CameraDirector.OnBlendingOver -= this.OnCameraBlendOver;
			this._sendingState.TransferSelectedShootTarget(this._selectedValidShoots.FirstOrDefault((TacticalAbilityTarget t) => t.Actor == this._spottedEnemiesModule.SelectedTarget));
			this._shootingHintsModule.ShowFPSHints(false);
			// The sending state is told to exit at once when it wanted free camera, so control
			// does not return to it.
			if (this._sendingState.ShouldTransitionToFreeCam())
			{
				this._sendingState.SetExitImmediately();
			}
			this._abilityConfirmationButtonModule.SetOverrideState(AbilityDisabledState.NotDisabled, this.CanEnterFreeCam());
			this._shootingHintsModule.ShowBasicHints(false);
			this._abilitiesModule.OnAbilitySelected -= this.AbilitySelected;
			base.Context.CameraDirector.RemoveHint(CameraDirectorHint.ManualAim);
			base.Context.View.StopFPSLight();
			base.ExitState();
		}

		/// <summary>
		/// Does nothing before the blend is over, while the weapon clips, or when the ability is
		/// disabled for any reason other than having no valid targets.
		/// </summary>
		protected override void ConfirmShoot()
		{
			if (!this._isBlendingOver)
			{
				return;
			}
			if (this._shootingDisabled || !this._ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
			{
				return;
			}
			TacticalAbilityTarget abilityTarget = this.GetAbilityTarget();
			base.Context.LevelController.Timing.Scale = 1f;
			// The finished handler gets the locked target actor, or else the default target's
			// actor. The default can be a point target with no actor.
			TacticalActorBase target = (this._abilityTargetActor != null) ? this._abilityTargetActor : this.GetDefaultTarget()?.Actor;
			base.ActivateAbility(this._ability, abilityTarget, StateStackAction.ReplaceTop, (TacticalAbility ability) => this.ShootAbilityFinishedExecutionHandler(ability, target, false));
			// Setting _cameraMoving stops health bar and target updates while the shot runs.
			this._cameraMoving = true;
		}

		/// <summary>
		/// First removes dead targets from _selectedValidShoots, changing the stored list. A
		/// locked, living target actor must have an entry; a missing entry is logged and falls
		/// through to the point ahead. Without a locked target, it picks the target whose direction
		/// from the shooter best matches the screen-centre ray. The negated dot sorts the largest
		/// dot first.
		/// </summary>
		protected override TacticalAbilityTarget GetDefaultTarget()
		{
			TacticalAbilityTarget tacticalAbilityTarget = null;
			this._selectedValidShoots = (from t in this._selectedValidShoots
			where !t.Actor.IsDead
			select t).ToList<TacticalAbilityTarget>();
			if (!Global.IsEmpty<TacticalAbilityTarget>(this._selectedValidShoots))
			{
				if (this._abilityTargetActor != null && !this._abilityTargetActor.IsDead)
				{
					tacticalAbilityTarget = this._selectedValidShoots.FirstOrDefault((TacticalAbilityTarget t) => t.Actor == this._abilityTargetActor);
					if (tacticalAbilityTarget == null)
					{
						Debug.LogError(string.Format("UI State {0} has selected ability target {1} which is not present in the list of valid targets.", base.GetType().Name, this.AbilityTarget));
					}
				}
				else
				{
					Camera camera = base.Context.CameraDirector.Camera;
					Ray centerRay = camera.ScreenPointToRay(new Vector3(camera.pixelWidth / 2f, camera.pixelHeight / 2f));
					tacticalAbilityTarget = (from x in this._selectedValidShoots
					orderby -Vector3.Dot((x.GetActorPosition() - this._controlledActor.Pos).normalized, centerRay.direction.normalized)
					select x).First<TacticalAbilityTarget>();
				}
			}
			if (tacticalAbilityTarget != null)
			{
				return tacticalAbilityTarget;
			}
			// With no target, it aims 100 units ahead of the shooter's aim point along its
			// forward.
			Vector3 aheadPos = this._controlledActor.GetAimPoint().position + 100f * this._controlledActor.transform.forward;
			tacticalAbilityTarget = this.GetAbilityTarget(aheadPos);
			return tacticalAbilityTarget;
		}

		/// <summary>
		/// When a target already exists, cached predictions for this weapon with a free-aim point
		/// are dropped so they are computed again for the new aim. An item slot is replaced by its
		/// first direct item, which can be null. An item or a structural target actor then gets a
		/// fresh target aimed at the crosshair; anything else leaves AbilityTarget unchanged.
		/// </summary>
		private void UpdatePredictionsForDamageReceiver(IDamageReceiver damageReceiver)
		{
			Weapon weapon = ((ShootAbility)this._ability).Weapon;
			if (this.AbilityTarget != null)
			{
				base.Context.LevelController.SituationCache.Cache.RemoveWhere((KeyValuePair<object, object> pair) =>
				{
					// Entries whose key is not a PredictionCacheKey become a default key with a
					// null Target, so they are never removed.
					PredictionCacheKey key = (pair.Key is PredictionCacheKey) ? ((PredictionCacheKey)pair.Key) : default(PredictionCacheKey);
					return key.Weapon == weapon && key.Target != null && key.Target.HasPositionToApply;
				});
			}
			ItemSlot itemSlot = damageReceiver as ItemSlot;
			if (itemSlot != null)
			{
				damageReceiver = itemSlot.GetAllDirectItems(false).FirstOrDefault<TacticalItem>();
			}
			TacticalItem tacticalItem = damageReceiver as TacticalItem;
			if (tacticalItem != null)
			{
				this.AbilityTarget = new TacticalAbilityTarget();
				this.AbilityTarget.AttackType = this._shootAbility.AttackType;
				this.AbilityTarget.TacticalItem = tacticalItem;
				this.AbilityTarget.ShootFromPos = this.ShootPosition;
				this.AbilityTarget.PositionToApply = this.GetTargetPos();
				this.AbilityTarget.ShootTargetActor = tacticalItem.TacticalActorBase;
				this.AbilityTarget.ActorGridPosition = tacticalItem.TacticalActorBase.Pos;
			}
			StructuralTarget actor;
			if ((actor = (((damageReceiver != null) ? damageReceiver.GetActor() : null) as StructuralTarget)) != null)
			{
				this.AbilityTarget = new TacticalAbilityTarget();
				this.AbilityTarget.AttackType = this._shootAbility.AttackType;
				this.AbilityTarget.ShootFromPos = this.ShootPosition;
				this.AbilityTarget.PositionToApply = this.GetTargetPos();
				this.AbilityTarget.ShootTargetActor = actor;
				this.AbilityTarget.ActorGridPosition = actor.Pos;
			}
		}

		/// <summary>
		/// Runs only for weapons whose def targets actors. For a receiver with an actor, the full
		/// prediction goes to the target health bar. For a TacticalActor, it is then narrowed to
		/// the part prediction for this receiver, or null if no part matches. Items with no
		/// prediction so far get an object prediction instead.
		/// </summary>
		private void SimulateDamagePrediction(Weapon weapon, Vector3 shooterPosition, TacticalAbilityTarget target, IDamageReceiver damageReceiver)
		{
			if (!this._shootAbility.Weapon.WeaponDef.CheckTargets(TargetResult.Actor))
			{
				return;
			}
			DamagePrediction damagePrediction = null;
			if (damageReceiver.GetActor() != null)
			{
				damagePrediction = base.Context.LevelController.SituationCache.GetPredictionForTargetActor(weapon, this._shootAbility.ShootAbilityDef.ProjectileSpreadMultiplier, shooterPosition, target, this._useSimulation, -1, null);
				this._shootTargetHealthBarModule.HealthBar.DamagePrediction = damagePrediction;
				if (target.GetTargetActor() is TacticalActor)
				{
					damagePrediction = damagePrediction.PartPredictions.FirstOrDefault((KeyValuePair<DamageTracker, DamagePrediction> p) => p.Value.Target == damageReceiver).Value;
				}
			}
			if (damagePrediction == null && damageReceiver is TacticalItem)
			{
				damagePrediction = base.Context.LevelController.SituationCache.GetPredictionForObject(weapon, shooterPosition, target, this._useSimulation, this._shootAbility.ShootAbilityDef.ProjectileSpreadMultiplier, -1);
			}
			this._freeFirstPersonShootingModule.UpdateInfoPanelStatusBars(damageReceiver, damagePrediction);
			this.UpdateAimPointHealthbarDamagePrediction(damageReceiver, damagePrediction);
		}

		/// <summary>
		/// Destroys each tracker through the level's tracker controller, then empties the map so
		/// bars are created again on next use.
		/// </summary>
		private void DestroyAimPointHealthbars()
		{
			UIObjectTrackersController trackersController = base.Context.LevelController.GetComponent<UIObjectTrackersController>();
			foreach (KeyValuePair<IDamageReceiver, GameObject> healthbarEntry in this._aimPointHealthbars)
			{
				trackersController.DestroyTracker(healthbarEntry.Value.GetComponent<UIObjectTracker>());
			}
			this._aimPointHealthbars.Clear();
		}

		/// <summary>
		/// Returns early when no bar prefab is configured. A new highlighted actor clears the old
		/// bars; a null actor keeps the remembered one. Only a TacticalActor gets bars: one per
		/// health slot plus some visible equipped items.
		/// </summary>
		private void CreateOrUpdateTargetActorHealthbars(TacticalActorBase highlightedActor, IDamageReceiver highlightedReceiver, Vector3 shotOrigin)
		{
			if (base.Context.View.UICommonDef.TargetBodypartHealthbarPrefab == null)
			{
				return;
			}
			if (highlightedActor != null && this._lastHighlightedActor != highlightedActor)
			{
				this.DestroyAimPointHealthbars();
				this._lastHighlightedActor = highlightedActor;
			}
			TacticalActor tacticalActor = highlightedActor as TacticalActor;
			if (tacticalActor == null)
			{
				return;
			}
			foreach (ItemSlot targetReceiver in tacticalActor.BodyState.GetHealthSlots())
			{
				this.CreateOrUpdateAimPointHealthbar(targetReceiver, shotOrigin, highlightedReceiver);
			}
			foreach (TacticalItem tacticalItem in tacticalActor.Equipments.Items.OfType<TacticalItem>())
			{
				if (tacticalItem.IsVisible && tacticalItem.ParentItemSlot.DamageHandler == 0)
				{
					this.CreateOrUpdateAimPointHealthbar(tacticalItem, shotOrigin, highlightedReceiver);
				}
			}
		}

		/// <summary>
		/// The highlighted receiver's bar is shown and unobstructed. Any other bar traces the line
		/// of effect from the shot origin to its aim point. It is hidden when the first thing hit
		/// belongs to another actor or nothing is hit, and obstructed when the hit receiver is not
		/// this one.
		/// </summary>
		private void CreateOrUpdateAimPointHealthbar(IDamageReceiver targetReceiver, Vector3 shotOrigin, IDamageReceiver highlightedReceiver)
		{
			if (base.Context.View.UICommonDef.TargetBodypartHealthbarPrefab == null)
			{
				return;
			}
			Transform aimPoint = targetReceiver.GetAimPoint();
			if (aimPoint == null || targetReceiver.GetActor() == null)
			{
				return;
			}
			bool highlighted = targetReceiver == highlightedReceiver;
			bool obstructed = !highlighted;
			bool hidden = obstructed;
			if (!highlighted)
			{
				CastResult? castResult = this._shootAbility.Weapon.TraceLineOfEffect(shotOrigin, aimPoint.position, false);
				IDamageReceiver damageReceiver = (castResult != null) ? castResult.GetValueOrDefault().Transform.GetComponentInChildren<IDamageable>(AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled)?.GetDamageReceiverForHit(shotOrigin, castResult.Value.Transform.position - shotOrigin) : null;
				hidden = ((damageReceiver != null) ? damageReceiver.GetActor() : null) != targetReceiver.GetActor();
				obstructed = (targetReceiver != damageReceiver);
			}
			GameObject healthbarObject;
			// Bars are created off-screen at -1000 and cached by receiver, then initialised again
			// on every call.
			if (!this._aimPointHealthbars.TryGetValue(targetReceiver, out healthbarObject))
			{
				healthbarObject = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(base.Context.View.UICommonDef.TargetBodypartHealthbarPrefab, Vector3.one * -1000f, base.Context.View.UICommonDef.TargetCrosshairPrefab.transform.rotation);
				this._aimPointHealthbars.Add(targetReceiver, healthbarObject);
			}
			FreeAimTargetHealthbarUIActorElement healthbar = healthbarObject.GetComponent<FreeAimTargetHealthbarUIActorElement>();
			healthbar.Init(targetReceiver, hidden, obstructed, highlighted, this._freeFirstPersonShootingModule.HealthbarLeashTransform);
			healthbar.SetLevelOfDetailHidden(this._isOverBarsLOD);
			if (highlighted)
			{
				UIEventDef bodyPartPopup = base.Context.LevelController.SharedData.SharedSoundEvents.BodyPartPopup;
				base.Context.Eventus.PlayEventDirect(bodyPartPopup, healthbar.gameObject);
			}
		}

		/// <summary>
		/// Does nothing when the receiver has no bar.
		/// </summary>
		private void UpdateAimPointHealthbarDamagePrediction(IDamageReceiver targetReceiver, DamagePrediction prediction)
		{
			GameObject healthbarObject;
			if (!this._aimPointHealthbars.TryGetValue(targetReceiver, out healthbarObject))
			{
				return;
			}
			healthbarObject.GetComponent<FreeAimTargetHealthbarUIActorElement>().DamagePrediction = prediction;
		}

		/// <summary>
		/// An infinite range always counts as in range. Otherwise the check compares squared
		/// distances and is strict. With range 20 and a hit 15 away, 400 &gt; 225, so it is in
		/// range.
		/// </summary>
		private bool IsTargetInRange(Vector3 hitPosition)
		{
			bool inRange = float.IsPositiveInfinity(this._shootAbility.OriginTargetData.Range);
			if (!inRange)
			{
				float sqrMagnitude = (hitPosition - this.ShootPosition).sqrMagnitude;
				float range = this._shootAbility.OriginTargetData.Range;
				inRange = (range * range > sqrMagnitude);
			}
			return inRange;
		}

		/// <summary>
		/// The per-frame crosshair update, which does nothing before the blend is over. It drops
		/// receivers on dead actors and any whose actor is neither a TacticalActor nor a
		/// StructuralTarget. When the receiver changes and the camera is still, an in-range
		/// receiver gets bars. A new actor under the crosshair becomes the shoot target, taken from
		/// the valid shoots or built by the weapon at the hit point.
		/// </summary>
		public void UpdateInfoAtRay(Ray ray, float fov)
		{
			if (!this._isBlendingOver)
			{
				return;
			}
			Vector3 hitPosition;
			IDamageReceiver damageReceiverUnderCursor = this.GetDamageReceiverUnderCursor(ray, out hitPosition);
			TacticalActorBase hitActor = (damageReceiverUnderCursor != null) ? damageReceiverUnderCursor.GetActor() : null;
			if (hitActor != null && hitActor.IsDead)
			{
				damageReceiverUnderCursor = null;
			}
			if (!(hitActor is TacticalActor) && !(hitActor is StructuralTarget))
			{
				damageReceiverUnderCursor = null;
			}
			bool inRange = damageReceiverUnderCursor != null && this.IsTargetInRange(hitPosition);
			if (this.SelectedDamageReceiver != damageReceiverUnderCursor)
			{
				if (!this._cameraMoving && damageReceiverUnderCursor != null)
				{
					if (inRange)
					{
						TacticalActorBase actor = damageReceiverUnderCursor.GetActor();
						this.CreateOrUpdateTargetActorHealthbars(actor, damageReceiverUnderCursor, ray.origin);
						if (actor != null && this._abilityTargetActor != actor)
						{
							TacticalAbilityTarget tacticalAbilityTarget = this._selectedValidShoots.Find((TacticalAbilityTarget e) => e.Actor == actor);
							if (tacticalAbilityTarget == null)
							{
								tacticalAbilityTarget = this._shootAbility.Weapon.GetShootTarget(damageReceiverUnderCursor, hitPosition, null, null);
								if (tacticalAbilityTarget == null)
								{
									Debug.LogError(string.Format("FPS camera raycast hit {0}, but failed to get ability target at {1}. Ray: {2}, hit position: {3}.", new object[]
									{
										damageReceiverUnderCursor,
										hitPosition,
										ray,
										hitPosition
									}), actor);
								}
								else
								{
									tacticalAbilityTarget.AttackType = this._shootAbility.AttackType;
								}
							}
							this.SetShootTarget(tacticalAbilityTarget);
							this.UpdatePredictionsForDamageReceiver(damageReceiverUnderCursor);
						}
					}
				}
				// After the filters above, this catches the case where nothing valid is under the
				// crosshair. The shoot target is cleared and the previous receiver's bar is
				// redrawn unhighlighted.
				if (((damageReceiverUnderCursor != null) ? damageReceiverUnderCursor.GetActor() : null) == null)
				{
					this.SetShootTarget(null);
					if (this.SelectedDamageReceiver != null && this._lastHighlightedActor != null)
					{
						this.CreateOrUpdateAimPointHealthbar(this.SelectedDamageReceiver, ray.origin, null);
					}
				}
				this._freeFirstPersonShootingModule.OnNewDamageReceiverSelected(damageReceiverUnderCursor, inRange);
			}
			else if (this.AbilityTarget != null && !this._cameraMoving && damageReceiverUnderCursor != null && inRange && !(damageReceiverUnderCursor is DestructableDamageReceiver))
			{
				this.AbilityTarget = new TacticalAbilityTarget(this.AbilityTarget);
				this.AbilityTarget.PositionToApply = this.GetTargetPos();
				this.SimulateDamagePrediction(this._shootAbility.Weapon, this.AbilityTarget.ShootFromPos, this.AbilityTarget, damageReceiverUnderCursor);
			}
			this.UpdateHealthbarsLOD(ray, fov, damageReceiverUnderCursor != null);
			// Stored last, so the comparison above always uses last frame's receiver.
			this.SelectedDamageReceiver = damageReceiverUnderCursor;
		}

		/// <summary>
		/// Does nothing without a remembered actor. With nothing under the crosshair and the
		/// actor's position out of view, the bars are destroyed and the actor is forgotten.
		/// Otherwise bar detail is hidden when the FOV is at least 10° wider than needed to frame
		/// the actor, within 1°. For example, needing 25° gives a 35° cutoff, so a 40° FOV hides
		/// detail. Bars are changed only when the flag flips.
		/// </summary>
		private void UpdateHealthbarsLOD(Ray ray, float fov, bool hasTarget)
		{
			if (this._lastHighlightedActor == null)
			{
				return;
			}
			if (!hasTarget && !this.IsInCameraView(ray, this._lastHighlightedActor.Pos))
			{
				this.DestroyAimPointHealthbars();
				this._lastHighlightedActor = null;
				return;
			}
			float lodFov = this.GetVerticalFOVNeededForActor(ray.origin, this._lastHighlightedActor) + 10f;
			bool overLod = Utl.GreaterThanOrEqualTo(fov, lodFov, 1f);
			if (this._isOverBarsLOD == overLod)
			{
				return;
			}
			foreach (KeyValuePair<IDamageReceiver, GameObject> healthbarEntry in this._aimPointHealthbars)
			{
				healthbarEntry.Value.GetComponent<FreeAimTargetHealthbarUIActorElement>().SetLevelOfDetailHidden(overLod);
			}
			this._isOverBarsLOD = overLod;
		}

		private bool IsInCameraView(Ray ray, Vector3 targetPos)
		{
			Camera camera = base.Context.CameraDirector.Camera;
			float halfVerticalFov = camera.fieldOfView / 2f;
			// Horizontal half-FOV from the vertical one. A 60° vertical FOV at 16:9 gives atan(tan
			// 30° × 1.778) ≈ 45.7°. The target counts as in view within the larger half-angle of
			// the ray.
			float halfHorizontalFov = Mathf.Atan(Mathf.Tan(Mathf.Deg2Rad * halfVerticalFov) * camera.aspect) * 57.29578f;
			return Utl.LesserThanOrEqualTo(Vector3.Angle(targetPos - ray.origin, ray.direction), Mathf.Max(halfVerticalFov, halfHorizontalFov), 1E-05f);
		}

		/// <summary>
		/// Casts against characters and blocking geometry, ignoring the shooter and non-visible
		/// actors, and keeps the nearest hit. hitPosition stays NaN on a miss. The receiver is
		/// chosen by the IDamageable above the hit collider, using that collider transform's
		/// position and forward.
		/// </summary>
		private IDamageReceiver GetDamageReceiverUnderCursor(Ray ray, out Vector3 hitPosition)
		{
			if (this._cast == null)
			{
				this._cast = new PhysicsCast();
			}
			hitPosition = Utl.Vector3NaN;
			this._cast.Reset();
			this._cast.LayerMask = (UnityLayers.Characters | UnityLayers.BlockingAll);
			this._cast.Ray = ray;
			this._cast.FilterPredicate = TacticalMap.IgnoreMeAndNonVisibleActors(this._controlledActor, Array.Empty<ActorComponent>());
			DbgUtil.DrawLine(UIStateFreeCam.CtxRaycast, ray.origin, ray.direction * 100f, Color.red, 5f, false);
			this._cast.SetOrderByDistance();
			if (!this._cast.Cast())
			{
				return null;
			}
			CastResult castResult = this._cast.Results[0];
			hitPosition = castResult.Point;
			Transform hitTransform = castResult.Collider.transform;
			IDamageable damageable = hitTransform.GetComponentInParent<IDamageable>();
			if (damageable == null)
			{
				return null;
			}
			return damageable.GetDamageReceiverForHit(hitTransform.position, hitTransform.rotation * Vector3.forward);
		}

		private const float DegreesToDisableStepout = 45f;

		/// <summary>
		/// Activated in EnterState and released in ExitState.
		/// </summary>
		private readonly CursorHandle _cursorHandle = new CursorHandle(new CursorLockMode?(CursorLockMode.Locked), new bool?(false), 200, false);

		private const float InitialFramingZoomOutFactor = 1.3f;

		private PhysicsCast _cast;

		private PhysicsCast _charCast;

		/// <summary>
		/// Starts true, so crosshair updates and step-out cancels wait until the camera reports it
		/// has stopped.
		/// </summary>
		private bool _cameraMoving = true;

		/// <summary>
		/// Starts true until GetCameraPosByCameraTarget first checks for wall clipping.
		/// </summary>
		private bool _shootingDisabled = true;

		/// <summary>
		/// Aim-point health bars for the highlighted actor, keyed by receiver.
		/// </summary>
		private Dictionary<IDamageReceiver, GameObject> _aimPointHealthbars = new Dictionary<IDamageReceiver, GameObject>();

		public IDamageReceiver SelectedDamageReceiver;

		private bool _autoselecting;

		/// <summary>
		/// Cosine of 45° in radians, about 0.707, used by ShouldCancelStepout.
		/// </summary>
		private float _disableStepoutThreshold = Mathf.Cos(0.7853982f);

		private Vector3 _stepoutOffset;

		private float _weaponSpreadDegrees;

		private UIStateShoot _sendingState;

		private bool _isOverBarsLOD;

		/// <summary>
		/// Gate for ConfirmShoot and UpdateInfoAtRay, set once the camera blend is over.
		/// </summary>
		private bool _isBlendingOver;

		/// <summary>
		/// The actor whose bars are currently shown.
		/// </summary>
		private TacticalActorBase _lastHighlightedActor;

		private TacticalActor _controlledActor;

		/// <summary>
		/// Debug context for the crosshair raycast line.
		/// </summary>
		public static DbgContext CtxRaycast = new DbgContext(DbgUtil.CtxGeneral, "FreeCam", DbgContextOption.AutoRelease, null);
	}
}
