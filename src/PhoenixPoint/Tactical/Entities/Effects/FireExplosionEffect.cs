/*
 * Turns the affected voxels into fire voxels and damages tactical actors whose perception bounds
 * overlap them. A simulation changes no voxels and checks overlap with every affected voxel. A
 * real application first sets the voxels on fire and updates the matrix, then counts only fire
 * voxels. The damage value comes from the source's damage payload or, without one, from the def.
 */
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


		protected override void OnApply(EffectTarget target)
		{
			IEnumerable<TacticalVoxel> affectedVoxels = this.GetAffectedVoxels(target);
			if (!affectedVoxels.Any())
			{
				return;
			}
			TacticalVoxelMatrix voxelMatrix = GameUtl.CurrentLevel().GetComponent<TacticalVoxelMatrix>();
			bool isSimulation = this.IsSimulation(target);
			if (isSimulation)
			{
				this.ApplyFireDamageToAffectedActors(target, voxelMatrix, affectedVoxels, isSimulation);
				return;
			}
			float fireDamageValue = this.GetFireDamageValue(voxelMatrix);
			foreach (TacticalVoxel affectedVoxel in affectedVoxels)
			{
				affectedVoxel.SetVoxelType(TacticalVoxelType.Fire, this.FireExplosionEffectDef.SpawnDelay, fireDamageValue);
			}
			voxelMatrix.UpdateVoxelMatrix();
			this.ApplyFireDamageToAffectedActors(target, voxelMatrix, affectedVoxels, isSimulation);
		}

		private void ApplyFireDamageToAffectedActors(EffectTarget target, TacticalVoxelMatrix voxelMatrix, IEnumerable<TacticalVoxel> affectedVoxels, bool isSimulation)
		{
			float fireDamageValue = this.GetFireDamageValue(voxelMatrix);
			List<TacticalActor> actors = voxelMatrix.TacticalLevel.Map.GetActors<TacticalActor>().ToList();
			foreach (TacticalActor actor in actors)
			{
				if (!(actor.TacticalPerceptionBase == null))
				{
					// Overlap is the voxels inside the actor's perception bounds intersected with
					// the affected ones; actors without a perception component are skipped.
					IEnumerable<TacticalVoxel> actorVoxels = voxelMatrix.GetVoxels(actor.TacticalPerceptionBase.GetBounds()).Intersect(affectedVoxels);
					if (!isSimulation)
					{
						actorVoxels = from v in actorVoxels
									 where v.GetVoxelType() == TacticalVoxelType.Fire
									 select v;
					}
					if (actorVoxels.Any())
					{
						float damageOverTimeStatusResistance = actor.GetDamageOverTimeStatusResistance(voxelMatrix.VoxelMatrixData.FireStatusDef);
						// Resistance is scaled by the fire multiplier and the result floored at 0:
						// damage 10, resistance 2 and multiplier 1.5 give 10 - 3 = 7.
						float amount = Mathf.Max(0f, fireDamageValue - damageOverTimeStatusResistance * voxelMatrix.VoxelMatrixData.FireDamageMultiplier);
						// The computed amount is passed only in simulation; a real application
						// passes 0.
						FireVoxelManager.ApplyFireDamageToActor(actor, actorVoxels, base.Source, isSimulation ? amount : 0f, GetPredictor(target));
					}
				}
			}
		}

		private float GetFireDamageValue(TacticalVoxelMatrix voxelMatrix)
		{
			DamagePayload damagePayload = this.GetDamagePayload();
			if (damagePayload == null)
			{
				return this.FireExplosionEffectDef.DamageEffectDef.MaximumDamage;
			}
			// Uses the first payload keyword whose damage type matches the def's, else the
			// payload's DamageValue, times FireDamageMultiplier; a keyword value of 8 and
			// multiplier 1.5 give 12. Without a payload, the def's MaximumDamage is returned
			// unscaled.
			return (damagePayload.DamageKeywords.FirstOrDefault((DamageKeywordPair d) => d.DamageKeywordDef.DamageTypeDef == this.FireExplosionEffectDef.DamageEffectDef.DamageTypeDef)?.GenerateDamageValue() ?? damagePayload.DamageValue) * voxelMatrix.VoxelMatrixData.FireDamageMultiplier;
		}
	}
}
