using Base.Core;
using Base.Entities.Effects;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Levels.Mist;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class FireExplosionEffect : SpawnTacticalVoxelEffect
	{
		public FireExplosionEffectDef FireExplosionEffectDef => (FireExplosionEffectDef)(object)this.BaseDef;


		/// <summary>
		/// With no affected voxels, neither fire nor damage is applied.
		/// </summary>
		protected override void OnApply(EffectTarget target)
		{
			IEnumerable<TacticalVoxel> affectedVoxels = this.GetAffectedVoxels(target);
			if (!affectedVoxels.Any())
			{
				return;
			}
			TacticalVoxelMatrix component = GameUtl.CurrentLevel().GetComponent<TacticalVoxelMatrix>();
			bool flag = this.IsSimulation(target);
			// Previews change no voxels; every overlapping affected voxel counts as burning.
			if (flag)
			{
				this.ApplyFireDamageToAffectedActors(target, component, affectedVoxels, flag);
				return;
			}
			float fireDamageValue = this.GetFireDamageValue(component);
			foreach (TacticalVoxel affectedVoxel in affectedVoxels)
			{
				affectedVoxel.SetVoxelType(TacticalVoxelType.Fire, this.FireExplosionEffectDef.SpawnDelay, fireDamageValue);
			}
			// The matrix is updated before damage so fire voxels are visible to the filter below.
			component.UpdateVoxelMatrix();
			this.ApplyFireDamageToAffectedActors(target, component, affectedVoxels, flag);
		}

		private void ApplyFireDamageToAffectedActors(EffectTarget target, TacticalVoxelMatrix voxelMatrix, IEnumerable<TacticalVoxel> affectedVoxels, bool isSimulation)
		{
			float fireDamageValue = this.GetFireDamageValue(voxelMatrix);
			List<TacticalActor> list = voxelMatrix.TacticalLevel.Map.GetActors<TacticalActor>().ToList();
			foreach (TacticalActor item in list)
			{
				if (!(item.TacticalPerceptionBase == null))
				{
					IEnumerable<TacticalVoxel> enumerable = voxelMatrix.GetVoxels(item.TacticalPerceptionBase.GetBounds()).Intersect(affectedVoxels);
					if (!isSimulation)
					{
						// For real application only voxels that actually became fire count.
						enumerable = from v in enumerable
									 where v.GetVoxelType() == TacticalVoxelType.Fire
									 select v;
					}
					if (enumerable.Any())
					{
						float damageOverTimeStatusResistance = item.GetDamageOverTimeStatusResistance(voxelMatrix.VoxelMatrixData.FireStatusDef);
						// Resistance, scaled by the fire multiplier, is subtracted and clamped at
						// zero; e.g. 20 damage, resistance 5, multiplier 2 gives 10.
						float amount = Mathf.Max(0f, fireDamageValue - damageOverTimeStatusResistance * voxelMatrix.VoxelMatrixData.FireDamageMultiplier);
						// The computed amount is passed only in previews; real damage passes 0.
						FireVoxelManager.ApplyFireDamageToActor(item, enumerable, base.Source, isSimulation ? amount : 0f, GetPredictor(target));
					}
				}
			}
		}

		private float GetFireDamageValue(TacticalVoxelMatrix voxelMatrix)
		{
			DamagePayload damagePayload = this.GetDamagePayload();
			if (damagePayload == null)
			{
				// Without a payload the def's maximum is used with no fire multiplier.
				return this.FireExplosionEffectDef.DamageEffectDef.MaximumDamage;
			}
			// Uses the payload keyword matching the def's damage type, else the payload's base
			// damage, then scales by the fire multiplier.
			return (damagePayload.DamageKeywords.FirstOrDefault((DamageKeywordPair d) => d.DamageKeywordDef.DamageTypeDef == this.FireExplosionEffectDef.DamageEffectDef.DamageTypeDef)?.GenerateDamageValue() ?? damagePayload.DamageValue) * voxelMatrix.VoxelMatrixData.FireDamageMultiplier;
		}
	}
}
