using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using Base.Eventus;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(Status))]
	public class TacStatus : Status, ITurnBased
	{
		public TacStatusDef TacStatusDef => this.Def<TacStatusDef>();

		public TacStatusComponent TacStatusComponent => (TacStatusComponent)StatusComponent;

		public TacticalActorBase TacticalActorBase => TacStatusComponent.TacticalActorBase;

		public TacticalActor TacticalActor => TacticalActorBase as TacticalActor;

		public Timing Timing => TacticalActorBase.Timing;

		public TacticalLevelController TacticalLevel => TacticalActorBase.TacticalLevel;

		public int TurnNumber => TacStatusComponent.TurnNumber;

		public int DurationInTurns => TacStatusDef.DurationTurns;

		public bool HasDurationInTurns => DurationInTurns >= 0;

		public bool IsElapsedInTurns => HasDurationInTurns && TurnNumber - TurnApplied >= DurationInTurns;

		public bool ExpireOnEndOfTurn => TacStatusDef.ExpireOnEndOfTurn;

		public bool DisablesActor => TacStatusDef.DisablesActor;

		[SerializeMember]
		public bool ShouldForceViewInWaitingState { get; protected set; }

		/// <summary>
		/// The turn this <see cref="T:PhoenixPoint.Tactical.Entities.Statuses.TacStatus" /> has been applied at.
		/// </summary>
		[SerializeMember]
		public int TurnApplied { get; protected set; } = -1;

		/// <summary>
		/// Status value used by <see cref="T:PhoenixPoint.Tactical.UI.UIStatusElement" /> to show a value of the status.
		/// </summary>
		public virtual float Value => float.NaN;

		/// <summary>
		/// Status limit used by <see cref="T:PhoenixPoint.Tactical.UI.UIStatusElement" /> to show maximum value of the status.
		/// </summary>
		public virtual float Limit => float.NaN;

		/// <summary>
		/// Returns a list of slot names this status influences. Used by UI.
		/// </summary>
		public virtual List<string> GetTargetSlotsNames()
		{
			if (Target != null)
			{
				return new List<string> {Target.ToString()};
			}

			return new List<string>();
		}

		/// <summary>
		/// Gameobject created by <see cref="M:PhoenixPoint.Tactical.Entities.Statuses.TacStatus.AttachParticleEffect" />.
		/// </summary>
		private GameObject _particleEffect { get; set; }

		/// <summary>
		/// True if unapply of this status has been requested.
		/// </summary>
		public bool UnapplyRequested { get; protected set; }

		/// <summary>
		/// Called when status gets applied on target.
		/// </summary>
		/// <param name="statusComponent">The <see cref="P:Base.Entities.Statuses.Status.StatusComponent" /> that applied the status.</param>
		public override void OnApply(StatusComponent statusComponent)
		{
			// Reset first so a re-applied status can request unapply again.
			UnapplyRequested = false;

			// Captured before base.OnApply changes it; false means first application.
			var applied = Applied;

			base.OnApply(statusComponent);

			if (!applied)
			{
				// TurnApplied is set only on first apply, so re-applying does not extend the
				// duration.
				TurnApplied = TurnNumber;

				// Conditions are checked only on first apply; failing any of them removes the
				// status at once.
				if (!ApplicationConditionsMet())
				{
					RequestUnapply(statusComponent);
					return;
				}
			}

			// SingleInstance drops this status if the component already finds one with the same
			// def. Immunity is checked only on first apply.
			if (TacStatusDef.SingleInstance && statusComponent.GetStatus<TacStatus>(TacStatusDef) != null || ActorIsImmune(TacticalActorBase) && !applied)
			{
				RequestUnapply(statusComponent);
				return;
			}

			AttachParticleEffect();

			// Particles, event and animations follow only once the status survived the checks
			// above.
			RaiseEvent(TacStatusDef.EventOnApply);

			ApplyAnimations();
		}

		private void RaiseEvent(TacticalEventDef eventDef)
		{
			if (eventDef == null)
			{
				return;
			}

			// Full actors raise the event through their own component; other actor bases play it
			// directly with a context on their transform.
			if (TacticalActor != null)
			{
				TacticalActor.TacActorEventusComponent.RaiseEvent(eventDef, false);
				return;
			}

			var context = new TacActorEventContext(null, null, TacticalActorBase.gameObject.transform,
				new TacticalAbilityTarget(TacticalActorBase));

			GameUtl.Game().GetComponent<EventusManager>().PlayEventDirect(eventDef, context);
		}

		private bool ApplicationConditionsMet()
		{
			// No conditions means the status always applies.
			if (TacStatusDef.ApplicationConditions.Length == 0)
			{
				return true;
			}

			return TacStatusDef.ApplicationConditions.All(condition => condition.ConditionMet(TacticalActorBase));
		}

		/// <summary>
		/// Called after the status has been applied. It will show the popup with the added status.
		/// </summary>
		public override void AfterApply()
		{
			base.AfterApply();
			if (TacStatusDef.ShowNotification && TacticalActor != null)
			{
				ShowStatusNotification();
			}
		}

		/// <summary>
		/// Sets the status value. Only useful for status that have a value.
		/// </summary>
		/// <param name="value">The value to set.</param>
		public virtual void SetValue(float value)
		{
		}

		/// <summary>
		/// Returns true if target actor is immune to this status.
		/// </summary>
		/// <param name="actor">The actor that is checked for immunity.</param>
		/// <returns></returns>
		protected bool ActorIsImmune(TacticalActorBase actor)
		{
			// A missing actor counts as immune, so effects and applications are skipped.
			if (actor == null)
			{
				return true;
			}

			return actor.IsImmuneTo(TacStatusDef);
		}

		/// <summary>
		/// Returns the prefab to use for particle effect.
		/// </summary>
		protected virtual GameObject GetParticlePrefab()
		{
			return TacStatusDef.ParticleEffectPrefab;
		}

		/// <summary>
		/// Attaches particle effect defined by <see cref="T:PhoenixPoint.Tactical.Entities.Statuses.TacStatusDef" />.
		/// </summary>
		private void AttachParticleEffect()
		{
			GameObject particlePrefab = GetParticlePrefab();
			if (particlePrefab == null)
			{
				return;
			}
			
			ParticleSpawnSettings spawnSettings = particlePrefab.GetComponent<ParticleSpawnSettings>();

			if (spawnSettings != null)
			{
				// Particles spawn only if the prefab has spawn settings; visibility then follows
				// whether the viewer sees the actor.
				_particleEffect = spawnSettings.Spawn(TacticalActorBase.Pos, TacticalActorBase.AddonsManager?.RigRoot);

				SetParticleSystemsVisibleState(TacticalActorBase.IsRevealedToViewer);
			}
		}

		private void ApplyAnimations()
		{
			if (TacticalActor == null)
			{
				return;
			}

			Equipment equipment = GetSourceEquipment();
			if (equipment == null)
			{
				return;
			}

			// Overrides default item clips with the source equipment's clips; needs both the item
			// action and a default action.
			TacActorSimpleItemAnimActionDef animActionDef =
				TacticalActor.ActorAnimActions.TryGetAnimAction<TacActorSimpleItemAnimActionDef>(equipment);
			if (animActionDef == null)
			{
				return;
			}

			TacActorSimpleItemAnimActionDef defaultActionDef =
				TacticalActor.ActorAnimActions.TryGetAnimAction<TacActorSimpleItemAnimActionDef>(null);
			if (defaultActionDef == null)
			{
				Debug.LogError(
					$"Tac Status {Def.name} on actor {TacticalActor} with source item {equipment} has a Simple Item Anim Action, but doesn't have a default one and cannot override the animations.");
				return;
			}

			TacticalActor.AnimatorOverrides.ApplyOverrides(defaultActionDef.Clips.GetAllClips(),
				animActionDef.Clips.GetAllClips());
		}
		
		protected Equipment GetSourceEquipment()
		{
			// The source may be an equipment instance or a def; a def is matched against equipped
			// items, then body items if allowed.
			if (Source is Equipment)
			{
				return (Equipment) Source;
			}

			EquipmentDef def = Source as EquipmentDef;
			if (def != null)
			{
				Equipment equipment =
					TacticalActor.Equipments.Equipments.FirstOrDefault(eq => eq.EquipmentDef == def);
				if (equipment == null && TacticalActor.Equipments.EquipmentComponentDef.ObtainFromBody)
				{
					equipment = TacticalActor.Equipments.GetBodyEquipments(TacticalActor.AddonsManager)
						.FirstOrDefault(eq => eq.EquipmentDef == def);
				}
				
				return equipment;
			}

			return null;
		}
		
		/// <summary>
		/// Requests the unapply of this status from the provided <see cref="T:PhoenixPoint.Tactical.Entities.Statuses.TacStatusComponent" />.
		/// </summary>
		/// <param name="statusComponent">The <see cref="P:Base.Entities.Statuses.Status.StatusComponent" /> that applied the status.</param>
		public virtual void RequestUnapply(StatusComponent statusComponent)
		{
			// Guards against unapplying twice when several paths request it in the same frame.
			if (UnapplyRequested)
			{
				return;
			}

			UnapplyRequested = true;
			statusComponent.UnapplyStatus(this);
		}

		/// <summary>
		/// Called after <see cref="T:PhoenixPoint.Tactical.Entities.Statuses.TacStatus" /> has been applied to an actor.
		/// Shows a message in the actor's <see cref="T:PhoenixPoint.Tactical.Entities.TacticalActorView" />.
		/// </summary>
		/// <param name="value">The value to show in the <see cref="T:PhoenixPoint.Tactical.UI.UIStatusElement" />.</param>
		protected virtual void ShowStatusNotification(float? value = null)
		{
			if (!UnapplyRequested)
			{
				TacticalActorBase.TacticalActorViewBase.ShowNotification(
					"Status",
					this,
					value);
			}
		}

		/// <summary>
		/// Called when <see cref="T:PhoenixPoint.Tactical.Entities.Statuses.TacStatus" /> is removed from an actor.
		/// Removes particle effects created by <see cref="M:PhoenixPoint.Tactical.Entities.Statuses.TacStatus.AttachParticleEffect" />.
		/// </summary>
		public override void OnUnapply()
		{
			// Reset to -1, the unapplied value, before base unapply so the elapsed turn count does
			// not carry over.
			TurnApplied = -1;
			base.OnUnapply();
			RaiseEvent(TacStatusDef.EventOnUnapply);
			RemoveParticleEffect();
			RefreshAnimations();
		}

		private void RefreshAnimations()
		{
			if (TacticalActor != null)
			{
				TacticalActor.RefreshAnimations();
			}
		}

		/// <summary>
		/// Removed particle effect created by <see cref="M:PhoenixPoint.Tactical.Entities.Statuses.TacStatus.AttachParticleEffect" />.
		/// </summary>
		private void RemoveParticleEffect()
		{
			if (_particleEffect == null)
			{
				return;
			}

			Object.Destroy(_particleEffect);
		}

		/// <summary>
		/// Called when the <see cref="T:PhoenixPoint.Tactical.Entities.TacticalActor" /> that has this <see cref="T:PhoenixPoint.Tactical.Entities.Statuses.TacStatus" />
		/// changes its <see cref="P:PhoenixPoint.Tactical.Entities.TacticalActor.TacticalActorView.IsRevealedToViewer" /> state.
		/// </summary>
		/// <param name="visible">True if the <see cref="T:PhoenixPoint.Tactical.Entities.TacticalActor" /> is revealed to the player in the current turn.</param>
		public virtual void SetParticleSystemsVisibleState(bool visible)
		{
			if (_particleEffect != null)
			{
				_particleEffect.SetActive(visible);
			}
		}

		/// <summary>
		/// Called when the <see cref="P:PhoenixPoint.Tactical.Entities.Statuses.TacStatus.Value" /> changes.
		/// Only works for <see cref="T:PhoenixPoint.Tactical.Entities.Statuses.TacStatus" />s showing a value
		/// in the <see cref="T:PhoenixPoint.Tactical.UI.UIStatusElement" />, due to the call of <see cref="M:PhoenixPoint.Tactical.Entities.Statuses.TacStatusComponent.OnStatusValueChanged(PhoenixPoint.Tactical.Entities.Statuses.TacStatus)" />.
		/// </summary>
		protected void OnValueChanged()
		{
			if (TacStatusComponent)
			{
				TacStatusComponent.OnStatusValueChanged(this);
			}
		}

		/// <summary>
		/// Called at the start of the local <see cref="T:PhoenixPoint.Tactical.Entities.TacticalActor" />'s turn if this Status is applied on them.
		/// </summary>
		public virtual void StartTurn()
		{
			// Example: DurationTurns 2 applied on turn 3 elapses at turn 5. Negative durations
			// never elapse. Only one of StartTurn or EndTurn expires the status, chosen by
			// ExpireOnEndOfTurn.
			if (IsElapsedInTurns && !ExpireOnEndOfTurn)
			{
				RequestUnapply(StatusComponent);
			}
		}

		/// <summary>
		/// Called at the end of the local <see cref="T:PhoenixPoint.Tactical.Entities.TacticalActor" />'s turn if this Status is applied on them.
		/// </summary>
		public virtual void EndTurn()
		{
			if (IsElapsedInTurns && ExpireOnEndOfTurn)
			{
				RequestUnapply(StatusComponent);
			}
		}
	}
}
