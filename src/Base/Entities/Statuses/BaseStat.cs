/*
 * Stores a named numeric stat as a base value plus the sum of applied modifications, and raises
 * StatChangeEvent when either changes. It also converts values to integers under a chosen rounding
 * mode. Add, Subtract, Multiply and Divide all go through Set, which rewrites the base so the
 * modification total is preserved. Modifications are applied and unapplied one at a time, and each
 * keeps the amount it contributed so that removing it subtracts exactly that amount.
 */
using System;
using System.Linq;
using Base.Serialization.General;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Entities.Statuses
{
    [SerializeType]
    public class BaseStat
    {
        /// <summary>
        /// unclampedValue is the new value as passed by the caller, not read back from Value.
        /// </summary>
        public delegate void StatChangeHandler(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue);

        [SerializeMember] public string Name;
        public StatHolder Owner;
        [SerializeMember] private StatRoundingMode _roundingMode;

        public StatsRepo StatsRepo { get; protected set; }

        public event StatChangeHandler StatChangeEvent;

        [SerializeMember] public ModifiableValue Value = new ModifiableValue {BaseValue = 0};
        [SerializeMember] public System.Collections.Generic.List<StatModification> Modifications = new System.Collections.Generic.List<StatModification>();

        /// <summary>
        /// The smallest change that Set will store; it is 0 by default, so any change passes.
        /// </summary>
        public virtual float MinimumDelta { get; protected set; }

        /// <summary>
        /// Rounded with RoundingMode; e.g. Health mode turns 0.3 into 1 and 2.7 into 2.
        /// </summary>
        public int IntValue => ToInt(Value);

        public StatRoundingMode RoundingMode
        {
            get { return _roundingMode; }
            set { _roundingMode = value; }
        }

        public void Init(string name, StatHolder owner, StatusComponent statusComponent)
        {
            Init(name, owner, statusComponent.StatsRepo);
        }

        public virtual void Init(string name, StatHolder owner, StatsRepo statsRepo)
        {
            Name = name;
            Owner = owner;
            this.StatsRepo = statsRepo;
            this.StatsRepo.AddStat(this);
        }
        
        public virtual void SetMinimumDelta(float delta, bool triggerStatChangeEvent = true)
        {
            var prevDelta = MinimumDelta;
            MinimumDelta = delta;

            if (triggerStatChangeEvent)
            {
                OnStatChange(StatChangeType.MinimumDelta, prevDelta, MinimumDelta);
            }
        }

        public void Add(float f)
        {
            // Value converts to its EndValue, so this adds to the total including modifications.
            Set(Value + f);
        }

        public void Subtract(float f)
        {
            Add(-f);
        }

        public void Multiply(float f)
        {
            Set(Value * f);
        }

        public void Divide(float f)
        {
            Multiply(1 / f);
        }

        public virtual void Set(float f, bool triggerStatChangeEvent = true)
        {
            // A value within 1e-05 of the current one changes nothing and raises no event.
            if (Utl.Equals(Value, f, 1e-05f))
            {
                return;
            }

            float prevValue = Value, requestedValue = f;

            // prevent updates for Stats which change by a value that is too small
            if (Utl.GreaterThanOrEqualTo(UnityEngine.Mathf.Abs(requestedValue - prevValue), MinimumDelta, 1e-05f))
            {
                // Writing EndValue moves only the base and keeps the modification total; e.g. mods
                // of 3 and a request of 10 leave a base of 7. With MinimumDelta 1, a step from 5
                // to 5.4 is not stored.
                Value.EndValue = requestedValue;
            }

            // The event is raised whether or not the value was stored, with f as the new value.
            if (triggerStatChangeEvent)
            {
                OnStatChange(StatChangeType.Value, prevValue, f);
            }
        }

        protected void OnStatChange(StatChangeType change, float prevValue, float unclampedValue)
        {
            StatChangeEvent?.Invoke(this, change, prevValue, unclampedValue);
        }

        public virtual void CopyFrom(BaseStat source, bool triggerStatChangeEvent = true)
        {
            // Set runs first so that listeners see the change from this stat's old value.
            // Value.CopyFrom then copies the base and modification exactly, which Set alone may
            // not do when MinimumDelta blocks it.
            Set(source.Value, triggerStatChangeEvent);
            SetMinimumDelta(source.MinimumDelta, triggerStatChangeEvent);
            this.RoundingMode = source.RoundingMode;
            
            // Each copied modification is renamed to this stat and keeps the source's recorded
            // application value.
            Modifications = source.Modifications.Select(m => new StatModification(m.Modification, Name, m.Value, m.Source, m.GetApplicationValue())).ToList();

            Value.CopyFrom(source.Value);
        }

        public virtual BaseStat Clone()
        {
            // The copy gets no Owner or StatsRepo and is not registered anywhere.
            BaseStat copy = new BaseStat
            {
                Name = Name
            };

            copy.CopyFrom(this);
            return copy;
        }

        public static implicit operator float(BaseStat s)
        {
            return s.Value;
        }

        public static int RoundUsingModeToInt(float val, StatRoundingMode roundingMode)
        {
            switch (roundingMode)
            {
                case StatRoundingMode.Round:
                case StatRoundingMode.None:
                    // None rounds to the nearest integer here, as Round does.
                    return UnityEngine.Mathf.RoundToInt(val);
                case StatRoundingMode.Floor:
                    return UnityEngine.Mathf.FloorToInt(val);
                case StatRoundingMode.Ceil:
                    return UnityEngine.Mathf.CeilToInt(val);
                case StatRoundingMode.Health:
                    // HP SPECIAL CASE: 1 HP remains only when rounded to a nonzero number
                    if (val > 1f)
                    {
                        return UnityEngine.Mathf.FloorToInt(val);
                    }
                    else
                    {
                        return UnityEngine.Mathf.CeilToInt(val);
                    }
                default:
                    throw new System.ArgumentException("Invalid StatRoundingMode");
            }
        }

        public static float RoundUsingMode(float val, StatRoundingMode roundingMode)
        {
            switch (roundingMode)
            {
                case StatRoundingMode.Round:
                    return UnityEngine.Mathf.Round(val);
                case StatRoundingMode.Floor:
                    return UnityEngine.Mathf.Floor(val);
                case StatRoundingMode.Ceil:
                    return UnityEngine.Mathf.Ceil(val);
                case StatRoundingMode.Health:
                    // HP SPECIAL CASE: 1 HP remains only when rounded to a nonzero number
                    if (val > 1f)
                    {
                        return UnityEngine.Mathf.Floor(val);
                    }
                    else
                    {
                        return UnityEngine.Mathf.Ceil(val);
                    }
                case StatRoundingMode.None:
                    return val;
                default:
                    throw new System.ArgumentException("Invalid StatRoundingMode");
            }
        }

        protected int ToInt(float val)
        {
            return RoundUsingModeToInt(val, _roundingMode);
        }

        public void AddStatModification(StatModification statMod)
        {
            // Applies immediately; the same modification added twice is recorded twice.
            ApplyStatModification(statMod);
        }

        public void RemoveStatModification(StatModification targetStatMod)
        {
            // Matching uses Equals, and a result equal to the type's default counts as not
            // applied.
            StatModification statMod = Modifications.FirstOrDefault(m => m.Equals(targetStatMod));

            if (Global.IsDefaultValue(statMod))
            {
                Debug.LogError($"Cannot unapply stat modification of type {targetStatMod.Modification} for stat {targetStatMod.StatName} of {Owner} because it has not been applied!");
                return;
            }

            UnapplyStatModification(statMod);
        }

        public void RemoveStatModificationsWithSource(object source)
        {
            // ToList takes a snapshot of the matches because each removal changes Modifications
            // during the loop; sources are matched by reference.
            foreach (var statMod in Modifications.Where(m => m.Source == source).ToList())
            {
                RemoveStatModification(statMod);
            }
        }

        protected virtual void ApplyStatModification(StatModification statMod)
        {
            var prevValue = Value;
            float modValue = 0;

            switch (statMod.Modification)
            {
                case StatModificationType.Add:
                case StatModificationType.Multiply:
                case StatModificationType.AddRestrictedToBounds:
                case StatModificationType.MultiplyRestrictedToBounds:
                    // Multiplications are computed from BaseValue alone, not from the value after
                    // other modifications; e.g. base 10 with x1.5 adds 5.
                    modValue = CalcModValueBasedOn(Value.BaseValue, statMod, _roundingMode);
                    Value.ModificationValue += modValue;
                    break;
                case StatModificationType.None:
                default:
                    // Min/max kinds and None are rejected here, before anything is recorded.
                    throw new System.NotSupportedException("Unsupported modification type!");
            }

            // The applied amount is stored on the modification, so unapplying later subtracts
            // exactly that amount, even if BaseValue has changed in the meantime.
            statMod.SetApplicationValue(modValue);
            Modifications.Add(statMod);

            OnStatChange(StatChangeType.Value, prevValue, prevValue + modValue);
        }

        protected virtual void UnapplyStatModification(StatModification statMod)
        {
            var prevValue = Value;

            switch (statMod.Modification)
            {
                case StatModificationType.Add:
                case StatModificationType.Multiply:
                case StatModificationType.AddRestrictedToBounds:
                case StatModificationType.MultiplyRestrictedToBounds:
                    Value.ModificationValue -= statMod.GetApplicationValue();
                    break;
                case StatModificationType.None:
                default:
                    throw new System.NotSupportedException("Unsupported modification type!");
            }

            Modifications.Remove(statMod);

            OnStatChange(StatChangeType.Value, prevValue, prevValue - statMod.GetApplicationValue());
        }

        public virtual void ReapplyModifications()
        {
            // Recomputes every modification from the current base and updates the stored
            // application values to match.
            float total = 0;
            for (int i = 0; i < Modifications.Count; i++)
            {
                var mod = Modifications[i];
                // Unlike unapplying, this recomputes each multiplication from the current
                // BaseValue; e.g. after the base goes from 10 to 20, a x1.5 modification
                // contributes 10 instead of 5.
                float modValue = CalcModValueBasedOn(Value.BaseValue, mod, _roundingMode);
                mod.SetApplicationValue(modValue);
                // Written back so that the list holds the updated application value if
                // StatModification is a value type.
                Modifications[i] = mod;
                total += modValue;
            }
            Value.ModificationValue = total;
        }

        public float CalcModValueBasedOn(float baseValue)
        {
            // Sums what every value modification would contribute for the given base, ignoring
            // stored application values.
            return GetValueModifications().Sum(mod => CalcModValueBasedOn(baseValue, mod, _roundingMode));
        }

        public static float CalcModValueBasedOn(float baseValue, StatModification statMod, StatRoundingMode roundingMode)
        {
            switch (statMod.Modification)
            {
                case StatModificationType.Add:
                case StatModificationType.AddMax:
                case StatModificationType.AddMin:
                case StatModificationType.AddRestrictedToBounds:
                    return statMod.Value;
                case StatModificationType.Multiply:
                case StatModificationType.MultiplyMax:
                case StatModificationType.MultiplyMin:
                case StatModificationType.MultiplyRestrictedToBounds:
                    // Returns the increase, not the product, rounded by mode: base 10 and 1.5 give
                    // 5, and Floor with base 7 and 1.3 gives 2.
                    return RoundUsingMode(baseValue * statMod.Value - baseValue, roundingMode);
                case StatModificationType.None:
                default:
                    throw new System.NotSupportedException("Unsupported modification type!");
            }
        }

        public System.Collections.Generic.IEnumerable<StatModification> GetValueModifications()
        {
            return Modifications.Where(m =>
                               m.Modification == StatModificationType.Add ||
                               m.Modification == StatModificationType.Multiply ||
                               m.Modification == StatModificationType.AddRestrictedToBounds ||
                               m.Modification == StatModificationType.MultiplyRestrictedToBounds);
        }

        /// <summary>
        /// Applies additions before multiplications. Base 10 with +2 and x1.5 (rounding None) gives
        /// a currValue of 12, modifications of 2 + 6 = 8, and a result of 18.
        /// </summary>
        public float CalcComplexMultipliedValue()
        {
            float currValue = Value.BaseValue;

            // calculate additions first
            foreach (var m in Modifications)
            {
                if (m.Modification == StatModificationType.Add ||
                    m.Modification == StatModificationType.AddRestrictedToBounds)
                {
                    currValue += m.GetApplicationValue();
                }
            }

            // Additions are counted again here because CalcModValueBasedOn includes them, but they
            // count only once in the result because currValue itself is not added.
            return Value.BaseValue + this.CalcModValueBasedOn(currValue);
        }
        
        public virtual void Clear()
        {
            Modifications.Clear();
            // Resets the base and modifications to 0 without raising StatChangeEvent; MinimumDelta
            // and RoundingMode are kept.
            Value = default(ModifiableValue);
        }

        public override string ToString()
        {
            return $"{Name}: {Value.EndValue}";
        }

        public virtual string DebugInfo()
        {
            if (Modifications.Count == 0)
            {
                return this.ToString();
            }
            
            // With modifications present, the value is shown as end (base + modification).
            return $"{Name}: {Value}";
        }
    }
}
