/*
 * Copies the def's distance-attenuation flag onto the damage accumulation when processed; it
 * always succeeds and leaves target data untouched.
 */
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
    public class AttenuatingDamageKeywordData : DamageKeyword
    {
        public AttenuatingDamageKeywordDataDef AttenuatingDamageKeywordDataDef => this.Def<AttenuatingDamageKeywordDataDef>();

        protected override bool ProcessKeywordDataInternal(ref DamageAccumulation.TargetData data)
        {
            this._accum.Attenuating = AttenuatingDamageKeywordDataDef.AttenuatesWithDistance;
            return true;
        }
    }
}
