/*
 * Holds the id of the notification to show and an optional numeric argument, where zero means
 * none.
 */
using Base.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	[CreateAssetMenu(fileName = "NotificationEffectDef", menuName = "Defs/Effects/NotificationEffect")]
	public class NotificationEffectDef : EffectDef
	{
		public string NotificationId;
		public float NotificationArgument;
	}
}
