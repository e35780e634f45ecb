/*
 * Drives an ability that drives humanoid actors into frenzy. Targeting admits only humanoid-agent
 * actors that don't already carry the configured frenzy status, and the ability counts as usable
 * while any such target exists. Activation shows a notification, swaps the actor's default action
 * clip for this ability's clip, plays it, applies the status to every current target, then waits
 * for the animation to end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class InstilFrenzyAbility : TacticalAbility
	{
		public InstilFrenzyAbilityDef InstilFrenzyAbilityDef
		{
			get
			{
				return (InstilFrenzyAbilityDef)this.BaseDef;
			}
		}

		public override bool HasValidTargets
		{
			get
			{
				return this.GetTargets().Any<TacticalAbilityTarget>();
			}
		}

		protected override bool TargetFilterPredicate(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition, TacticalActorBase targetActor, Vector3 targetPosition)
		{
			// Besides the base checks, the target needs statuses and navigation; its agent type
			// must be "Humanoid", and none of its statuses may use FrenzyStatusDef.
			return base.TargetFilterPredicate(targetData, sourceActor, sourcePosition, targetActor, targetPosition) && targetActor.Status != null && targetActor.NavigationComponent != null && targetActor.NavigationComponent.AgentTypeName == "Humanoid" && targetActor.Status.Statuses.All((Status status) => status.Def != this.InstilFrenzyAbilityDef.FrenzyStatusDef);
		}

		public override void Activate(object parameter = null)
		{
			base.Activate(parameter);
			this.TacticalActor.TacticalActorView.ShowNotification("Ability", new object[]
			{
				this
			});
			this.PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.InstilFrenzyCrt), parameter);
		}

		private IEnumerator<NextUpdate> InstilFrenzyCrt(PlayingAction action)
		{
			// Null when the actor has no simple animation action for this ability; the override
			// then maps the default clip to null.
			AnimationClip animationClip = this.TacticalActor.ActorAnimActions.GetAnimAction<TacActorSimpleAbilityAnimActionDef>(this)?.Clip;
			AnimationClip defaultClip = this.TacticalActor.ActorAnimActions.TacActorAnimActionsDef.DefaultActionClip;
			this.TacticalActor.AnimatorOverrides[defaultClip] = animationClip;
			this.TacticalActor.AnimatorOverrides.ApplyOverrides();
			yield return Timing.Call(this.DoActionAnimation(false), null);
			// Targets are queried again after the animation starts, so they reflect the board at
			// that moment.
			foreach (TacticalAbilityTarget tacticalAbilityTarget in this.GetTargets())
			{
				tacticalAbilityTarget.Actor.Status.ApplyStatus<FrenzyStatus>(this.InstilFrenzyAbilityDef.FrenzyStatusDef, null);
			}
			yield return Timing.Call(this.WaitForActionAnimationEnd(), null);
			yield break;
		}
	}
}
