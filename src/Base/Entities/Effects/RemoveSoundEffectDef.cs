/*
 * Def with no settings, read by RemoveSoundEffect, which needs no parameters.
 */
using UnityEngine;

namespace Base.Entities.Effects
{
	[CreateAssetMenu(fileName = "RemoveSoundEffectDef", menuName = "Defs/Effects/RemoveSoundEffect")]
	public class RemoveSoundEffectDef : EffectDef
	{
	}
}
