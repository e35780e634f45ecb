/*
 * Supplies the fallback damage effect, camera shake and impact force (4000 unless set) for
 * ExplosionEffect.
 */
using Base.Entities.Effects;
using UnityEngine;
namespace PhoenixPoint.Tactical.Entities.Effects
{
	[CreateAssetMenu(fileName = "ExlposionEffectDef", menuName = "Defs/Effects/ExplosionEffect")]
	public class ExplosionEffectDef : VolumeEffectDef
	{
		public DamageEffectDef DamageEffect;

		public GameObject CameraShake;

		public float ImpactForce = 4000f;
	}
}
