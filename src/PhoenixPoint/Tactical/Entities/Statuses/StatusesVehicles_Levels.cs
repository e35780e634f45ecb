/*
 * Defines tactical statuses and their defs: riding a vehicle (plus an off-map variant that also
 * disables selection colliders), firing an effect when other actors die, overwatch with cone
 * visuals, panic, and two paralysis-related statuses. The mounted, death-effect and overwatch
 * statuses attach handlers or coroutines in OnApply and detach them in OnUnapply, so the two must
 * stay paired. Several OnApply overrides read Applied before calling base to tell a first
 * application from a repeat call on an already applied status. Panic advances a numeric state
 * machine through coroutines and serializes forced moves through the faction's
 * ForcedAIActionsQueue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.AI;
using Base.AI.Defs;
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	/// <summary>
	/// While applied, the holder is registered as a passenger of VehicleActorBase's vehicle and its
	/// transform is kept on the vehicle's mount socket.
	/// </summary>
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class MountedStatus : TacStatus
	{
		public MountedStatusDef MountedStatusDef => this.Def<MountedStatusDef>();

		/// <summary>
		/// Read through VehicleActorBase, so that field must be set before OnApply or OnUnapply
		/// runs.
		/// </summary>
		public VehicleComponent Vehicle => VehicleActorBase.Vehicle;

		[SerializeMember]
		public TacticalActorBase VehicleActorBase;

		/// <summary>
		/// Captured on the first application and serialized, so a later repeat OnApply can replay
		/// the same animator state.
		/// </summary>
		[SerializeMember]
		private int _animatorStateHash;

		/// <summary>
		/// Handle of the FollowVehicle coroutine; null when not following. It is not serialized and
		/// is recreated by each OnApply.
		/// </summary>
		private IUpdateable _followVehicleUpdatable;

		public override void Done()
		{
			// Stops the follower so it does not keep moving the actor after the status is done.
			StopFollowVehicle();
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			// Must be read before base.OnApply, which presumably sets Applied, so this records
			// whether the status was already applied.
			bool applied = Applied;
			base.OnApply(statusComponent);
			Vehicle.AddPassenger(TacticalActor);
			TacticalActor.TacticalNav.SetShouldCarveNavMesh(shouldCarve: false);
			TacticalActor.TacticalPerception.SetInteractable(Vehicle.VehicleComponentDef.PassengersInteractable);
			StartFollowVehicle(VehicleActorBase);
			// On first application only the current layer-0 animator state is recorded; the mount
			// idle replay and forced hiding run only on a repeat call.
			if (!applied)
			{
				_animatorStateHash = TacticalActor.Animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
				return;
			}
			if (AnimatedMountProcessor.IsValid(TacticalActor))
			{
				TacticalActor.StartCoroutine(PlayMounterIdleCrt());
			}
			if (Vehicle.VehicleComponentDef.PassengersHidden)
			{
				TacticalActor.StartCoroutine(RequestForceHiddenCrt());
			}
		}

		/// <summary>
		/// Yields three frames before touching the animator, then sets MountSegmentType and jumps
		/// to the state hash stored on first application.
		/// </summary>
		private IEnumerator PlayMounterIdleCrt()
		{
			yield return null;
			yield return null;
			yield return null;
			TacticalActor.Animator.SetInteger("MountSegmentType", 4);
			TacticalActor.Animator.Play(_animatorStateHash);
		}

		/// <summary>
		/// Polls every frame until the view has a UI element, then requests forced hiding; if the
		/// element never appears it keeps polling.
		/// </summary>
		private IEnumerator RequestForceHiddenCrt()
		{
			while (TacticalActor.TacticalActorView.UIActorElement == null)
			{
				yield return null;
			}
			TacticalActor.TacticalActorView.RequestForceHidden();
		}

		public override void OnUnapply()
		{
			// Following stops first so the per-frame loop cannot snap the actor back onto the
			// socket after it leaves the vehicle.
			StopFollowVehicle();
			// Nav carving and interactability are restored only for living actors; a dead
			// passenger keeps the settings made in OnApply.
			if (TacticalActor.IsAlive)
			{
				TacticalActor.TacticalNav.SetShouldCarveNavMesh(shouldCarve: true);
				TacticalActor.TacticalPerception.SetInteractable(interactable: true);
			}
			Vehicle.RemovePassenger(TacticalActor);
			base.OnUnapply();
		}

		/// <summary>
		/// The OnStop handler ties the ActorMovedEvent subscription to this updateable's lifetime,
		/// so StopFollowVehicle also removes the handler. Until the vehicle is in play only the
		/// logical position is synced; afterwards the transform copies the socket every frame until
		/// stopped.
		/// </summary>
		private IEnumerator<NextUpdate> FollowVehicle()
		{
			TacticalActor.SetPosition(VehicleActorBase.Pos);
			TacticalLevel.ActorMovedEvent += ActorMoved;
			Timing.CurrentUpdateable.OnStop += delegate
			{
				TacticalLevel.ActorMovedEvent -= ActorMoved;
			};
			while (!Vehicle.Actor.InPlay)
			{
				yield return NextUpdate.NextFrame;
			}
			while (true)
			{
				TacticalActor.transform.position = Vehicle.MountSocket.position;
				TacticalActor.transform.rotation = Vehicle.MountSocket.rotation;
				yield return NextUpdate.NextFrame;
			}
		}

		/// <summary>
		/// Reacts only to the vehicle's own moves and updates immediately rather than on the next
		/// frame. The cast requires the vehicle actor to be a TacticalActor, otherwise it throws
		/// InvalidCastException.
		/// </summary>
		private void ActorMoved(TacticalActorBase actor, Vector3 prevPos, Quaternion prevRot)
		{
			if (actor != VehicleActorBase)
			{
				return;
			}
			TacticalActor tacticalActor = (TacticalActor)actor;
			TacticalActor.SetPosition(tacticalActor.Pos);
			TacticalActor.transform.position = tacticalActor.Vehicle.MountSocket.position;
			TacticalActor.transform.rotation = tacticalActor.Vehicle.MountSocket.rotation;
		}

		public void StartFollowVehicle(TacticalActorBase vehicleActor)
		{
			_followVehicleUpdatable = Timing.Start(FollowVehicle());
		}

		public void StopFollowVehicle()
		{
			// The handle is cleared after stopping, so a second call does nothing.
			if (_followVehicleUpdatable != null)
			{
				_followVehicleUpdatable.Stop();
				_followVehicleUpdatable = null;
			}
		}
	}

	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "MountedStatusDef", menuName = "Defs/Statuses/MountedStatus")]
	public class MountedStatusDef : TacStatusDef
	{
	}

	/// <summary>
	/// Same passenger handling as MountedStatus, plus the holder's selection colliders are off
	/// while applied.
	/// </summary>
	[SerializeType(InheritCustomCreateFrom = typeof(MountedStatus))]
	public class OffMapStatus : MountedStatus
	{
		public OffMapStatusDef OffMapStatusDef => this.Def<OffMapStatusDef>();

		public override void OnApply(StatusComponent statusComponent)
		{
			base.OnApply(statusComponent);
			ActivateSelectionColliders(active: false);
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			ActivateSelectionColliders(active: true);
		}

		private void ActivateSelectionColliders(bool active)
		{
			foreach (Collider selectionCollider in TacticalActorBase.TacticalActorViewBase.SelectionColliders)
			{
				selectionCollider.enabled = active;
			}
		}
	}

	[SerializeType(InheritCustomCreateFrom = typeof(MountedStatusDef))]
	[CreateAssetMenu(fileName = "OffMapStatusDef", menuName = "Defs/Statuses/OffMapStatus")]
	public class OffMapStatusDef : MountedStatusDef
	{
	}

	/// <summary>
	/// While applied, listens for deaths on the level and applies the def's effect to the holder
	/// when a death passes every filter in OnAnotherActorDied.
	/// </summary>
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class OnActorDeathEffectStatus : TacStatus
	{
		public OnActorDeathEffectStatusDef OnActorDeathEffectStatusDef => this.Def<OnActorDeathEffectStatusDef>();

		public Effect Effect { get; private set; }

		public override void Init(BaseDef def, DefRepository repo)
		{
			base.Init(def, repo);
			Effect = repo.Instantiate<Effect>(OnActorDeathEffectStatusDef.EffectDef);
			// The effect is instantiated once per Init; its Source falls back to this status when
			// the status has none.
			Effect.Source = (Source ?? this);
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			base.OnApply(statusComponent);
			TacticalLevel.ActorDeathEvent += OnAnotherActorDied;
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			TacticalLevel.ActorDeathEvent -= OnAnotherActorDied;
		}

		/// <summary>
		/// Filters run in order: the holder's own death, killer, relation mask, tags, then range;
		/// the first that fails ends the call.
		/// </summary>
		private void OnAnotherActorDied(DeathReport deathReport)
		{
			if (deathReport.Actor == TacticalActorBase)
			{
				return;
			}
			if (OnActorDeathEffectStatusDef.KilledByApplicant && deathReport.Killer != TacticalActorBase)
			{
				return;
			}
			// Relation is the dying actor's relation to the holder. Example: mask Enemy and a
			// Neutral victim give a bitwise AND of zero, so nothing happens; a mask of All skips
			// the check.
			if (OnActorDeathEffectStatusDef.TriggerOnRelationDeath != FactionRelation.All && (deathReport.Actor.RelationTo(TacticalActorBase) & OnActorDeathEffectStatusDef.TriggerOnRelationDeath) == 0)
			{
				return;
			}
			if (!deathReport.Actor.HasGameTags(OnActorDeathEffectStatusDef.RequiredDyingActorTags, OnActorDeathEffectStatusDef.NeedAllTags))
			{
				return;
			}
			float distance = (TacticalActorBase.Pos - deathReport.Actor.Pos).magnitude;
			// An infinite Range, the def default, passes without measuring. Otherwise the
			// straight-line distance must not exceed Range after widening by the holder's nav
			// agent radius.
			if (!(!float.IsPositiveInfinity(OnActorDeathEffectStatusDef.Range)) || Utl.LesserThanOrEqualTo(distance, TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(OnActorDeathEffectStatusDef.Range, TacticalActorBase)))
			{
				ApplyEffect(deathReport);
			}
		}

		private void ApplyEffect(DeathReport deathReport)
		{
			// Nothing happens once an unapply is pending or the holder is immune; the target is
			// built from the holder and the death report.
			if (!UnapplyRequested && !ActorIsImmune(TacticalActorBase))
			{
				EffectTarget target = TacUtil.GetActorEffectTarget(TacticalActorBase, deathReport);
				Effect.Apply(target);
				// The event is raised only when one is set and the holder resolves to a
				// TacticalActor.
				if ((bool)OnActorDeathEffectStatusDef.EventOnSuccessfulTrigger && TacticalActor != null)
				{
					TacticalActor.TacActorEventusComponent.RaiseEvent(OnActorDeathEffectStatusDef.EventOnSuccessfulTrigger);
				}
			}
		}
	}

	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "OnActorDeathEffectStatusDef", menuName = "Defs/Statuses/OnActorDeathEffectStatus")]
	public class OnActorDeathEffectStatusDef : TacStatusDef
	{
		/// <summary>
		/// Flag mask matched against the victim's relation to the holder; All turns the filter off.
		/// </summary>
		[Header("On Actor Death Status")]
		public FactionRelation TriggerOnRelationDeath = FactionRelation.Enemy;

		[Tooltip("Will trigger only when the actor was killed by the applicant (status holder).")]
		public bool KilledByApplicant = true;

		public float Range = float.PositiveInfinity;

		public GameTagDef[] RequiredDyingActorTags;

		/// <summary>
		/// Passed to HasGameTags together with RequiredDyingActorTags.
		/// </summary>
		[Tooltip("True - requires all tags.\nFalse - any tag will work.")]
		public bool NeedAllTags;

		public EffectDef EffectDef;

		[Header("Event Data")]
		public TacticalEventDef EventOnSuccessfulTrigger;
	}

	/// <summary>
	/// Tracks an overwatch cone (serialized) for the weapon named by Source, with two scene
	/// objects, a full cone and a short cone, built from the def prefabs.
	/// </summary>
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class OverwatchStatus : TacStatus
	{
		[SerializeMember]
		private Cone _cone;

		/// <summary>
		/// Cached by GetWeapon once a matching weapon is found.
		/// </summary>
		private Weapon _sourceWeapon;

		private GameObject _coneGameObject;

		private GameObject _shortConeGameObject;

		/// <summary>
		/// Static switch: forces the full cone visible and builds the short cone from the full
		/// prefab at full dimensions.
		/// </summary>
		public static bool DebugOverwatch = false;

		public OverwatchStatusDef OverwatchStatusDef => this.Def<OverwatchStatusDef>();

		public void OnDetach(Addon addon)
		{
			// Detaching the source weapon ends the overwatch.
			RequestUnapply(base.StatusComponent);
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			// A repeat call rebuilds visuals from the serialized _cone; only the first call raises
			// the overwatching sound event.
			bool applied = Applied;
			base.OnApply(statusComponent);
			GetWeapon().Detached += OnDetach;
			if (applied)
			{
				SetCone(_cone);
			}
			if (!applied)
			{
				SharedTacticalSoundEventsDef sharedSoundEvents = SharedData.GetSharedDataFromGame().SharedSoundEvents;
				TacticalActor.TacActorEventusComponent.RaiseEvent(sharedSoundEvents.Overwatching);
			}
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			GetWeapon().Detached -= OnDetach;
			// Resets _cone to default and destroys both cone objects.
			SetCone(null);
		}

		/// <summary>
		/// Source must be a WeaponDef, or the cast throws. Equipped weapons are searched first,
		/// then root addons when ObtainFromBody is set. A null result is not cached, so the search
		/// repeats on later calls.
		/// </summary>
		public Weapon GetWeapon()
		{
			if (_sourceWeapon == null)
			{
				WeaponDef weaponDef = (WeaponDef)Source;
				_sourceWeapon = TacticalActor.Equipments.GetWeapons().FirstOrDefault((Weapon w) => w.WeaponDef == weaponDef);
				if (_sourceWeapon == null && TacticalActor.Equipments.EquipmentComponentDef.ObtainFromBody)
				{
					_sourceWeapon = TacticalActor.AddonsManager.RootAddon.OfType<Weapon>().FirstOrDefault((Weapon x) => x.WeaponDef == weaponDef);
				}
			}
			return _sourceWeapon;
		}

		public Cone GetCone()
		{
			return _cone;
		}

		public void SetConeVisualsMode(bool fullConeEnabled, bool shortConeEnabled)
		{
			// Missing objects are built on demand; if the stored cone is default the call returns
			// without changing anything.
			if (_coneGameObject == null || _shortConeGameObject == null)
			{
				if (!TryUpdateConeVisuals(_cone))
				{
					return;
				}
			}
			_coneGameObject.SetActive(fullConeEnabled || DebugOverwatch);
			_shortConeGameObject.SetActive(shortConeEnabled);
		}

		private bool TryUpdateConeVisuals(Cone? cone)
		{
			// A null or default cone destroys both objects. Unity's overloaded null checks treat
			// destroyed objects as missing, so the next valid cone recreates them.
			if (!cone.HasValue || Global.IsDefaultValue(cone))
			{
				if ((bool)_coneGameObject)
				{
					UnityEngine.Object.Destroy(_coneGameObject);
				}
				if ((bool)_shortConeGameObject)
				{
					UnityEngine.Object.Destroy(_shortConeGameObject);
				}
				return false;
			}
			if (!_coneGameObject)
			{
				_coneGameObject = UnityEngine.Object.Instantiate(OverwatchStatusDef.ConePrefab, TacticalLevel.View.Markers.SpecialMarkersRoot);
				// The full cone starts hidden until SetConeVisualsMode enables it; the short cone
				// starts visible only if the actor is revealed to the viewer.
				_coneGameObject.SetActive(value: false);
			}
			if (!_shortConeGameObject)
			{
				if (DebugOverwatch)
				{
					_shortConeGameObject = UnityEngine.Object.Instantiate(OverwatchStatusDef.ConePrefab, TacticalLevel.View.Markers.SpecialMarkersRoot);
				}
				else
				{
					_shortConeGameObject = UnityEngine.Object.Instantiate(OverwatchStatusDef.ShortConePrefab, TacticalLevel.View.Markers.SpecialMarkersRoot);
				}
				_shortConeGameObject.SetActive(TacticalActor.IsRevealedToViewer);
			}
			SetConeObjectVisuals(_coneGameObject, cone.Value, fullHeight: true);
			SetConeObjectVisuals(_shortConeGameObject, cone.Value, fullHeight: false);
			return true;
		}

		private void SetConeObjectVisuals(GameObject coneObject, Cone cone, bool fullHeight)
		{
			Vector3 localScale = Vector3.zero;
			// Full mode scales the prefab to cone diameter by height. Short mode uses a unit slant
			// length: depth is cos(a) and radius is tan(a)·cos(a), i.e. sin(a). With a = 0.5 rad
			// the scale is about (0.959, 0.959, 0.878).
			if (fullHeight || DebugOverwatch)
			{
				localScale.x = cone.Radius * 2f;
				localScale.y = cone.Radius * 2f;
				localScale.z = cone.Height;
			}
			else
			{
				float spreadAngle = cone.GetSpreadAngle();
				float depth = Mathf.Cos(spreadAngle);
				float radius = Mathf.Tan(spreadAngle) * depth;
				localScale.x = radius * 2f;
				localScale.y = radius * 2f;
				localScale.z = depth;
			}
			coneObject.transform.position = cone.Tip;
			coneObject.transform.localScale = localScale;
			coneObject.transform.rotation = Quaternion.LookRotation(cone.Forward);
			Light coneLight = coneObject.GetComponentInChildren<Light>();
			if (coneLight != null)
			{
				// Light range is 110% of the cone height, e.g. 22 for height 20. The spot angle is
				// the full apex angle converted from radians to degrees.
				coneLight.range = cone.Height + cone.Height / 10f;
				coneLight.spotAngle = cone.GetSpreadAngle() * 2f * 57.29578f;
			}
		}

		public void SetCone(Cone? cone)
		{
			if (!cone.HasValue)
			{
				// Null is stored as default(Cone), which TryUpdateConeVisuals also treats as "no
				// cone".
				_cone = default(Cone);
			}
			else
			{
				_cone = cone.Value;
			}
			TryUpdateConeVisuals(cone);
		}
	}

	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "OverwatchStatusDef", menuName = "Defs/Statuses/OverwatchStatus")]
	public class OverwatchStatusDef : TacStatusDef
	{
		[Header("OverwatchStatusDef")]
		public GameObject ConePrefab;

		public GameObject ShortConePrefab;
	}

	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class PanicStatus : TacStatus
	{
		/// <summary>
		/// Numeric order matters: StartTurn tests State &lt; Started and TryMoveAndRecover tests
		/// State &lt; Moved.
		/// </summary>
		public enum PanicState
		{
			None = 0,
			Started = 10,
			Waiting = 20,
			Moving = 30,
			Moved = 40,
			Recovered = 50
		}

		/// <summary>
		/// Not serialized. It is set when a repeat OnApply finds the actor already Moved during its
		/// own faction's turn, making the next StartTurn skip recovery once.
		/// </summary>
		private bool _doNotRecoverThisTurn;

		public PanicStatusDef PanicStatusDef => this.Def<PanicStatusDef>();

		[SerializeMember]
		public PanicState State { get; private set; }

		public override void OnApply(StatusComponent statusComponent)
		{
			bool applied = Applied;
			base.OnApply(statusComponent);
			if (!applied)
			{
				TacticalEventDef panicked = SharedData.GetSharedDataFromGame().SharedSoundEvents.Panicked;
				TacticalActor.TacActorEventusComponent.RaiseEvent(panicked);
			}
			if (applied)
			{
				_doNotRecoverThisTurn = false;
				if (State == PanicState.Moved && TacticalLevel.CurrentFaction == TacticalActor.TacticalFaction)
				{
					_doNotRecoverThisTurn = true;
				}
			}
			else if (statusComponent.GetStatus<PanicStatus>() != null)
			{
				RequestUnapply(statusComponent);
			}
			else
			{
				if (UnapplyRequested)
				{
					return;
				}
				ShowStatusNotification();
				// Outside the actor's own turn State stays None, and StartTurn starts the panic
				// later.
				if (!TacticalActor.DuringOwnTurn)
				{
					return;
				}
				State = PanicState.Started;
				// While the faction is playing its turn the actor only moves; otherwise it moves
				// and recovers in one coroutine.
				if (TacticalActor.TacticalFaction.IsPlayingTurn)
				{
					TacticalActor.Timing.Start(TryMove(), NextUpdate.NextFrame);
				}
				else
				{
					TacticalActor.Timing.Start(TryMoveAndRecover(), NextUpdate.NextFrame);
				}
			}
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			ShouldForceViewInWaitingState = false;
		}

		public override void StartTurn()
		{
			base.StartTurn();
			if (_doNotRecoverThisTurn)
			{
				_doNotRecoverThisTurn = false;
				return;
			}
			// Stays set until OnUnapply clears it.
			ShouldForceViewInWaitingState = true;
			// None leads to a move plus recovery; Moved leads to recovery only, since the move is
			// skipped. Waiting and Moving are left to the running coroutine.
			if (State < PanicState.Started)
			{
				State = PanicState.Started;
				TacticalActor.Timing.Start(TryMoveAndRecover(), NextUpdate.NextFrame);
			}
			else if (State == PanicState.Moved)
			{
				TacticalActor.Timing.Start(TryMoveAndRecover(), NextUpdate.NextFrame);
			}
		}

		private IEnumerator<NextUpdate> TryRecover()
		{
			if (TacticalActor.DuringOwnTurn && TacticalActor.IsAlive)
			{
				RecoverWillAbility recoverAbility = TacticalActor.GetAbility<RecoverWillAbility>();
				// Action points are set to exactly the recovery cost before executing it.
				TacticalActor.CharacterStats.ActionPoints.Set(recoverAbility.ActionPointCost);
				yield return recoverAbility.ExecuteAndWait();
			}
		}

		private IEnumerator<NextUpdate> TryMove()
		{
			if (TacticalActor.IsDead)
			{
				RequestUnapply(TacticalActor.Status);
				yield break;
			}
			// Each actor may appear in the queue only once; a second entry throws.
			if (TacticalActor.TacticalFaction.ForcedAIActionsQueue.Contains(TacticalActor))
			{
				throw new InvalidOperationException(TacticalActor.name + " already queued for AI Action");
			}
			State = PanicState.Waiting;
			TacticalActor.SetDebugInfoState("PanicStatus.TryMove() - started");
			TacticalActor.SetDebugInfoState("PanicStatus.TryMove() - wait while [AI_IS_ACTING]");
			while (TacticalActor.TacticalFaction.IsAIActing)
			{
				yield return NextUpdate.NextFrame;
			}
			TacticalActor.SetDebugInfoState("PanicStatus.TryMove() - wait ended [AI_IS_ACTING]");
			// Enqueued only after the faction's AI stops acting. The actor then waits until it
			// heads the queue, so forced moves run one at a time.
			TacticalActor.TacticalFaction.ForcedAIActionsQueue.Enqueue(TacticalActor);
			TacticalActor.SetDebugInfoState("PanicStatus.TryMove() - wait while [SOMEONE_ELSE_IS_MOVING]");
			while (TacticalActor.TacticalFaction.ForcedAIActionsQueue.Peek() != TacticalActor)
			{
				yield return NextUpdate.NextFrame;
			}
			TacticalActor.SetDebugInfoState("PanicStatus.TryMove() - wait ended [SOMEONE_ELSE_IS_MOVING]");
			State = PanicState.Moving;
			TacticalMap map = TacticalActor.Map;
			IEnumerable<TacticalActor> actors = map.GetActors<TacticalActor>();
			TacticalActor.SetDebugInfoState("PanicStatus.TryMove() - wait while [EXECUTING_FACINGS_OR_ABILITIES]");
			while (actors.Any((TacticalActor a) => a.TacticalNav.IsExecutingFacing || a.HasExecutingAbility()))
			{
				yield return NextUpdate.NextFrame;
			}
			TacticalActor.SetDebugInfoState("PanicStatus.TryMove() - wait ended [EXECUTING_FACINGS_OR_ABILITIES]");
			TacticalActor.SetDebugInfoState("PanicState.TryMove() - wait while [ANY_TERRAIN_MOVING_IN_YUGGOTH_MISSION]");
			while (TacticalLevel.AnyTerrainMovingInYuggothMission)
			{
				yield return NextUpdate.NextFrame;
			}
			TacticalActor.SetDebugInfoState("PanicState.TryMove() - wait ended [ANY_TERRAIN_MOVING_IN_YUGGOTH_MISSION]");
			TacticalActor.SetDebugInfoState("PanicStatus.TryMove() - wait while [MAP_IS_UPDATING]");
			while (map.IsMapUpdateInProgress)
			{
				yield return NextUpdate.NextFrame;
			}
			TacticalActor.SetDebugInfoState("PanicStatus.TryMove() - wait ended [MAP_IS_UPDATING]");
			TacticalActor.SetDebugInfoState("[EVALUATE AI ACTION] started evaluating '" + PanicStatusDef.RunToSafestPositionActionDef.name + "' AI_Action");
			// The AI action is evaluated and executed with half action points.
			TacticalActor.CharacterStats.ActionPoints.SetToHalf();
			yield return TacticalActor.Timing.Call(TacticalActor.TacticalFaction.EvaluateAiActionAsync(TacticalActor, PanicStatusDef.RunToSafestPositionActionDef));
			AIScoredTarget aIEvaluationResult = TacticalActor.TacticalFaction.AIEvaluationResult;
			if (aIEvaluationResult != null)
			{
				TacticalActor.SetDebugInfoState("[EXECUTE AI ACTION] '" + TacticalActor.name + "': " + PanicStatusDef.RunToSafestPositionActionDef.name);
				yield return TacticalActor.Timing.Call(aIEvaluationResult.Action.Execute(aIEvaluationResult));
			}
			// Dequeue removes this actor, which is still at the head from the Peek wait. State
			// becomes Moved even when evaluation gave no result.
			TacticalActor.TacticalFaction.ForcedAIActionsQueue.Dequeue();
			State = PanicState.Moved;
			TacticalActor.SetDebugInfoState("PanicStatus.TryMove() - stopped moving");
		}

		private IEnumerator<NextUpdate> TryMoveAndRecover()
		{
			// If another status with a different def disables the actor, both move and recovery
			// are skipped; either way State ends as Recovered and a still-applied status requests
			// unapply.
			if (!TacticalActor.Status.Statuses.Any((Status s) => s.Def != Def && (s as TacStatus)?.DisablesActor == true))
			{
				if (State < PanicState.Moved)
				{
					yield return TacticalActor.Timing.Call(TryMove());
				}
				yield return TacticalActor.Timing.Call(TryRecover());
			}
			State = PanicState.Recovered;
			if (Applied)
			{
				RequestUnapply(base.StatusComponent);
			}
		}
	}

	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "PanicStatusDef", menuName = "Defs/Statuses/PanicStatus")]
	public class PanicStatusDef : TacStatusDef
	{
		[Header("AI")]
		public AIActionDef RunToSafestPositionActionDef;
	}

	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class ParalysedStatus : TacStatus
	{
		private ParalysedStatusDef ParalysedStatusDef => (ParalysedStatusDef)base.BaseDef;

		public override void AfterApply()
		{
			base.AfterApply();
			// Refreshes the active number of hands for the selected equipment after the paralysed
			// status is applied.
			TacticalActor.ActorAnimActions.SetActiveNumberOfHands(TacticalActor.Equipments.SelectedEquipment);
		}
	}

	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "ParalysedStatusDef", menuName = "Defs/Statuses/ParalysedStatusDef")]
	public class ParalysedStatusDef : TacStatusDef
	{
	}

	[SerializeType(InheritCustomCreateFrom = typeof(TacEffectStatus))]
	public class ParalysisDamageOverTimeStatus : DamageOverTimeStatus
	{
		public override void OnApply(StatusComponent statusComponent)
		{
			base.OnApply(statusComponent);
			// After the base apply, Source is replaced by the value GetSourceTacticalActorBase
			// derives from it.
			Source = TacUtil.GetSourceTacticalActorBase(Source);
		}
	}

	[SerializeType(InheritCustomCreateFrom = typeof(TacEffectStatusDef))]
	[CreateAssetMenu(fileName = "ParalysisDamageOverTimeStatusDef", menuName = "Defs/Statuses/ParalysisDamageOverTimeStatusDef")]
	public class ParalysisDamageOverTimeStatusDef : DamageOverTimeStatusDef
	{
	}
}
