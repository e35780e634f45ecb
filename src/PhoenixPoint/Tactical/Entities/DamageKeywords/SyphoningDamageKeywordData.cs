/*
 * Syphon keyword. After standard keyword processing, a live hit on an organic actor heals the
 * attacking actor and shows a heal notification. The heal is either the health damage dealt or the
 * keyword value, and a hit with zero health damage fails the keyword.
 */
using Base;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Serialization.General;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
	public class SyphoningDamageKeywordData : DamageKeyword
	{
		public SyphoningDamageKeywordDataDef SyphoningDamageKeywordDataDef { get => this.Def<SyphoningDamageKeywordDataDef>(); }

		protected override bool ProcessKeywordDataInternal(ref DamageAccumulation.TargetData data)
		{
			if (!base.ProcessKeywordDataInternal(ref data))
			{
				return false;
			}
			// Predictions, trackers, receivers without an actor and non-organic actors skip
			// healing but still count as success.
			if (_predictor != null || this._recv.IsTracker() || data.Target.GetActor() == null || !data.Target.GetActor().IsOrganic)
			{
				return true;
			}
			// When the target's health reads zero, the amount applied is used instead of the
			// recorded health damage.
			float healthDamage = Base.Utils.Maths.Utl.IsZero((float)data.Target.GetHealth(), 1e-05f) ? data.AmountApplied : data.DamageResult.HealthDamage;
			if (Base.Utils.Maths.Utl.IsZero(healthDamage, 1e-05f))
			{
				this.SetResult(DamageKeywordResultCodes.NoHealthDamage);
				return false;
			}
			// E.g. 8 health damage heals 8 with the flag on; with it off, the keyword value is
			// healed instead.
			float healAmount = this.SyphoningDamageKeywordDataDef.SyphonBasedOnHealthDamageDealt ? healthDamage : this._value;
			this._accum.SourceActor.Health.Add(healAmount);
			this._accum.SourceActor.TacticalActorViewBase.ShowNotification("Heal", this, healAmount);
			return true;
		}
	}

	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(fileName = "SyphoningDamageKeywordDataDef", menuName = "Defs/DamageKeywords/SyphoningDamageKeywordData")]
	public class SyphoningDamageKeywordDataDef : DamageKeywordDef
	{
		[Tooltip("If enabled the damage dealt to the enemy will be used as the healing value for the damage dealer")]
		public bool SyphonBasedOnHealthDamageDealt = true;
	}
}
