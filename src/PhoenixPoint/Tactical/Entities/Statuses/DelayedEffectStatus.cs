/*
 * Applies a configured effect to the actor when a timed status ends, so the effect lands on expiry
 * rather than on application. DelayedEffectStatus reads the effect and the notification flag from
 * its DelayedEffectStatusDef.
 */
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class DelayedEffectStatus : TacStatus
	{
		public DelayedEffectStatusDef DelayedEffectStatusDef => DefineableExtensions.Def<DelayedEffectStatusDef>(this);

		public override void OnUnapply()
		{
			base.OnUnapply();
			// The effect fires only when IsElapsedInTurns holds and the actor is not immune; any
			// other removal applies nothing.
			if (IsElapsedInTurns && !ActorIsImmune(TacticalActorBase))
			{
				EffectTarget toTarget = TacUtil.GetActorEffectTarget(TacticalActorBase);
				Effect.Apply(Repo, DelayedEffectStatusDef.EffectDef, toTarget, Source ?? ((object)this));
				if (DelayedEffectStatusDef.ShowNotificationOnUnApply)
				{
					TacticalActorBase.TacticalActorViewBase.ShowNotification("Status", this);
				}
			}
		}
	}
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "DelayedEffectStatusDef", menuName = "Defs/Statuses/DelayedEffectStatus")]
	public class DelayedEffectStatusDef : TacStatusDef
	{
		[Header("Gameplay")]
		public EffectDef EffectDef;

		public bool ShowNotificationOnUnApply;
	}
}
