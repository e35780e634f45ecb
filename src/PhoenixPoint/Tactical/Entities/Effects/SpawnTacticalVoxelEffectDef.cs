/*
 * Settings for SpawnTacticalVoxelEffect.
 */
using Base.Defs;
using Base.Entities.Effects;
using PhoenixPoint.Tactical.Levels.Mist;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
    [CreateAssetMenu(fileName = "SpawnTacticalVoxelEffectDef", menuName = "Defs/Effects/SpawnTacticalVoxelEffectDef")]
    [DontCreateDefaultDefInstance]
    [DefTarget(typeof(SpawnTacticalVoxelEffect))]
    public class SpawnTacticalVoxelEffectDef : EffectDef
    {
		/// <summary>
		/// The voxel type written into each affected voxel; Mist changes the selection rules.
		/// </summary>
		public TacticalVoxelType TacticalVoxelType;

		/// <summary>
		/// Sphere radius, used unless the damage parameters give a positive AreaRadius.
		/// </summary>
		public float Radius;

		/// <summary>
		/// Delay passed to each voxel's type change.
		/// </summary>
		public float SpawnDelay;
	}
}
