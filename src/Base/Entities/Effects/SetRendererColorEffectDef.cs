/*
 * Def holding the colour to fade toward and the fade length in seconds.
 */
using UnityEngine;

namespace Base.Entities.Effects
{
	[CreateAssetMenu(fileName = "SetRendererColorEffectDef", menuName = "Defs/Effects/SetRendererColorEffect")]
	public class SetRendererColorEffectDef : EffectDef
	{
		public Color SetColor;

		public float OverSeconds = 2f;
	}
}
