/*
 * Keyword that strips all of a target's armor on a lethal hit. With no prior target data it only
 * creates a bare entry. Otherwise, if the target is a tracker or item slot whose health is at most
 * the recorded health damage, armor damage is set to its full current armor.
 */
using Base;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
	public class RemoveArmourDamageKeywordData : DamageKeyword
	{
		public RemoveArmourDamageKeywordDataDef RemoveArmourDamageKeywordDataDef { get => this.Def<RemoveArmourDamageKeywordDataDef>(); }

		protected override bool ProcessKeywordDataInternal(ref DamageAccumulation.TargetData data)
		{
			if (data == null)
			{
				data = this.GenerateTargetData();
				return true;
			}
			DamageTracker damageTracker = data.Target as DamageTracker;
			ItemSlot itemSlot = data.Target as ItemSlot;
			// E.g. health 6 with 6 health damage counts as lethal, so armor 4 becomes 4 armor
			// damage.
			if (damageTracker != null && (float)damageTracker.GetHealth() <= data.DamageResult.HealthDamage)
			{
				data.DamageResult.ArmorDamage = (float)damageTracker.GetArmor();
			}
			if (itemSlot != null && (float)itemSlot.GetHealth() <= data.DamageResult.HealthDamage)
			{
				data.DamageResult.ArmorDamage = (float)itemSlot.GetArmor();
			}
			return true;
		}

		/// <summary>
		/// Only the receiver and source are filled in, so no standard damage is computed for this
		/// keyword.
		/// </summary>
		protected override DamageAccumulation.TargetData GenerateTargetData()
		{
			return new DamageAccumulation.TargetData(_recv, _accum.Source, null, null);
		}
	}

	[CreateAssetMenu(fileName = "RemoveArmourDamageKeywordDataDef", menuName = "Defs/DamageKeywords/RemoveArmourDamageKeyword")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class RemoveArmourDamageKeywordDataDef : DamageKeywordDef
	{
		public override void ApplyAiEvaluationEffect(float keywordValue, float targetEffectiveArmor, ref DamageResult res)
		{
		}
	}
}
