/*
 * Ends a mind control that this unit holds over another actor. The target filter passes only
 * actors with a MindControlStatus whose source resolves to this unit, and the ability is shown
 * only while such a target exists. On activation, the coroutine plays the animation, resolves the
 * target actor, removes the first matching status and waits for the animation to end.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Levels;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class ReleaseControlAbility : TacticalAbility
	{
		public ReleaseControlAbilityDef ReleaseControlAbilityDef
		{
			get { return this.Def<ReleaseControlAbilityDef>(); }
		}

		public override bool HasValidTargets
		{
			get { return GetTargets().Any(); }
		}

		public override bool ShouldDisplay
		{
			get { return this.HasValidTargets; }
		}

		public override void Activate(object parameter = null)
		{
			base.Activate(parameter);
			PlayAction(ReleaseControlCrt, parameter);
		}

		private IEnumerator<NextUpdate> ReleaseControlCrt(PlayingAction action)
		{
			TacticalAbilityTarget abilityTarget = (TacticalAbilityTarget)action.Param;
			yield return Timing.Call(DoActionAnimation(true), null);
			// If the target holds no actor, it uses the actor found within 1.2 of the target's
			// working position.
			TacticalActorBase targetActor =
				abilityTarget.GetTargetActor()
				?? this.TacticalActorBase.Map.GetTacActorAt(abilityTarget.GetWorkingPosition(), 1.2f);
			MindControlStatus mindControlStatus =
				targetActor.Status.Statuses.FirstOrDefault(s => s is MindControlStatus &&
				TacUtil.GetSourceTacticalActorBase(s.Source) == this.TacticalActorBase) as MindControlStatus;
			targetActor.Status.UnapplyStatus(mindControlStatus);
			yield return Timing.Call(WaitForActionAnimationEnd(), null);
			yield break;
		}

		protected override bool TargetFilterPredicate(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition, TacticalActorBase targetActor, Vector3 targetPosition)
		{
			// Actors without a status component are rejected before the base filter runs.
			if (targetActor.Status == null)
			{
				return false;
			}
			if (!base.TargetFilterPredicate(targetData, sourceActor, sourcePosition, targetActor, targetPosition))
			{
				return false;
			}
			return targetActor.Status.Statuses.Any(s => s is MindControlStatus &&
				TacUtil.GetSourceTacticalActorBase(s.Source) == this.TacticalActorBase);
		}
	}
}
