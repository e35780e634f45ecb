/*
 * Configures the status a status keyword applies, and the rules that limit it: whether health
 * damage is required, and whether repeats within one accumulation are blocked per actor or per
 * bodypart.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Serialization.General;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [CreateAssetMenu(fileName = "AddStatusDamageKeywordDataDef", menuName = "Defs/DamageKeywords/AddStatusDamageKeyword")]
    public class AddStatusDamageKeywordDataDef : DamageKeywordDef
    {
        [Header("Status Keyword Data")]
        public StatusDef StatusDef;
        /// <summary>
        /// The runtime keyword enforces this only while the receiver's health is above zero; the AI
        /// estimate checks it against predicted HealthDamage.
        /// </summary>
        public bool ApplyOnlyOnHealthDamage = true;

        /// <summary>
        /// Assets serialized with the field name SingleApplication still load into this field.
        /// </summary>
        [FormerlySerializedAs("SingleApplication")]
        [Tooltip("If enabled status will be applied only once on an actor for repeated targets in accumulation (ex. Poison grenade)")]
        public bool SingleApplicationPerActor = true;

        [Tooltip("If enabled status will be applied only once on a bodypart for repeated targets in accumulation (ex. Acid splash)")]
        public bool SingleApplicationPerBodypart = true;


        /// <summary>
        /// The AI estimate adds the status with the unrounded keyword value when health damage is
        /// positive or not required; armor is ignored.
        /// </summary>
        public override void ApplyAiEvaluationEffect(float keywordValue, float targetEffectiveArmor, ref DamageResult res)
        {
            if (!ApplyOnlyOnHealthDamage || res.HealthDamage > 0)
            {
                res.AddStatusApplication(StatusDef, keywordValue);
            }
        }
    }
}
