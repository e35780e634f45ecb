/*
 * Moves an actor to another faction while applied and returns it to its original faction on
 * unapply. The new faction comes from the def, or else from the controlling actor found through
 * Source. The status listens for actor deaths, so the controller's death ends control and can give
 * the freed actor a partial turn. SetUpkeepCost turns on a will-point upkeep that StartTurn
 * charges to the controller through WillBreakControl each turn. Control ends when the controller's
 * will cannot stay above the cost.
 */
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class MindControlStatus : TacStatus
	{
		public MindControlStatusDef MindControlStatusDef
		{
			get
			{
				return (MindControlStatusDef)this.BaseDef;
			}
		}

		/// <summary>
		/// While upkeep is on, the reported value is the upkeep cost rather than the base value.
		/// </summary>
		public override float Value
		{
			get
			{
				if (!this._costsWillPointsToController)
				{
					return base.Value;
				}
				return this.GetUpkeepCost();
			}
		}

		public TacticalActor ControllerActor
		{
			get
			{
				return TacUtil.GetSourceOfType<TacticalActor>(this.Source);
			}
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			bool alreadyApplied = Applied;
			base.OnApply(statusComponent);
			// Subscribed even on reapply, before the early return; the handler is removed first so
			// repeated applies leave one handler.
			this.TacticalLevel.ActorDeathEvent -= OnControllerDied;
			this.TacticalLevel.ActorDeathEvent += OnControllerDied;
			if (alreadyApplied)
			{
				return;
			}
			// When a MindControlStatus is found, this one asks to be removed before any faction
			// change. OriginalFaction then stays null, so OnUnapply returns early.
			if (this.StatusComponent.GetStatus<MindControlStatus>() != null)
			{
				this.RequestUnapply(statusComponent);
				return;
			}
			OverwatchStatus overwatchStatus = statusComponent.GetStatus<OverwatchStatus>();
			if (overwatchStatus != null)
			{
				statusComponent.UnapplyStatus(overwatchStatus);
			}
			// The original faction and participant are serialized, so the restore in OnUnapply
			// also works after loading.
			this.OriginalFaction = this.TacticalActor.TacticalFaction.TacticalFactionDef;
			this.OriginalMissionParticipant = this.TacticalActor.MissionParticipant;
			// A set ControlFactionDef wins; otherwise the controller's faction is used.
			TacticalFaction newFaction = this.MindControlStatusDef.ControlFactionDef ? this.TacticalActor.TacticalLevel.GetTacticalFaction(this.MindControlStatusDef.ControlFactionDef) : this.ControllerActor.TacticalFaction;
			// Falls back to participant value 0 when the mission has no data for the new faction.
			TacMissionParticipant missionParticipant = (TacMissionParticipant)(TacticalLevel.TacMission.GetMissionFactionData(newFaction.TacticalFactionDef)?.ParticipantKind ?? 0);
			this.TacticalActor.SetFaction(newFaction, missionParticipant);
			// The alert flag follows whoever now controls the actor.
			this.TacticalActor.AIActor.IsAlerted = this.TacticalActor.IsControlledByAI;
		}

		public override void AfterApply()
		{
			base.AfterApply();
			// Gives the controlled actor a fresh turn right away: abilities restarted and action
			// points set to max.
			if (this.MindControlStatusDef.StartActorTurnOnApply)
			{
				this.TacticalActor.RestartAbilities();
				this.TacticalActor.CharacterStats.ActionPoints.SetToMax();
			}
		}

		public override void StartTurn()
		{
			base.StartTurn();
			if (!this._costsWillPointsToController)
			{
				return;
			}
			this.WillBreakControl(true);
		}

		/// <summary>
		/// The cost taken is at most the controller's will. Example: will 5 and cost 3 leave 2, so
		/// control holds. Will 2 and cost 3 take all 2, leaving 0, so control breaks. With
		/// applyControlCost false the result can be checked without spending will.
		/// </summary>
		public bool WillBreakControl(bool applyControlCost)
		{
			StatusStat will = this.ControllerActor.CharacterStats.WillPoints;
			float willRequired = Mathf.Min((float)will, this.GetUpkeepCost());
			bool breaksControl = ((float)will - willRequired).IsZero(1E-05f);
			if (breaksControl)
			{
				this.RequestUnapply(this.TacticalActorBase.Status);
			}
			if (applyControlCost)
			{
				will.Subtract(willRequired);
			}
			return breaksControl;
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			this.TacticalLevel.ActorDeathEvent -= OnControllerDied;
			// A null OriginalFaction means the faction was never switched, so there is nothing to
			// restore.
			if (this.OriginalFaction == null)
			{
				return;
			}
			this.TacticalActor.SetFaction(this.TacticalActor.TacticalLevel.GetTacticalFaction(this.OriginalFaction), this.OriginalMissionParticipant);
			this.TacticalActor.AIActor.IsAlerted = this.TacticalActor.IsControlledByAI;
			// The freed actor gets a turn only when its original faction is acting now and control
			// ended through the controller's death.
			if (this.OriginalFaction != TacticalLevel.CurrentFaction.TacticalFactionDef)
			{
				return;
			}
			if (this._controllerDeathReport == null)
			{
				return;
			}
			if (this.MindControlStatusDef.RestartActorTurn)
			{
				this.TacticalActor.StartTurn();
			}
			else
			{
				this.TacticalActor.RestartAbilities();
			}
			RemoveFacehuggerAbility ability = this._controllerDeathReport.Actor.LastDamageSource as RemoveFacehuggerAbility;
			float actionPointsAfterUnapply = this.MindControlStatusDef.APAfterUnapply;
			if (ability != null)
			{
				actionPointsAfterUnapply = this.MindControlStatusDef.APAfterTechnicianRemoveFacehuggerAbility;
			}
			// The def values are fractions of max action points. Example: 0.5 with a max of 4 sets
			// 2.
			this.TacticalActor.CharacterStats.ActionPoints.Set(actionPointsAfterUnapply * (float)this.TacticalActor.CharacterStats.ActionPoints.Max, true);
			if (this._costsWillPointsToController)
			{
				this.TacticalActor.CharacterStats.WillPoints.StatChangeEvent -= this.OnWillPointsChanged;
			}
		}

		/// <summary>
		/// Deaths of other actors are ignored. The report is kept so OnUnapply can grant the freed
		/// actor's action points.
		/// </summary>
		private void OnControllerDied(DeathReport deathReport)
		{
			if (deathReport.Actor != this.ControllerActor)
			{
				return;
			}
			this._controllerDeathReport = deathReport;
			base.TacticalActor.TacticalLevel.Achievements.KillMindControllingSirenProgress(deathReport);
			this.RequestUnapply(this.StatusComponent);
		}

		/// <summary>
		/// Example: a minimum of 1 and a WillPointWorth of 3 give an upkeep of 3.
		/// </summary>
		private float GetUpkeepCost()
		{
			return Mathf.Max(this._minUpkeepCost, (float)this.TacticalActor.TacticalActorDef.WillPointWorth);
		}

		/// <summary>
		/// Subscribes the will handler only on the first call. The minimum only rises: setting 2
		/// and then 1 leaves 2.
		/// </summary>
		public void SetUpkeepCost(float cost)
		{
			if (!this._costsWillPointsToController)
			{
				this.TacticalActor.CharacterStats.WillPoints.StatChangeEvent += this.OnWillPointsChanged;
			}
			this._costsWillPointsToController = true;
			this._minUpkeepCost = Mathf.Max(this._minUpkeepCost, cost);
		}

		/// <summary>
		/// Forwards a will-point change as a change of this status's value.
		/// </summary>
		private void OnWillPointsChanged(BaseStat stat, StatChangeType change, float prevvalue, float unclampedvalue)
		{
			this.OnValueChanged();
		}

		[SerializeMember]
		public TacticalFactionDef OriginalFaction;

		[SerializeMember]
		public TacMissionParticipant OriginalMissionParticipant;

		[SerializeMember]
		private bool _costsWillPointsToController;

		/// <summary>
		/// The floor for the upkeep cost; SetUpkeepCost can raise it but never lower it.
		/// </summary>
		[SerializeMember]
		private float _minUpkeepCost = 1f;

		/// <summary>
		/// Not serialized; it is set only when the controller dies while the status is applied.
		/// </summary>
		private DeathReport _controllerDeathReport;
	}
}
