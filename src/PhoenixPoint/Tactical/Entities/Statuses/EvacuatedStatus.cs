/*
 * Takes an evacuated actor out of play: it hides the actor's view, stops its animator, cancels its
 * actions and makes every faction forget it. On a first apply this happens at once. On a re-apply,
 * a coroutine waits until the actor's UI element exists and then hides the actor.
 */
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Levels;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class EvacuatedStatus : TacStatus
	{
		public override void OnApply(StatusComponent statusComponent)
		{
			bool isAlreadyApplied = Applied;
			base.OnApply(statusComponent);
			if (isAlreadyApplied)
			{
				TacticalActor.Timing.Start(HideActorCrt());
				return;
			}
			HideActor();
		}

		/// <summary>
		/// Polls once per frame; if UIActorElement never appears, the coroutine never finishes and
		/// the actor is never hidden.
		/// </summary>
		private IEnumerator<NextUpdate> HideActorCrt()
		{
			while (TacticalActor.TacticalActorView.UIActorElement == null)
			{
				yield return NextUpdate.NextFrame;
			}
			HideActor();
		}

		private void HideActor()
		{
			TacticalActor.TacticalActorView.RequestForceHidden();
			TacticalActor.Animator.enabled = false;
			TacticalActor.ActionComponent.CancelAllActions();
			TacticalFactionVision.ForgetForAll(TacticalActor);
		}
	}

	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "EvacuatedStatusDef", menuName = "Defs/Statuses/EvacuatedStatus")]
	[DontCreateDefaultDefInstance]
	public class EvacuatedStatusDef : TacStatusDef
	{
	}
}
