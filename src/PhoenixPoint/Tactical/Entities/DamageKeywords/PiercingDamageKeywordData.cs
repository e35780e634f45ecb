/*
 * Piercing keyword: it writes its value into the accumulation's ArmorPiercing instead of producing
 * target data. Its def adds nothing to AI damage evaluation.
 */
using Base;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
	public class PiercingDamageKeywordData : DamageKeyword
	{
		public PiercingDamageKeywordDataDef PiercingDamageKeywordDataDef { get => this.Def<PiercingDamageKeywordDataDef>(); }

		protected override bool ProcessKeywordDataInternal(ref DamageAccumulation.TargetData data)
		{
			// Base processing is skipped, so no target data is generated or merged and a null data
			// stays null.
			_accum.ArmorPiercing = this._value;
			return true;
		}
	}

	[CreateAssetMenu(fileName = "PiercingDamageKeywordDataDef", menuName = "Defs/DamageKeywords/PiercingDamageKeyword")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class PiercingDamageKeywordDataDef : DamageKeywordDef
	{
		public override void ApplyAiEvaluationEffect(float keywordValue, float targetEffectiveArmor, ref DamageResult res)
		{
		}
	}
}
