/*
 * Stun keyword built on the add-status keyword. Its condition check rejects targets already marked
 * as resisted and can require an attack from behind. It then compares an adjusted stun value
 * against a fraction of a chosen stat. Passing live hits add the stun value to the receiver's data
 * for notification, and resisted live hits mark that data with negative infinity.
 */
using Base.Defs;
using Base.Serialization.General;
using Base.Entities.Statuses;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using UnityEngine;
using Base;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
	public class StunDamageKeywordData : AddStatusDamageKeywordData
	{
		public StunDamageKeywordDataDef StunDamageKeywordDataDef { get => this.Def<StunDamageKeywordDataDef>(); }

		protected override bool ConditionsMet(DamageAccumulation.TargetData data)
		{
			// Negative infinity is the marker written by SetStatusResistedData, so a target that
			// already resisted is not processed again.
			if (data != null && float.IsNegativeInfinity(data.DamageResult.StunValue))
			{
				this.SetResult(DamageKeywordResultCodes.StatusAlreadyProcessed);
				return false;
			}
			if (!base.ConditionsMet(data))
			{
				return false;
			}
			TacticalActorBase actor = _recv.GetActor();
			if (StunDamageKeywordDataDef.BackstabRequired)
			{
				Vector3 forwardVector = actor.transform.TransformDirection(Vector3.forward);
				TacticalActorBase actorSource = TacUtil.GetSourceTacticalActorBase(_accum.Source);
				Vector3 directionBetweenSourceAndReceiver = (actorSource.Pos - actor.Pos).normalized;
				// This takes the dot product of the target's facing with the direction toward the
				// source. Above 0.01 means the source is in front. A source directly behind gives
				// -1 and one at the side gives 0, and both pass.
				if (Base.Utils.Maths.Utl.GreaterThan(Vector3.Dot(forwardVector, directionBetweenSourceAndReceiver), 0f, 0.01f))
				{
					this.SetResult($"{actorSource} is not behind {actor}");
					this.StatusResult = DamageKeywordResultCodes.StatusResisted;
					return false;
				}
			}
			BaseStat targetStat = actor.Status.GetStat(this.StunDamageKeywordDataDef.TargetStat.ToString());
			if (targetStat == null)
			{
				this.SetResult($"{StunDamageKeywordDataDef.TargetStat} not found for {actor}");
				return false;
			}
			float stat = (float)targetStat.Value;
			// With CheckAgainstMaxBound, a StatusStat is compared by its maximum instead of its
			// current value.
			if (StunDamageKeywordDataDef.CheckAgainstMaxBound && targetStat is StatusStat maxStat)
			{
				stat = (float)maxStat.Max;
			}
			// For current health, damage already recorded in this hit is subtracted, so the check
			// uses the health left after the hit.
			if (data != null && this.StunDamageKeywordDataDef.TargetStat == StatModificationTarget.Health && !this.StunDamageKeywordDataDef.CheckAgainstMaxBound)
			{
				stat -= data.DamageResult.HealthDamage;
			}
			// _value is rebuilt here and kept for later steps. It is the optional initial
			// accumulation amount, times ValueMultiplier, minus non-negative armor when
			// LoweredByArmour is set.
			if (this.StunDamageKeywordDataDef.UseAccumulationInitialValue)
			{
				this._value = this._accum.InitialAmount;
			}
			this._value *= this.StunDamageKeywordDataDef.ValueMultiplier;
			if (this.StunDamageKeywordDataDef.LoweredByArmour)
			{
				StatusStat armor = this._recv.GetArmor();
				this._value -= Mathf.Max(armor != null ? (float)armor : 0f, 0f);
			}
			// Resists when the value falls short of stat times threshold. E.g. health 20 with 8
			// damage leaves 12, and a 0.5 threshold gives 6. A value of 10 minus armor 3 is 7, so
			// the stun applies.
			if (Base.Utils.Maths.Utl.LesserThan(this._value, stat * this.StunDamageKeywordDataDef.StatValueThreshold, 1e-05f))
			{
				this.SetResult($"{targetStat.Name} of {targetStat.Owner} is over the application threshold. " + 
					$"Stun Value: {this._value}, Stat Threshold: {(float)targetStat.Value * this.StunDamageKeywordDataDef.StatValueThreshold}");
				this.StatusResult = DamageKeywordResultCodes.StatusResisted;
				return false;
			}
			return true;
		}

		protected override bool ProcessKeywordDataInternal(ref DamageAccumulation.TargetData data)
		{
			if (!base.ProcessKeywordDataInternal(ref data))
			{
				// The resist is recorded only on live hits (not predictions or trackers) with
				// notification enabled, and only when the failure was a resist.
				if (this.StunDamageKeywordDataDef.ShowNotification && _predictor == null && !_recv.IsTracker() && this.StatusResult == DamageKeywordResultCodes.StatusResisted)
				{
					this.SetStatusResistedData();
				}
				return false;
			}
			if (this.StunDamageKeywordDataDef.ShowNotification && _predictor == null && !_recv.IsTracker())
			{
				// Adds the final _value to the real receiver's stun total for the notification.
				_accum.GetTargetData(GetRecvActor()).DamageResult.StunValue += _value;
			}
			return true;
		}

		protected override bool AddKeywordStatus(IDamageReceiver recv, DamageAccumulation.TargetData data, int value, object customStatusTarget = null)
		{
			// The passed value is ignored; the status is always added with a value of 1.
			return _accum.AddTargetStatus(recv, this.AddStatusDamageKeywordDataDef.StatusDef, 1, data, this._customSource, customStatusTarget);
		}

		protected void SetStatusResistedData()
		{
			IDamageReceiver recv = this.GetRecvActor();
			if (recv == null)
			{
				return;
			}
			DamageAccumulation.TargetData data = this._accum.GetTargetData(recv);
			if (data == null)
			{
				data = this.GenerateTargetData(recv);
			}
			// Marks the resist in existing or newly generated data, which is then merged into the
			// accumulation.
			data.DamageResult.StunValue = float.NegativeInfinity;
			_accum.AddGeneratedTarget(data, DamageAccumulation.AdditionMode.AddValuesToExistingElseNew);
		}
	}

	[CreateAssetMenu(fileName = "StunDamageKeywordDataDef", menuName = "Defs/DamageKeywords/StunDamageKeyword")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class StunDamageKeywordDataDef : AddStatusDamageKeywordDataDef
	{
		[Header("Stun Keyword Data")]
		[Tooltip("Stat against which the stun check is made.")]
		public StatModificationTarget TargetStat;
		[Tooltip("Check against percentage of TargetStat current value.")]
		[Range(0, 1)]
		public float StatValueThreshold;

		public bool CheckAgainstMaxBound;

		public bool LoweredByArmour;

		[Space]
		[Tooltip("Enabled: will only be processed if target is hit in the back (uses actor facing check)")]
		public bool BackstabRequired;

		[Tooltip("Enabled: uses the initial damage value from the damage accumulation instead of the keyword pair value")]
		public bool UseAccumulationInitialValue;

		public float ValueMultiplier = 1f;

		[Tooltip("Enabled: Show a notification with incoming damage value")]
		public bool ShowNotification;

		public override void ApplyAiEvaluationEffect(float keywordValue, float targetEffectiveArmor, ref DamageResult res)
		{
			// With ApplyOnlyOnHealthDamage set, stun counts only if the evaluated hit already does
			// health damage.
			if (!ApplyOnlyOnHealthDamage || res.HealthDamage > 0f)
			{
				res.StunValue += (keywordValue * ValueMultiplier);
			}
		}
	}
}
