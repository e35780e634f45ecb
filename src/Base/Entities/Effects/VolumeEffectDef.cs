/*
 * Def for a sphere-shaped area effect: the layers to hit, an optional object to spawn, and the
 * default radius.
 */
using UnityEngine;

namespace Base.Entities.Effects
{
	[CreateAssetMenu(fileName = "VolumeEffectDef", menuName = "Defs/Effects/VolumeEffect")]
	public class VolumeEffectDef : MultiTargetEffectDef
	{
		public LayerMask LayerMask;

		public GameObject ObjectToSpawn;

		[Tooltip("Will be overriden if effect is called with EffectTarget.DamageParams.AreaRadius > 0")]
		public float Radius = 1f;
	}
}
