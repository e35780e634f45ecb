/*
 * Shows the def's notification on the target's tactical actor view, and does nothing when the
 * target has no tactical actor.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Utils.Maths;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class NotificationEffect : Effect
	{
		public NotificationEffectDef NotificationEffectDef
		{
			get { return (NotificationEffectDef) BaseDef; }
		}

		protected override void OnApply(EffectTarget target)
		{
			string notificationId = NotificationEffectDef.NotificationId;
			// A zero argument, within 1e-05, becomes null and is treated as no argument.
			float? notificationArgument = !Utl.IsZero(NotificationEffectDef.NotificationArgument, 1e-05f)
			                              ? NotificationEffectDef.NotificationArgument
			                              : (float?) null;

			var actor = target.GameObject.transform.GetActorFromTransform<TacticalActor>();
			actor?.TacticalActorView.ShowNotification(notificationId, notificationArgument);
		}
	}
}
