/*
 * Activates a configured ability on the tactical actor at an effect target. If the actor is
 * already executing an ability and immediate activation is off, a coroutine on the actor's timing
 * registers the ability as executing. It then waits frame by frame until the actor no longer
 * reports it executing, and only then activates it.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects;

public class ActivateAbilityEffect : Effect
{
	public ActivateAbilityEffectDef ActivateAbilityEffectDef => (ActivateAbilityEffectDef)BaseDef;

	protected override void OnApply(EffectTarget target)
	{
		base.OnApply(target);
		TacticalActorBase actorFromTransform = TacUtil.GetActorFromTransform<TacticalActorBase>(target.GameObject.transform);
		// A missing actor or a missing ability only logs an error, and the effect then does
		// nothing further.
		if (actorFromTransform == null)
		{
			Debug.LogError($"Tactical actor not found in effect target! Effect: {ActivateAbilityEffectDef}, Source: {Source}");
			return;
		}
		TacticalAbility abilityWithDef = actorFromTransform.GetAbilityWithDef<TacticalAbility>(ActivateAbilityEffectDef.AbilityDef);
		if (abilityWithDef == null)
		{
			Debug.LogError(string.Format("${0} not found in actor {1}!", ActivateAbilityEffectDef.AbilityDef, actorFromTransform) + $" Effect: {ActivateAbilityEffectDef}, Source: {Source}");
		}
		else if (ActivateAbilityEffectDef.ActivateImmediately || !actorFromTransform.HasExecutingAbility(null, false))
		{
			abilityWithDef.Activate(null);
		}
		else
		{
			actorFromTransform.Timing.Start(WaitToExecute(actorFromTransform, abilityWithDef), (Func<IUpdateable, Exception, UpdateableExceptionAction>)null);
		}
	}

	private IEnumerator<NextUpdate> WaitToExecute(TacticalActorBase tacActor, TacticalAbility ability)
	{
		// The ability is removed from the executing set before it is activated, once the wait
		// ends.
		tacActor.AddExecutingAbility(ability);
		while (tacActor.HasExecutingAbility(ability, false))
		{
			yield return NextUpdate.NextFrame;
		}
		tacActor.RemoveExecutingAbility(ability);
		ability.Activate(null);
	}
}
