/*
 * Configures which stat a stat-modification keyword lowers, and builds the negative Add
 * modification used both in real accumulations and in AI damage scoring.
 */
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [CreateAssetMenu(fileName = "AddStatModificationDamageKeywordDataDef", menuName = "Defs/DamageKeywords/StatModificationDamageKeyword")]
    public class AddStatModificationDamageKeywordDataDef : DamageKeywordDef
    {
        [Header("Stat Modification Keyword Data")]
        [Tooltip("Stat to be modified.")]
        public StatModificationTarget TargetStat;

        /// <summary>
        /// Negates the value, so positive keyword values reduce the stat: 2.5 gives an Add of -2.5,
        /// as both the value and the application value.
        /// </summary>
        public StatModification GetStatModification(float value, object source)
        {
            return new StatModification(StatModificationType.Add, TargetStat.ToString(), -value, source, applicationValue: -value);
        }

        /// <summary>
        /// The AI estimate adds the same modification with a null source; the armor argument plays
        /// no part.
        /// </summary>
        public override void ApplyAiEvaluationEffect(float keywordValue, float targetEffectiveArmor, ref DamageResult res)
        {
            res.AddStatModification(GetStatModification(keywordValue, null));
        }
    }
}
