/*
 * Def listing stats to change, each by ModificationValue times the stat's Max, so 0.25 adds a
 * quarter of the maximum.
 */
using System;
using UnityEngine;

namespace Base.Entities.Effects
{
	[CreateAssetMenu(fileName = "ModifyStatusStatRatioEffectDef", menuName = "Defs/Effects/ModifyStatusStatRatioEffect")]
	public class ModifyStatusStatRatioEffectDef : EffectDef
	{
		[Serializable]
		public class StatusStatRatioModification
		{
			public string StatName;

			public float ModificationValue;
		}

		public StatusStatRatioModification[] Modifications;
	}
}
