/*
 * Damage type that delegates to its formula effect, which is expected to contain a voxel-spawning
 * effect def. It logs an error when no such def is found, but still applies any formula that is
 * present.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects.DamageTypes
{
    public class SpawnVoxelDamageTypeEffect : DamageTypeBaseEffect
    {
        public SpawnVoxelDamageTypeEffectDef SpawnVoxelDamageTypeEffectDef => this.Def<SpawnVoxelDamageTypeEffectDef>();

        private static DamagePredictor GetPredictor(EffectTarget target)
        {
            return target.GetParam<DamageEffect.Params>()?.Predictor;
        }

        protected override void OnApply(EffectTarget target)
        {
            base.OnApply(target);

            // Falls back to this effect as the source when none is set.
            object source = this.Source ?? this;

            if (DamagePayload.TryGetEffectDefOfType<SpawnTacticalVoxelEffectDef>(SpawnVoxelDamageTypeEffectDef.FormulaEffect) == null)
            {
                Debug.LogError(string.Format("No {0} formula found in {1}!", nameof(SpawnTacticalVoxelEffectDef), this));
            }

            if (this.SpawnVoxelDamageTypeEffectDef.FormulaEffect)
            {
                Apply(this.SpawnVoxelDamageTypeEffectDef.FormulaEffect, target, source);
            }
        }
    }
}
