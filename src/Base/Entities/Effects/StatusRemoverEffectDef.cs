/*
 * Def naming the statuses that StatusRemoverEffect strips from a target.
 */
using UnityEngine;

namespace Base.Entities.Effects
{
	[CreateAssetMenu(fileName = "StatusRemoverEffectDef", menuName = "Defs/Effects/StatusRemoverEffectDef")]
	public class StatusRemoverEffectDef : EffectDef
	{
		public string StatusToRemove;
	}
}
