/*
 * Its DamageEffectDef gives the damage type matched against payload keywords and the MaximumDamage
 * used when no payload exists.
 */
using Base.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels.Mist;
using UnityEngine;
namespace PhoenixPoint.Tactical.Entities.Effects
{
	[CreateAssetMenu(fileName = "FireExplosionEffectDef", menuName = "Defs/Effects/FireExplosionEffectDef")]
	public class FireExplosionEffectDef : SpawnTacticalVoxelEffectDef
	{
		public DamageEffectDef DamageEffectDef;
	}
}
