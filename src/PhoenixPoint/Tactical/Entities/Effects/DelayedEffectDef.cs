/*
 * Configures DelayedEffect: the effect to apply, the seconds to wait, and whether a bool false
 * target param skips the wait.
 */
using Base.Entities.Effects;
using UnityEngine;
namespace PhoenixPoint.Tactical.Entities.Effects
{
	[CreateAssetMenu(fileName = "DelayedEffectDef", menuName = "Defs/Effects/Delay Effect")]
	public class DelayedEffectDef : EffectDef
	{
		public EffectDef EffectDef;

		[Header("Delayed Effect")]
		public float SecondsDelay = 0.25f;

		[Tooltip("If enabled will check if a bool Param is featured in the effect target for delay: if Param = false, then there will be no delay.")]
		public bool CheckParam = true;
	}
}
