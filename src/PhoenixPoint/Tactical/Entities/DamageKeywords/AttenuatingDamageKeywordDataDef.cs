/*
 * Def for the attenuating keyword; its empty AI evaluation leaves the predicted damage result
 * unchanged, so attenuation does not affect AI estimates.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [CreateAssetMenu(fileName = "AttenuatingDamageKeywordDataDef", menuName = "Defs/DamageKeywords/AttenuatingDamageKeyword")]
    public class AttenuatingDamageKeywordDataDef : DamageKeywordDef
    {
        public override void ApplyAiEvaluationEffect(float keywordValue, float targetEffectiveArmor, ref DamageResult res)
        {

        }
    }
}
