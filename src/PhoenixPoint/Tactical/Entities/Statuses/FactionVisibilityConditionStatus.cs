/*
 * Keeps one of three sub-statuses on an actor in step with how well enemy factions know it:
 * hidden, located or revealed. On first apply it works out the current state and applies the
 * matching sub-status, sourced to itself. After that it re-evaluates at each turn start and
 * whenever an enemy faction's knowledge changes. If the def asks to wait, a change that arrives
 * while the actor runs an ability other than idle or move is deferred to a per-frame coroutine,
 * and _changeQueued keeps that coroutine to one. On a state switch, the old sub-status sourced to
 * this instance is removed and the new one applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using PhoenixPoint.Common.Core;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class FactionVisibilityConditionStatus : TacStatus
	{
		public FactionVisibilityConditionStatusDef FactionVisibilityConditionStatusDef => DefineableExtensions.Def<FactionVisibilityConditionStatusDef>(this);

		/// <summary>
		/// Serialized with the status; EvaluateCurrentKnownState compares new states against it.
		/// </summary>
		[SerializeMember]
		private KnownState _currentKnownState = KnownState.Hidden;

		/// <summary>
		/// Not serialized; true while a QueueStatusChange coroutine is pending.
		/// </summary>
		private bool _changeQueued;

		public override void OnApply(StatusComponent statusComponent)
		{
			bool isAlreadyApplied = Applied;
			base.OnApply(statusComponent);
			// The handler is removed before subscribing, so re-applies leave a single subscription
			// for OnUnapply to remove.
			TacticalLevel.FactionKnowledgeChangedEvent -= OnFactionKnowledgeChanged;
			TacticalLevel.FactionKnowledgeChangedEvent += OnFactionKnowledgeChanged;
			if (!isAlreadyApplied)
			{
				_currentKnownState = GetHighestKnownState();
				StatusDef newStateStatusDef = GetKnownStateStatusDef(_currentKnownState);
				if (newStateStatusDef != null)
				{
					TacticalActorBase.Status.ApplyStatusIfUnique(newStateStatusDef, this);
				}
			}
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			TacticalLevel.FactionKnowledgeChangedEvent -= OnFactionKnowledgeChanged;
		}

		public override void StartTurn()
		{
			base.StartTurn();
			EvaluateCurrentKnownState();
		}

		/// <summary>
		/// A null def for a state means nothing is applied for that state; an undefined enum value
		/// throws.
		/// </summary>
		private StatusDef GetKnownStateStatusDef(KnownState state)
		{
			switch (state)
			{
				case KnownState.Hidden:
					return FactionVisibilityConditionStatusDef.HiddenStateStatusDef;
				case KnownState.Located:
					return FactionVisibilityConditionStatusDef.LocatedStateStatusDef;
				case KnownState.Revealed:
					return FactionVisibilityConditionStatusDef.RevealedStateStatusDef;
				default:
					throw new ArgumentOutOfRangeException(nameof(state), state, null);
			}
		}

		private void OnFactionKnowledgeChanged(TacticalFaction faction)
		{
			// HasFlag accepts any relation that includes Enemy, while GetHighestKnownState counts
			// only factions whose relation is exactly Enemy.
			if (faction == TacticalActorBase.TacticalFaction || !faction.GetRelationTo(TacticalActorBase.TacticalFaction).HasFlag(FactionRelation.Enemy))
			{
				return;
			}
			if (FactionVisibilityConditionStatusDef.WaitForExecutingAbilites && HasExecutingAbility())
			{
				if (!_changeQueued)
				{
					_changeQueued = true;
					Timing.Start(QueueStatusChange());
				}
			}
			else
			{
				EvaluateCurrentKnownState();
			}
		}

		private void EvaluateCurrentKnownState()
		{
			KnownState newState = GetHighestKnownState();
			if (_currentKnownState == newState)
			{
				return;
			}
			KnownState oldState = _currentKnownState;
			_currentKnownState = newState;
			StatusDef oldStatusDef = GetKnownStateStatusDef(oldState);
			StatusDef newStatusDef = GetKnownStateStatusDef(_currentKnownState);
			// When old and new states map to the same def, the existing sub-status is not removed.
			if (oldStatusDef != null && oldStatusDef != newStatusDef)
			{
				// Only a status sourced to this instance is removed; same-def statuses from other
				// sources stay.
				Status oldStatus = TacticalActorBase.Status.Statuses.FirstOrDefault((Status s) => s.Def == oldStatusDef && s.Source == this);
				if (oldStatus != null)
				{
					TacticalActorBase.Status.UnapplyStatus(oldStatus);
				}
			}
			if (newStatusDef != null)
			{
				TacticalActorBase.Status.ApplyStatusIfUnique(newStatusDef, this);
			}
		}

		/// <summary>
		/// Returns Revealed as soon as any enemy faction reveals the actor, else Located if any
		/// enemy locates it, else Hidden. Example: one enemy locating and another revealing gives
		/// Revealed.
		/// </summary>
		private KnownState GetHighestKnownState()
		{
			KnownState isLocated = KnownState.Hidden;
			foreach (TacticalFaction faction in TacticalLevel.Factions.Where((TacticalFaction f) => f.GetRelationTo(TacticalActorBase.TacticalFaction) == FactionRelation.Enemy))
			{
				if (faction.Vision.IsRevealed(TacticalActorBase))
				{
					return KnownState.Revealed;
				}
				if (isLocated != KnownState.Located && faction.Vision.IsLocated(TacticalActorBase))
				{
					isLocated = KnownState.Located;
				}
			}
			return isLocated;
		}

		private IEnumerator<NextUpdate> QueueStatusChange()
		{
			while (HasExecutingAbility())
			{
				yield return NextUpdate.NextFrame;
			}
			EvaluateCurrentKnownState();
			// The flag is cleared only after evaluating, so knowledge changes during the wait do
			// not start a second coroutine.
			_changeQueued = false;
		}

		private bool HasExecutingAbility()
		{
			foreach (TacticalAbility executingAbility in TacticalActorBase.ExecutingAbilities)
			{
				// Idle and move abilities do not count, so state changes are not deferred while
				// the actor moves.
				if (!(executingAbility is IdleAbility) && !(executingAbility is MoveAbility))
				{
					return true;
				}
			}
			return false;
		}
	}

	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "FactionVisibilityConditionStatusDef", menuName = "Defs/Statuses/FactionVisibilityConditionStatus")]
	public class FactionVisibilityConditionStatusDef : TacStatusDef
	{
		[Header("Faction Visibility Condition Statuses")]
		public StatusDef HiddenStateStatusDef;

		public StatusDef LocatedStateStatusDef;

		public StatusDef RevealedStateStatusDef;

		[Space]
		public bool WaitForExecutingAbilites = true;
	}
}
