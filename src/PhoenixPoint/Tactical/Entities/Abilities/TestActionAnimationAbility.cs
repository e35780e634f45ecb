/*
 * An ability that always reports valid targets. On activation it puts the def's clip in place of
 * the actor's default action clip, applies the animator overrides, and then plays an action. That
 * action's coroutine only starts the action animation and ends at once.
 */
using Base.Core;
using Base.Defs;
using Base.Entities;
using PhoenixPoint.Tactical.Entities.Animations;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities;

public class TestActionAnimationAbility : TacticalAbility
{
	public TestActionAnimationAbilityDef PlayAnimationAbilityDef => base.BaseDef as TestActionAnimationAbilityDef;

	public override bool HasValidTargets => true;

	public override void Activate(object parameter = null)
	{
		base.Activate(parameter);
		base.TacticalActor.AnimatorOverrides[base.TacticalActor.ActorAnimActions.TacActorAnimActionsDef.DefaultActionClip] = PlayAnimationAbilityDef.AnimationClip;
		base.TacticalActor.AnimatorOverrides.ApplyOverrides();
		PlayAction(PlayAnimationCrt, parameter);
	}

	private IEnumerator<NextUpdate> PlayAnimationCrt(PlayingAction action)
	{
		StartActionAnimation();
		yield break;
	}
}
