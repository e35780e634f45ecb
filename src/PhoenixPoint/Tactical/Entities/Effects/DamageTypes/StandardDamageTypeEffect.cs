/*
 * Runs a damage type's formula effect, then an optional additional effect and the payload's custom
 * effect, against one damage accumulation. The Amount produced by the formula is captured and
 * written back at the end, so the later effects can use a changed Amount while they run but do not
 * change the final value. For example, with a starting Amount of 10 and a formula result of 14, a
 * reset additional effect starts from 10 and the accumulation still ends at 14.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects.DamageTypes
{
    public class StandardDamageTypeEffect : DamageTypeBaseEffect
    {
        public StandardDamageTypeEffectDef StandardDamageTypeEffectDef => this.Def<StandardDamageTypeEffectDef>();

        /// <summary>
        /// Yields no targets, so this damage type is never split into per-target applications.
        /// </summary>
        public override IEnumerable<EffectTarget> GetSingleTargets(EffectTarget target)
        {
            yield break;
        }

        protected override void OnApply(EffectTarget target)
        {
            base.OnApply(target);
            DamageAccumulation damageAccum = target.GetParam<DamageEffect.Params>().DamageAccum;
            float oldAmount = damageAccum.Amount;
            // If there is no formula, this stays 0 and the accumulation's Amount ends at 0.
            float damage = 0;

            if (this.StandardDamageTypeEffectDef.FormulaEffect != null)
            {
                Apply(this.StandardDamageTypeEffectDef.FormulaEffect, target, this.Source ?? this);
                damage = damageAccum.Amount;
            }

            if (this.StandardDamageTypeEffectDef.AdditionalEffect != null)
            {
                // Restores the pre-formula Amount, so the additional effect starts from the
                // original damage rather than the formula's result.
                if (StandardDamageTypeEffectDef.ResetDamageAmountForAdditionalEffect)
                {
                    damageAccum.Amount = oldAmount;
                }
                Apply(this.StandardDamageTypeEffectDef.AdditionalEffect, target, this.Source ?? this);
            }

            if (_payload.CustomEffect != null)
            {
                if (StandardDamageTypeEffectDef.ResetDamageAmountForCustomEffect)
                {
                    damageAccum.Amount = oldAmount;
                }
                Apply(_payload.CustomEffect, target, this.Source ?? this);
            }

            // Discards any Amount changes made by the additional and custom effects.
            damageAccum.Amount = damage;
        }

        public override void ApplicationStart(EffectTarget target)
        {
            base.ApplicationStart(target);

            // Only logs an error when the payload has no damage effect def; application still
            // proceeds.
            if (_payload.TryGetDamageEffectDef() == null)
            {
                Debug.LogError(string.Format("No {0} formula found in {1}!", nameof(DamageEffectDef), this));
            }
        }
    }
}
