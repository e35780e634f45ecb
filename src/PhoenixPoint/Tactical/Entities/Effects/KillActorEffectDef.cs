/*
 * Data for the kill effect: the tags added to the killed actor and the view wait in seconds, which
 * is skipped when it is zero or less.
 */
using Base.Entities.Effects;
using PhoenixPoint.Common.Entities.GameTags;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	[CreateAssetMenu(fileName = "KillActorEffectDef", menuName = "Defs/Effects/KillActorEffect")]
	public class KillActorEffectDef : EffectDef
	{
		public List<GameTagDef> AddTags;
		public float ViewLockTimeSeconds;
	}
}
