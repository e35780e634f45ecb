/*
 * Def for SlashCheckEffect; it holds no settings of its own.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	[CreateAssetMenu(fileName = "SlashCheckEffectDef", menuName = "Defs/Effects/SlashCheckEffect")]
	public class SlashCheckEffectDef : EffectDef
	{
	}
}
