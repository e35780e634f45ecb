/*
 * Deals repeated damage through a serialized accumulator whose InitialAmount is the level times
 * DamagePerTurn, the damage effect's MaximumDamage. On a first application, a near-zero damage
 * multiplier makes the status unapply at once. Otherwise it merges into an existing status of the
 * same def, or sets itself up and may deal an initial hit. Each ApplyEffect deals the full
 * accumulated damage and then lowers the level by LowerLevelPerTurn, faster when the actor resists
 * the damage type. The status unapplies once the integer level drops below 1.
 */
using Base.Core;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacEffectStatus))]
	public class DamageOverTimeStatus : TacEffectStatus, IDamageOverTimeStatus
	{
		public DamageOverTimeStatusDef DamageOverTimeStatusDef
		{
			get
			{
				return (DamageOverTimeStatusDef)this.BaseDef;
			}
		}

		public PhoenixPoint.Tactical.Entities.Effects.DamageEffect DamageEffect
		{
			get
			{
				return (PhoenixPoint.Tactical.Entities.Effects.DamageEffect)base.Effect;
			}
		}

		public float DamagePerTurn
		{
			get
			{
				return this.DamageEffect.DamageEffectDef.MaximumDamage;
			}
		}

		public float FullDamageValue
		{
			get
			{
				return this._damageAccum.InitialAmount;
			}
		}

		public override float Value
		{
			get
			{
				// Level in turns of damage: InitialAmount 30 with DamagePerTurn 10 gives 3.
				return this._damageAccum.InitialAmount / this.DamagePerTurn;
			}
		}

		public override float Limit
		{
			get
			{
				// With DisplayLimit set, the shown limit is the current value of
				// TargetStatForLimit, or the base limit when that stat is missing.
				if (!this.DamageOverTimeStatusDef.DisplayLimit)
				{
					return base.Limit;
				}
				return this.GetLimitValue();
			}
		}

		public int IntValue
		{
			get
			{
				// Truncated level, so 0.9 counts as 0, which makes ApplyEffect and
				// LowerDamageOverTimeLevel unapply the status.
				return (int)this.Value;
			}
		}

		private float GetLimitValue()
		{
			BaseStat stat = base.TacStatusComponent.GetStat(this.DamageOverTimeStatusDef.TargetStatForLimit.ToString(), null);
			if (stat == null)
			{
				return base.Limit;
			}
			return (float)stat;
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			bool applied = this.Applied;
			base.OnApply(statusComponent);
			// Only a first application runs the setup below, and repeated OnApply calls just run
			// the base.
			if (applied)
			{
				return;
			}
			// Immune actors get a multiplier of 0, so the status unapplies itself immediately.
			if (this.GetDamageMultiplier() <= 1E-05f)
			{
				base.RequestUnapply(statusComponent);
				return;
			}
			TacticalActorBase sourceTacticalActorBase = TacUtil.GetSourceTacticalActorBase(this.Source);
			if (sourceTacticalActorBase != null)
			{
				// Source is replaced by the actor behind it, and the accumulator's source follows.
				this.Source = sourceTacticalActorBase;
				DamageAccumulation damageAccum = this._damageAccum;
				if (damageAccum != null)
				{
					damageAccum.SetSource(sourceTacticalActorBase);
				}
			}
			// An accumulator that is already present, for example one set by SetValue, gives the
			// real level; otherwise the notification shows 1.
			float value = (this._damageAccum != null) ? this.Value : 1f;
			base.ShowStatusNotification(new float?(value));
			// When merging happens, setup ends here and this status is already unapplied.
			if (this.StackAndUnapplyIfExists(statusComponent, value))
			{
				return;
			}
			if (this._damageAccum == null)
			{
				this._damageAccum = new DamageAccumulation(this.DamageEffect.DamageEffectDef, (this.Source != null) ? this.Source : this, this.DamageOverTimeStatusDef.DamageTypeDef);
			}
			if (this.DamageOverTimeStatusDef.HasInitialDamageApplication)
			{
				// The initial hit must not also cost a level, so the flag makes ApplyEffect skip
				// one decay.
				this._skipLowerLevel = true;
				this.ApplyEffect();
			}
		}

		public virtual bool StackAndUnapplyIfExists(StatusComponent statusComponent, float levelValue)
		{
			// Another status with the same def on the component absorbs this one.
			DamageOverTimeStatus status = statusComponent.GetStatus<DamageOverTimeStatus>(this.DamageOverTimeStatusDef);
			if (status == null)
			{
				return false;
			}
			// The incoming status first deals its own hit. Merging level 1 into level 2 with
			// DamagePerTurn 10 deals 10 now and leaves the existing status at level 3, with an
			// InitialAmount of 30.
			if (this.DamageOverTimeStatusDef.HasInitialDamageApplication)
			{
				if (this._damageAccum == null)
				{
					this._damageAccum = new DamageAccumulation(this.DamageEffect.DamageEffectDef, (this.Source != null) ? this.Source : this, this.DamageOverTimeStatusDef.DamageTypeDef);
					this._damageAccum.InitialAmount = levelValue * this.DamagePerTurn;
				}
				this._skipLowerLevel = true;
				this.ApplyEffect();
			}
			base.RequestUnapply(statusComponent);
			status.AddDamageOverTimeLevel(levelValue);
			return true;
		}

		public override void ApplyEffect()
		{
			if (this.IntValue <= 0)
			{
				base.RequestUnapply(this.StatusComponent);
				return;
			}
			// Resetting Amount makes each tick deal the whole InitialAmount.
			this._damageAccum.Amount = this._damageAccum.InitialAmount;
			base.ApplyEffect();
			if (this._skipLowerLevel)
			{
				this._skipLowerLevel = false;
				return;
			}
			// Decay comes after damage, so with LowerLevelPerTurn 1 a level-1 status deals one
			// tick and then unapplies.
			this.LowerDamageOverTimeLevel(this.DamageOverTimeStatusDef.LowerLevelPerTurn);
		}

		public override Base.Entities.Effects.EffectTarget GetEffectTarget()
		{
			Base.Entities.Effects.EffectTarget effectTarget = base.GetEffectTarget();
			// Besides the accumulator, the def's damage type is passed to the damage effect.
			effectTarget.Param = new PhoenixPoint.Tactical.Entities.Effects.DamageEffect.Params
			{
				DamageAccum = this._damageAccum,
				ApplyImmediately = true,
				DamageTypeDef = this.DamageOverTimeStatusDef.DamageTypeDef
			};
			return effectTarget;
		}

		protected float GetDamageMultiplier()
		{
			if (base.ActorIsImmune(this.TacticalActorBase))
			{
				return 0f;
			}
			// Without a damage type there is nothing to resist, so the multiplier is 1.
			if (!(this.DamageOverTimeStatusDef.DamageTypeDef != null))
			{
				return 1f;
			}
			return this.TacticalActorBase.GetDamageMultiplierFor(this.DamageOverTimeStatusDef.DamageTypeDef, null);
		}

		public virtual void LowerDamageOverTimeLevel(float amount = 1f)
		{
			// Any resistance, meaning a multiplier below 1, doubles the decay: lowering by 1 at
			// multiplier 0.5 removes 2 levels.
			if (Utl.LesserThan(this.GetDamageMultiplier(), 1f, 1E-05f))
			{
				amount *= 2f;
			}
			this.AddDamageOverTimeLevel(-amount);
			if (this.IntValue <= 0)
			{
				base.RequestUnapply(this.StatusComponent);
				return;
			}
			// Reached only while the integer level is still 1 or more.
			this.OnValueChanged();
		}

		public void AddDamageOverTimeLevel(float amount)
		{
			// Converts levels to damage, and negative amounts lower the level.
			this._damageAccum.InitialAmount += amount * this.DamagePerTurn;
		}

		/// <summary>
		/// value is a level, not damage: SetValue(2) with DamagePerTurn 10 sets InitialAmount to 20
		/// and resets the accumulator to it.
		/// </summary>
		public override void SetValue(float value)
		{
			base.SetValue(value);
			if (this._damageAccum == null)
			{
				this._damageAccum = new DamageAccumulation(this.DamageEffect.DamageEffectDef, (this.Source != null) ? this.Source : this, this.DamageOverTimeStatusDef.DamageTypeDef);
			}
			this._damageAccum.InitialAmount = value * this.DamagePerTurn;
			this._damageAccum.ResetToInitalAmount();
			if (this.IntValue <= 0)
			{
				base.RequestUnapply(this.StatusComponent);
			}
		}

		/// <summary>
		/// Not serialized. It only links an initial hit to the ApplyEffect call made right after it
		/// in the same method.
		/// </summary>
		private bool _skipLowerLevel;

		/// <summary>
		/// Protected so subclasses can read and replace the accumulator.
		/// </summary>
		[SerializeMember]
		protected DamageAccumulation _damageAccum;
	}
}
