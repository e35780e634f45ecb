/*
 * Base runtime for a damage keyword. ProcessKeywordData stores the hit's inputs, snapshots the
 * accumulation's Amount and runs the overridable ProcessKeywordDataInternal. It then either
 * records success, or aborts by restoring that snapshot and setting Aborted. By default the
 * internal step builds standard damage target data, or merges a fresh computation into existing
 * data, moving armor-mitigated damage into health damage once armor is used up. DamageKeywordDef
 * holds the settings and the AI evaluation hook.
 */
using System;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Levels;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
	public class DamageKeyword : Defineable
	{
		public BaseDef BaseDef { get; set; }
		public DefRepository Repo { get; protected set; }

		public DamageKeywordDef DamageKeywordDef { get => this.Def<DamageKeywordDef>(); }

		protected DamageAccumulation _accum;
		protected IDamageReceiver _recv;
		protected float _value;
		public bool Aborted = false;
		private Vector3 _damageOrigin;
		private Vector3 _impactForce;
		private CastHit _impactHit;
		protected DamagePredictor _predictor;

		/// <summary>
		/// Holds Processing while a keyword runs, then Success, a failure code set by a subclass,
		/// or the aborted message.
		/// </summary>
		public ErrorCode Result = DamageKeywordResultCodes.Processing;
		/// <summary>
		/// The Amount captured by BeginProcessing; AbortProcessing and MergeWithExistingData
		/// restore Amount to it.
		/// </summary>
		private float _preApplicationAmount = 0f;

		public void Init(BaseDef def, DefRepository repo)
		{
			this.BaseDef = def;
			this.Repo = repo;
		}

		private void InitData(DamageAccumulation accum, IDamageReceiver recv, Vector3 damageOrigin, Vector3 impactForce, CastHit impactHit, float keywordValue, DamagePredictor predictor)
		{
			_accum = accum;
			_recv = recv;
			_damageOrigin = damageOrigin;
			_impactForce = impactForce;
			_impactHit = impactHit;
			_value = keywordValue;
			_predictor = predictor;
			if (!DamageKeywordDef.RoundValue)
			{
				return;
			}
			// Values at or above 1 (within 1e-05) are floored and smaller ones are ceiled: 2.7
			// becomes 2 and 0.3 becomes 1.
			_value = Base.Utils.Maths.Utl.GreaterThanOrEqualTo(_value, 1f, 1e-05f) ? Mathf.Floor(_value) : Mathf.Ceil(_value);
		}

		protected void SetResult(string message)
		{
			this.SetResult(new ErrorCode(message));
		}

		protected void SetResult(ErrorCode result)
		{
			this.Result = result;
		}

		private void BeginProcessing()
		{
			this.SetResult(DamageKeywordResultCodes.Processing);
			_preApplicationAmount = _accum.Amount;
		}

		private void AbortProcessing()
		{
			// Keeps the failure reason after the abort message, joined by a colon. It also rolls
			// Amount back, so a failed keyword leaves the accumulation's amount unchanged.
			this.SetResult(DamageKeywordResultCodes.Aborted.Message + ":" + Result.Message);
			_accum.Amount = _preApplicationAmount;
			this.Aborted = true;
		}

		private void FinishProcessing()
		{
			this.SetResult(ErrorCode.Success);
		}

		public bool ProcessKeywordData(DamageAccumulation accum, IDamageReceiver recv, UnityEngine.Vector3 damageOrigin, UnityEngine.Vector3 impactForce, CastHit impactHit, float keywordValue, ref DamageAccumulation.TargetData data, DamagePredictor predictor)
		{
			// InitData must run before BeginProcessing, because the snapshot reads the
			// accumulation that InitData just stored.
			this.InitData(accum, recv, damageOrigin, impactForce, impactHit, keywordValue, predictor);
			this.BeginProcessing();
			if (!this.ProcessKeywordDataInternal(ref data))
			{
				this.AbortProcessing();
				return false;
			}
			this.FinishProcessing();
			return true;
		}

		protected virtual bool ProcessKeywordDataInternal(ref DamageAccumulation.TargetData data)
		{
			if (_accum == null)
			{
				this.SetResult(DamageKeywordResultCodes.DataNotInitialized);
				Debug.LogError(this.Result.Message);
				return false;
			}
			// With no earlier data for this target a fresh entry is generated; otherwise this
			// keyword's damage is computed separately and added onto that data.
			if (data == null)
			{
				data = this.GenerateTargetData();
			}
			else
			{
				this.MergeWithExistingData(ref data);
			}
			if (data == null)
			{
				this.SetResult(DamageKeywordResultCodes.TargetDataNotGenerated);
				return false;
			}
			return true;
		}

		private bool MergeWithExistingData(ref DamageAccumulation.TargetData data)
		{
			// GenerateTargetData reads Amount and writes a new Amount through its out parameter.
			// So Amount is set to this keyword's value first and put back to the snapshot
			// afterwards.
			_accum.Amount = _value;
			DamageAccumulation.TargetData other = GenerateTargetData();
			_accum.Amount = _preApplicationAmount;
			if (Base.Utils.Maths.Utl.GreaterThan(data.DamageResult.ArmorMitigatedDamage, 0f, 1e-05f) && Base.Utils.Maths.Utl.GreaterThan(other.DamageResult.ArmorMitigatedDamage, 0f, 1e-05f))
			{
				// The earlier hit already reached health, so armor counts as breached and all
				// newly mitigated damage becomes health damage.
				if (Base.Utils.Maths.Utl.GreaterThan(data.DamageResult.HealthDamage, 0f, 1e-05f))
				{
					other.DamageResult.HealthDamage += other.DamageResult.ArmorMitigatedDamage;
					other.DamageResult.ArmorMitigatedDamage = 0;
				}
				else if (Base.Utils.Maths.Utl.LesserThanOrEqualTo(_accum.GetUnscaledArmor(data.Target) - data.DamageResult.ArmorMitigatedDamage, other.DamageResult.ArmorMitigatedDamage, 1e-05f))
				{
					// Remaining armor is unscaled armor minus what was already mitigated, and new
					// mitigation beyond it spills into health. E.g. armor 10, already mitigated 6,
					// new 7: 3 moves to health and 4 stays mitigated.
					float dmg = other.DamageResult.ArmorMitigatedDamage - (_accum.GetUnscaledArmor(data.Target) - data.DamageResult.ArmorMitigatedDamage);
					other.DamageResult.ArmorMitigatedDamage -= dmg;
					other.DamageResult.HealthDamage += dmg;
				}
			}
			return data.AddValues(other);
		}

		/// <summary>
		/// Subclasses override this when they need bare target data instead of standard damage.
		/// </summary>
		protected virtual DamageAccumulation.TargetData GenerateTargetData()
		{
			return _accum.GenerateStandardDamageTargetData(_recv, _damageOrigin, _impactForce, _impactHit, out _accum.Amount);
		}

		protected IDamageReceiver GetRecvActor()
		{
			IDamageReceiver damageReceiver;
			// A tracker resolves through the predictor when one exists; without a predictor a
			// result code is set and null is returned. A non-tracker yields its own actor.
			if (_recv.IsTracker() && _predictor != null)
			{
				damageReceiver = _predictor.GetPredictingReceiver(_recv.GetActor());
			}
			else
			{
				if (_recv.IsTracker())
				{
					this.SetResult(DamageKeywordResultCodes.NoPredictorCantGetActor);
					return null;
				}
				damageReceiver = _recv.GetActor();
			}
			return damageReceiver;
		}
	}

	[CreateAssetMenu(fileName = "DamageKeywordDataDef", menuName = "Defs/DamageKeywords/StandardDamageKeyword")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class DamageKeywordDef : BaseDef
	{
		[Header("General Keyword Settings")]
		[Tooltip("Lower numbers are executed first (-20, -5, 1, 2, 5, 10, 250... etc)")]
		public int KeywordApplicationPriority;

		public DamageTypeBaseEffectDef DamageTypeDef;

		public bool AppliesStandardDamage;

		[Tooltip("If enabled this keyword will be applied on its own separate from other Keywords")]
		public bool SoloEffector;

		[Tooltip("If enabled the value will be rounded to the whole part of a floating point number.")]
		public bool RoundValue = true;

		[Header("AI")]
		public bool UseForAiVulnerabilityCheck;

		[Tooltip("Enabled: Show info in weapon selection UI")]
		public bool ShowInWeaponSelection = true;
		[Header("UI")]
		public ViewElementDef Visuals;

		[Header("Keyword Target Data Processing Settings")]
		[Tooltip("If enabled the keyword is set only once at the initialization of damage accumulation")]
		public bool AppliedOnInit;
		public bool AttenuatesWithDistance;

		/// <summary>
		/// Adds only the part of the value above armor: 12 against armor 5 adds 7, while 5 or less
		/// adds nothing.
		/// </summary>
		public virtual void ApplyAiEvaluationEffect(float keywordValue, float targetEffectiveArmor, ref DamageResult res)
		{
			if (Base.Utils.Maths.Utl.LesserThanOrEqualTo(keywordValue, targetEffectiveArmor, 1e-05f))
			{
				return;
			}
			res.HealthDamage += keywordValue - targetEffectiveArmor;
		}
	}
}
