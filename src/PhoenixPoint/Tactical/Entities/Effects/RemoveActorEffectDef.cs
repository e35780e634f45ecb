/*
 * Seconds the tactical view waits after the actor is removed; zero or less skips the wait.
 */
using Base.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	[CreateAssetMenu(fileName = "RemoveActorEffectDef", menuName = "Defs/Effects/RemoveActorEffect")]
	public class RemoveActorEffectDef : EffectDef
	{
		public float ViewLockTimeSeconds;
	}
}
