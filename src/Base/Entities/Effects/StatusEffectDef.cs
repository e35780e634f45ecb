/*
 * Def naming the status that StatusEffect applies.
 */
using Base.Entities.Statuses;
using UnityEngine;

namespace Base.Entities.Effects
{
	[CreateAssetMenu(fileName = "StatusEffectDef", menuName = "Defs/Effects/StatusEffect")]
	public class StatusEffectDef : EffectDef
	{
		public StatusDef StatusDef;
	}
}
