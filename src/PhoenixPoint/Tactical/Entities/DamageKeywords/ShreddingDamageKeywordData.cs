/*
 * Shredding keyword: it sets a target's armor damage to the keyword value, creating bare target
 * data when none exists yet. Its def gives the AI the same effect, capped at the target's armor.
 */
using Base;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
	public class ShreddingDamageKeywordData : DamageKeyword
	{
		public ShreddingDamageKeywordDataDef ShreddingDamageKeywordDataDef { get => this.Def<ShreddingDamageKeywordDataDef>(); }

		protected override bool ProcessKeywordDataInternal(ref DamageAccumulation.TargetData data)
		{
			if (data == null)
			{
				data = this.GenerateTargetData();
			}
			// Assigns rather than adds, so 3 over an existing 5 leaves 3.
			data.DamageResult.ArmorDamage = _value;
			return true;
		}

		protected override DamageAccumulation.TargetData GenerateTargetData()
		{
			return new DamageAccumulation.TargetData(_recv, _accum.Source, null, null);
		}
	}

	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(fileName = "ShreddingDamageKeywordDataDef", menuName = "Defs/DamageKeywords/ShreddingDamageKeyword")]
	public class ShreddingDamageKeywordDataDef : DamageKeywordDef
	{
		public override void ApplyAiEvaluationEffect(float keywordValue, float targetEffectiveArmor, ref DamageResult res)
		{
			// E.g. value 5 against armor 3 gives 3.
			res.ArmorDamage = UnityEngine.Mathf.Min(targetEffectiveArmor, keywordValue);
		}
	}
}
