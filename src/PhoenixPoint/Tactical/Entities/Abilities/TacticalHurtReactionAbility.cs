/*
 * Lets an actor react when hurt. If the def sets TriggerOnDamage, the ability listens to health
 * stat changes. A drop in health while the actor is in play queues one reaction action on the
 * ActorReactions channel. That action waits a frame, can wait for map updates and other executing
 * abilities, and then executes against a chosen target. _activatePending allows only one queued
 * reaction at a time; it is cleared at turn start and end, by removal, and through
 * DisableQueuedReactionActivation.
 */
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Statuses;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Statuses;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities;

[DontCreateDefaultDefInstance]
public class TacticalHurtReactionAbility : TacticalAbility, IEventfulAbility
{
	public TacticalHurtReactionAbilityDef TacticalHurtReactionAbilityDef => (TacticalHurtReactionAbilityDef)base.BaseDef;

	protected bool _activatePending;

	public override void AbilityAdded()
	{
		base.AbilityAdded();
		SubscribeEvents();
	}

	public override void AbilityRemovingStart()
	{
		base.AbilityRemovingStart();
		UnsubscribeEvents();
		CleanupReactionAction();
	}

	public override void StartTurn()
	{
		base.StartTurn();
		_activatePending = false;
	}

	public override void EndTurn()
	{
		base.EndTurn();
		_activatePending = false;
	}

	private void OnActorDamaged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
	{
		// Passes only for value changes, with no reaction already pending and the ability enabled
		// apart from having no valid targets. Damage from a TacStatus counts only if
		// TriggerOnStatusDamage is set. The last check requires that the previous value is not
		// lesser-or-equal to the new one under Utl's 0.01 tolerance.
		if (!_activatePending && base.TacticalActor.InPlay && change == StatChangeType.Value && IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter) && (TacticalHurtReactionAbilityDef.TriggerOnStatusDamage || !(base.TacticalActorBase.LastDamageSource is TacStatus)) && !Utl.LesserThanOrEqualTo(prevValue, (float)stat.Value, 0.01f))
		{
			// Any drop queues a reaction except one that takes health from at least 1e-5 to below
			// it. For example, 10 to 4 queues a reaction, while 10 to 0 cancels any pending one.
			if (!(prevValue >= 1E-05f) || !((float)stat.Value < 1E-05f))
			{
				AddReactionAction();
			}
			else
			{
				CleanupReactionAction();
			}
		}
	}

	private void AddReactionAction()
	{
		// Set before the action is queued, so more damage events before it runs are ignored by the
		// check above.
		_activatePending = true;
		TacticalAbilityTarget parameter = new TacticalAbilityTarget(base.TacticalActor);
		base.TacticalActorBase.AddExecutingAbility(this);
		base.ShouldForceViewInWaitingState = true;
		// DisableQueuedReactionActivation is handed to PlayAction. The flag, the forced waiting
		// view and the executing-ability entry set here are undone by the same method that
		// CleanupReactionAction calls.
		base.ActionComponent.PlayAction(ActionChannel.ActorReactions, includingWaiting: false, parameter, ActivateOnDamagedCrt, null, DisableQueuedReactionActivation);
	}

	private void CleanupReactionAction()
	{
		if (_activatePending)
		{
			DisableQueuedReactionActivation(null);
		}
	}

	private void DisableQueuedReactionActivation(PlayingAction action)
	{
		_activatePending = false;
		base.ShouldForceViewInWaitingState = false;
		// The null check lets this run when the actor is already gone.
		if (base.TacticalActorBase != null)
		{
			base.TacticalActorBase.RemoveExecutingAbility(this);
		}
	}

	private IEnumerator<NextUpdate> ActivateOnDamagedCrt(PlayingAction action)
	{
		yield return NextUpdate.NextFrame;
		// The actor can die or vanish during the frame skipped above, so this is checked before
		// anything else.
		if (base.TacticalActorBase == null || base.TacticalActorBase.IsDead)
		{
			yield break;
		}
		if (TacticalHurtReactionAbilityDef.WaitForOtherAbilities)
		{
			while (base.TacticalActorBase.Map.IsMapUpdateInProgress)
			{
				yield return NextUpdate.NextFrame;
			}
			yield return Timing.Call(base.TacticalActor.TacticalLevel.WaitWhileExecutingAbilitiesCrt(this, true));
		}
		// Checked again because the waits above can span many frames.
		if (!(base.TacticalActorBase == null) && !base.TacticalActorBase.IsDead)
		{
			while (base.TacticalActorBase.Map.IsMapUpdateInProgress)
			{
				yield return NextUpdate.NextFrame;
			}
			TacticalAbilityTarget hurtReactionTarget = GetHurtReactionTarget();
			// Stunned actors may not fire abilities that use will points.
			if (CanUseThisTurn && hurtReactionTarget != null && (!UsesWillPoints || !base.TacticalActor.IsStunned))
			{
				yield return ExecuteAndWait(hurtReactionTarget);
			}
		}
	}

	/// <summary>
	/// Subclasses can pick a different target; by default this is the first from GetTargets, or
	/// null when there is none, which skips execution.
	/// </summary>
	protected virtual TacticalAbilityTarget GetHurtReactionTarget()
	{
		return GetTargets().FirstOrDefault();
	}

	public void SubscribeEvents()
	{
		// UnsubscribeEvents tests the same flag, so both must see the same def value or the
		// handler stays attached.
		if (TacticalHurtReactionAbilityDef.TriggerOnDamage)
		{
			base.TacticalActor.Health.StatChangeEvent += OnActorDamaged;
		}
	}

	public void UnsubscribeEvents()
	{
		if (TacticalHurtReactionAbilityDef.TriggerOnDamage)
		{
			base.TacticalActor.Health.StatChangeEvent -= OnActorDamaged;
		}
	}
}
