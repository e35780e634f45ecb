/*
 * Watches every actor that moves into a new tile while this status is applied. When a mover enters
 * the owner's zone, the owner runs a chosen ability against it, at most once per mover per turn.
 * Applying subscribes to the level's tile-move event and unapplying unsubscribes. The ability is
 * found by trait if one is set, otherwise by linked definition. The zone radius comes from the
 * definition's Range or from the ability's range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses;

[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
public class TriggerAbilityZoneOfControlStatus : TacStatus
{
	/// <summary>
	/// Serialized with the status; it also tracks the movers whose timing scale this status may
	/// have added.
	/// </summary>
	[SerializeMember]
	private List<TacticalActorBase> _actorsTriggeredThisTurn = new List<TacticalActorBase>();

	public TriggerAbilityZoneOfControlStatusDef TriggerAbilityZoneOfControlStatusDef => Base.Defs.DefineableExtensions.Def<TriggerAbilityZoneOfControlStatusDef>(this);

	/// <summary>
	/// A non-empty trait string takes precedence over a linked ability in GetAbility.
	/// </summary>
	private bool IsTraitActivated => !Base.Global.IsNullOrEmpty(TriggerAbilityZoneOfControlStatusDef.ExecuteAbilityWithTrait);

	private bool HasLinkedAbility => (bool)TriggerAbilityZoneOfControlStatusDef.ExecuteAbility;

	public override void OnApply(StatusComponent statusComponent)
	{
		base.OnApply(statusComponent);
		TacticalLevel.ActorMovedInNewTileEvent += OnActorMovedInNewTile;
	}

	public override void OnUnapply()
	{
		base.OnUnapply();
		// Releases every mover recorded this turn from this status's timing scale, even if unapply
		// comes before ExecuteAbility removes it.
		_actorsTriggeredThisTurn.ForEach(delegate(TacticalActorBase a)
		{
			a.TimingScale.RemoveScale(this);
		});
		TacticalLevel.ActorMovedInNewTileEvent -= OnActorMovedInNewTile;
	}

	public override void EndTurn()
	{
		base.EndTurn();
		// Clearing here lets each mover trigger again next turn.
		_actorsTriggeredThisTurn.Clear();
	}

	private void OnActorMovedInNewTile(TacticalActorBase movedActor, Vector3 oldTilePos, Vector3 newTilePos)
	{
		// Triggers only during a playing turn and only when the owner is not disabled. The mover
		// must not be the owner, must not have triggered already this turn, and must pass
		// ConditionsMet.
		if (TacticalActorBase.TacticalLevel.TurnIsPlaying && !TacticalActorBase.IsDisabled && !(movedActor == TacticalActorBase) && !_actorsTriggeredThisTurn.Contains(movedActor) && ConditionsMet(movedActor, newTilePos))
		{
			TacticalAbility ability = GetAbility();
			// Lack of action points or of a valid target does not block the trigger, but any other
			// disabled state does.
			if (ability == null || !ability.IsEnabled(new IgnoredAbilityDisabledStatesFilter(new AbilityDisabledState[2]
			{
				AbilityDisabledState.NotEnoughActionPoints,
				AbilityDisabledState.NoValidTarget
			})))
			{
				return;
			}
			TacticalAbilityTarget targetData = GetTargetData(ability, movedActor);
			// Without a target nothing runs and the mover is not recorded, so a later move this
			// turn can still trigger.
			if (targetData != null)
			{
				Timing.Start(ExecuteAbility(ability, targetData, movedActor), (Func<IUpdateable, Exception, UpdateableExceptionAction>)null);
			}
		}
	}

	private IEnumerator<NextUpdate> ExecuteAbility(TacticalAbility ability, TacticalAbilityTarget abilityTarget, TacticalActorBase movedActor)
	{
		// The mover is recorded before the ability runs, so moves made during execution cannot
		// trigger it again.
		_actorsTriggeredThisTurn.Add(movedActor);
		if (TriggerAbilityZoneOfControlStatusDef.ApplyTimingScale)
		{
			// The scale is keyed by this status so that either this method or OnUnapply can remove
			// it.
			movedActor.TimingScale.AddScale(TacticalLevel.ReturnFireTimeScale, this);
		}
		yield return Timing.Call(ability.Execute(abilityTarget));
		if (TriggerAbilityZoneOfControlStatusDef.ApplyTimingScale)
		{
			movedActor.TimingScale.RemoveScale(this);
		}
	}

	private TacticalAbility GetAbility()
	{
		if (IsTraitActivated)
		{
			// With a trait set, this picks the owner's ability whose definition applies that
			// trait. Without a trait or a linked ability, there is nothing to run.
			return TacticalActorBase.GetAbilityFiltered<TacticalAbility>((Base.Entities.Abilities.Ability a) => ((TacticalAbility)a).TacticalAbilityDef.TraitsToApply.Contains(TriggerAbilityZoneOfControlStatusDef.ExecuteAbilityWithTrait));
		}
		if (!HasLinkedAbility)
		{
			return null;
		}
		return TacticalActorBase.GetAbilityWithDef<TacticalAbility>(TriggerAbilityZoneOfControlStatusDef.ExecuteAbility);
	}

	private float GetAbilityRange(TacticalAbility ability = null)
	{
		if (ability == null)
		{
			ability = GetAbility();
		}
		if (ability == null)
		{
			return 0f;
		}
		// Damage dealers report their maximum range, and other abilities use the origin targeting
		// range. A missing ability gives 0.
		if (!(ability is IDamageDealer))
		{
			return ability.OriginTargetData.Range;
		}
		return ((IDamageDealer)ability).GetMaxRange();
	}

	protected bool ConditionsMet(TacticalActorBase movedActor, Vector3 newTilePos)
	{
		if (TriggerAbilityZoneOfControlStatusDef.TriggerConditions.Any((EffectConditionDef e) => !e.ConditionMet(movedActor)))
		{
			return false;
		}
		TacticalAbility tacticalAbility = null;
		TacticalTargetingDataDef originTargetData;
		// With a linked definition, its targeting data is read directly and tacticalAbility stays
		// null. A negative Range then makes GetAbilityRange look the ability up itself, by trait
		// if one is set.
		if (HasLinkedAbility)
		{
			originTargetData = TriggerAbilityZoneOfControlStatusDef.ExecuteAbility.TargetingDataDef;
		}
		else
		{
			tacticalAbility = GetAbility();
			if (tacticalAbility == null)
			{
				return false;
			}
			originTargetData = tacticalAbility.TacticalAbilityDef.TargetingDataDef;
		}
		// A Range of 0 or more is used as given, and a negative one such as -1 falls back to the
		// ability's range. The radius is then widened by the mover's nav agent radius.
		float range = (Base.Utils.Maths.Utl.GreaterThanOrEqualTo(TriggerAbilityZoneOfControlStatusDef.Range, 0f, 1E-05f) ? TriggerAbilityZoneOfControlStatusDef.Range : GetAbilityRange(tacticalAbility));
		range = TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(range, movedActor);
		// The tile must lie within that radius and also within the origin or the target range.
		// Example: if Range 1 is widened to 1.5 and Origin.Range is 10, a tile 1.2 away passes and
		// one 2 away fails.
		if (!Base.Utils.Maths.Utl.LesserThanOrEqualTo((TacticalActorBase.Pos - newTilePos).magnitude, range, 1E-05f) || (!Base.Utils.Maths.Utl.LesserThanOrEqualTo((TacticalActorBase.Pos - newTilePos).magnitude, originTargetData.Origin.Range, 1E-05f) && !Base.Utils.Maths.Utl.LesserThanOrEqualTo((TacticalActorBase.Pos - newTilePos).magnitude, originTargetData.Target.Range, 1E-05f)))
		{
			return false;
		}
		// The owner's relation to the mover's faction must be one that the origin or target data
		// can target. A relation value not listed here passes.
		FactionRelation relationTo = TacticalActorBase.TacticalFaction.GetRelationTo(movedActor.TacticalFaction);
		bool result = true;
		switch (relationTo)
		{
		case FactionRelation.Enemy:
			if (!originTargetData.Origin.TargetEnemies && !originTargetData.Target.TargetEnemies)
			{
				return false;
			}
			break;
		case FactionRelation.Neutral:
			if (!originTargetData.Origin.TargetNeutrals && !originTargetData.Target.TargetNeutrals)
			{
				return false;
			}
			break;
		case FactionRelation.Friend:
			if (!originTargetData.Origin.TargetFriendlies && !originTargetData.Target.TargetFriendlies)
			{
				return false;
			}
			break;
		}
		return result;
	}

	private TacticalAbilityTarget GetTargetData(TacticalAbility ability, TacticalActorBase movedActor)
	{
		if (ability is IAttackAbility)
		{
			return ((IAttackAbility)ability).GetAttackActorTarget(movedActor, AttackType.ZoneControl);
		}
		// Self-targeting needs both the definition flag and the ability's origin TargetSelf.
		bool targetSelf = TriggerAbilityZoneOfControlStatusDef.TargetSelf && ability.OriginTargetData.TargetSelf;
		TacticalAbilityTarget selfTarget = null;
		TacticalAbilityTarget movedActorTarget = null;
		// The scan stops at the mover's target unless a self target is also wanted and has not
		// been found yet.
		foreach (TacticalAbilityTarget target in ability.GetTargets())
		{
			if (target.Actor == movedActor)
			{
				movedActorTarget = target;
				if (!targetSelf)
				{
					break;
				}
				if (selfTarget == null)
				{
					continue;
				}
				break;
			}
			if (targetSelf && target.Actor == TacticalActorBase)
			{
				selfTarget = target;
			}
		}
		if (!targetSelf)
		{
			return movedActorTarget;
		}
		// The self target is returned only if the mover was among the targets or Range is
		// positive. Example: with the mover untargetable and Range 0, the result is null.
		if (movedActorTarget == null && !(TriggerAbilityZoneOfControlStatusDef.Range > 0f))
		{
			return null;
		}
		return selfTarget;
	}
}
