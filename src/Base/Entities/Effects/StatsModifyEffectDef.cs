/*
 * Def listing the stat modifications that StatsModifyEffect adds to the target's StatusComponent.
 */
using System.Collections.Generic;
using Base.Entities.Statuses;
using UnityEngine;

namespace Base.Entities.Effects
{
	[CreateAssetMenu(fileName = "StatsModifyEffectDef", menuName = "Defs/Effects/StatsModifyEffect")]
	public class StatsModifyEffectDef : EffectDef
	{
		public List<StatModification> StatModifications;
	}
}
