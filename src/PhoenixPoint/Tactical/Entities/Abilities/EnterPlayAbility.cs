/*
 * Plays an actor's entry animation when it comes into play, and always reports valid targets.
 * TryActivate decides whether to run at all, then hands EnterPlayCrt to the action system as a
 * coroutine. The coroutine may first turn the actor to face away from the nearest map edge. It
 * then swaps the ability's clip into the animator's default action slot and plays it. If the
 * viewer can see the actor, it waits for the animation and any cinematic camera shot to finish.
 */
using System;
using System.Collections.Generic;
using System.Security.Policy;
using Base;
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Cameras;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class EnterPlayAbility : TacticalAbility
	{
		public EnterPlayAbilityDef EnterPlayAbilityDef
		{
			get
			{
				return this.Def<EnterPlayAbilityDef>();
			}
		}

		public override bool HasValidTargets
		{
			get
			{
				return true;
			}
		}

		public override void Activate(object parameter = null)
		{
			this.TryActivate(parameter);
		}

		public bool TryActivate(object parameter = null)
		{
			// With the reinforcement-only flag set, turn 1 or earlier counts as the start, so
			// nothing is activated and false is returned; Activate discards that result.
			if (this.EnterPlayAbilityDef.PlayAnimOnlyIfReinforcement && base.TurnNumber <= 1)
			{
				return false;
			}
			base.Activate(parameter);
			base.PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.EnterPlayCrt), parameter);
			return true;
		}

		private IEnumerator<NextUpdate> EnterPlayCrt(PlayingAction action)
		{
			if (this.EnterPlayAbilityDef.PlayAnimOnlyIfOnTheEdge)
			{
				bool foundBoundary = false;
				Vector3 forwardDirection = Vector3.zero;
				// Probes a point half a unit beyond the agent radius in each orthogonal direction;
				// the first probe outside the map bounds marks the edge, and the actor turns to
				// face the opposite way. If no edge is found, the coroutine ends without
				// animating.
				float testDistance = this.TacticalActor.NavigationComponent.AgentNavSettings.AgentRadius + 0.5f;
				foreach (Vector3 testDirection in TacticalMap.OrthogonalGridDirections)
				{
					if (!this.TacticalActor.TacticalLevel.Map.Bounds.Contains(this.TacticalActor.Pos + testDirection * testDistance))
					{
						forwardDirection = -testDirection;
						foundBoundary = true;
						break;
					}
				}
				if (!foundBoundary)
				{
					yield break;
				}
				this.TacticalActor.transform.forward = forwardDirection;
			}
			AnimationClip actorAnimationClip = this.TacticalActor.ActorAnimActions.GetAnimAction<TacActorSimpleAbilityAnimActionDef>(this).Clip;
			AnimationClip defaultActionClip = this.TacticalActor.ActorAnimActions.TacActorAnimActionsDef.DefaultActionClip;
			this.TacticalActor.AnimatorOverrides[defaultActionClip] = actorAnimationClip;
			this.TacticalActor.AnimatorOverrides.ApplyOverrides();
			this.TacticalActor.Animator.Play("Action", 0);
			if (this.TacticalActor.IsRevealedToViewer)
			{
				if (this.EnterPlayAbilityDef.UseCinematicCamera)
				{
					CameraDirectorHint type = CameraDirectorHint.EnterPlay;
					TacCamDirectorParams param = new TacCamDirectorParams
					{
						Actor = this.TacticalActor,
						AbilityTarget = new TacticalAbilityTarget(this.TacticalActor, AttackType.Regular)
					};
					this.TacticalActor.CameraDirector.Hint(type, param);
				}
				yield return this.Timing.Call(this.WaitForActionAnimationEnd(), null);
				if (this.EnterPlayAbilityDef.UseCinematicCamera)
				{
					while (this.TacticalActor.CameraDirector.Busy)
					{
						yield return NextUpdate.NextFrame;
					}
					this.TacticalActor.CameraDirector.RemoveHint(CameraDirectorHint.EnterPlay);
				}
			}
			yield break;
		}
	}
}
