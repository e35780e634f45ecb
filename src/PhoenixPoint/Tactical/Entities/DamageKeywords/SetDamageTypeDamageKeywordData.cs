/*
 * Switches the damage type used by the accumulation to the def's DamageTypeDef, without generating
 * target data. The AI evaluation mirrors this by setting that type on its damage result.
 */
using Base;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
	public class SetDamageTypeDamageKeywordData : DamageKeyword
	{
		public SetDamageTypeDamageKeywordDataDef SetDamageTypeDamageKeywordDataDef { get => this.Def<SetDamageTypeDamageKeywordDataDef>(); }

		protected override bool ProcessKeywordDataInternal(ref DamageAccumulation.TargetData data)
		{
			// This overwrites the accumulation's type, so anything reading it afterwards sees this
			// def's type.
			_accum.DamageTypeDef = SetDamageTypeDamageKeywordDataDef.DamageTypeDef;
			return true;
		}
	}

	[CreateAssetMenu(fileName = "SetDamageTypeDamageKeywordDataDef", menuName = "Defs/DamageKeywords/SetDamageTypeDamageKeyword")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class SetDamageTypeDamageKeywordDataDef : DamageKeywordDef
	{
		public override void ApplyAiEvaluationEffect(float keywordValue, float targetEffectiveArmor, ref DamageResult res)
		{
			res.DamageTypeDef = DamageTypeDef;
		}
	}
}
