/*
 * Def for a group of effects applied together to one target; the flag chooses whether conditions
 * are filtered up front.
 */
using UnityEngine;

namespace Base.Entities.Effects
{
	[CreateAssetMenu(fileName = "MultiEffectDef", menuName = "Defs/Effects/MultiEffect")]
	public class MultiEffectDef : EffectDef
	{
		[Tooltip("If enabled only the effects which meet their application conditions will be batched together for application instead of each effect evaluating its condition sequentially")]
		public bool PreconsiderApplicationConditions;

		public EffectDef[] EffectDefs;
	}
}
