/*
 * A float stat bounded by modifiable Min and Max, with an overcharge capacity that lets Value rise
 * above Max. Direct setters clamp, ignore changes smaller than MinimumDelta and raise stat change
 * events; changing Min or Max re-clamps Value. Stat modifications add an amount to Value, Min or
 * Max and record that amount on the modification, so unapplying subtracts exactly it.
 * ReapplyModifications recomputes every amount from the current base values, and the restricted
 * modification types keep Value inside the bounds.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Base.Serialization.General;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Entities.Statuses
{
    [SerializeType]
    public class StatusStat : BaseStat
    {
        /// <summary>
        /// Min and Max start from infinite base values, so a new stat is unbounded. Ratio needs
        /// finite bounds: with Min 0, Max 200 and Value 50 it is 0.25.
        /// </summary>
        [SerializeMember] public ModifiableValue Min = new ModifiableValue() { BaseValue = float.NegativeInfinity };
        [SerializeMember] public ModifiableValue Max = new ModifiableValue() { BaseValue = float.PositiveInfinity };

        public float Ratio => ((float)Value - (float)Min) / ((float)Max - (float)Min);
        /// <summary>
        /// Extra room above Max that Set and SetOverchargeCapacity allow; AddRestrictedToMax
        /// ignores it.
        /// </summary>
        public virtual float OverchargeCapacity { get; protected set; }

        public int IntMin => ToInt(Min);

        public int IntMax => ToInt(Max);

        public virtual void SetMin(float min, bool triggerStatChangeEvent = true)
        {
            if (Utl.Equals(Min, min))
            {
                return;
            }
            float oldValue = Min;
            Min.EndValue = min;
            if (triggerStatChangeEvent)
            {
                OnStatChange(StatChangeType.Min, oldValue, Min);
            }
            // Raising Min pulls Value up with it: Min going from 0 to 10 with Value at 5 calls
            // Set(10).
            Set(Mathf.Max(Value, Min), triggerStatChangeEvent);
        }

        public virtual void SetMax(float max, bool triggerStatChangeEvent = true)
        {
            if (Utl.Equals(Max, max))
            {
                return;
            }
            float oldValue = Max;
            Max.EndValue = max;
            if (triggerStatChangeEvent)
            {
                OnStatChange(StatChangeType.Max, oldValue, Max);
            }
            // Value is capped at Max itself, so overcharge is dropped. With Max 100, capacity 20
            // and Value 115, SetMax(110) sets Value to 110.
            Set(Mathf.Min(Value, Max), triggerStatChangeEvent);
        }

        public virtual void SetOverchargeCapacity(float capacity)
        {
            float oldCapacity = OverchargeCapacity;
            OverchargeCapacity = capacity;
            // Fires even when the capacity did not change.
            OnStatChange(StatChangeType.OverchargeCapacity, oldCapacity, OverchargeCapacity);
            // Only lowers Value when it is above Max plus the new capacity; a positive capacity
            // just allows Set to go higher later.
            Set(Mathf.Min(Value, Max + OverchargeCapacity));
        }

        public override void Set(float f, bool triggerStatChangeEvent = true)
        {
            // The early exit compares against the current Value before clamping.
            if (Utl.Equals(Value, f))
            {
                return;
            }

            float oldValue = Value;
            // Clamps to [Min, Max + overcharge]. A change smaller than MinimumDelta leaves Value
            // as it was, but the event below still fires.
            float newValue = Mathf.Clamp(f, Min, Max + OverchargeCapacity);
            if (Utl.GreaterThanOrEqualTo(Mathf.Abs(newValue - oldValue), MinimumDelta))
            {
                Value.EndValue = newValue;
            }

            if (triggerStatChangeEvent)
            {
                // Reports the requested f, not the clamped value. With Max 100, Set(130) stores
                // 100 and the event carries 130.
                OnStatChange(StatChangeType.Value, oldValue, f);
            }
        }

        public void AddRestrictedToMax(float f)
        {
            float oldValue = Value;
            // Clamps to Max without overcharge. The event always fires with the unclamped sum:
            // Value 90, Max 100 and f 20 store 100 and report 110.
            float newValue = Mathf.Clamp(Value + f, Min, Max);
            if (Utl.GreaterThanOrEqualTo(Mathf.Abs(newValue - oldValue), MinimumDelta))
            {
                Value.EndValue = newValue;
            }

            OnStatChange(StatChangeType.Value, oldValue, oldValue + f);
        }

        public void SetToMax()
        {
            Set(Max);
        }

        public void SetToMin()
        {
            Set(Min);
        }

        public void SetToHalf()
        {
            Set((Min + Max) / 2);
        }

        public override void CopyFrom(BaseStat source, bool triggerStatChangeEvent = true)
        {
            if (source is StatusStat statusStat)
            {
                // The argument's static type is StatusStat, so this picks the typed overload below
                // rather than calling this method again.
                CopyFrom(statusStat, triggerStatChangeEvent);
            }
            else
            {
               base.CopyFrom(source, triggerStatChangeEvent);
            }
        }

        public void CopyFrom(StatusStat source, bool triggerStatChangeEvent = true)
        {
            // The setters run first so that change events fire and Value is clamped to the new
            // bounds. The last three lines then copy the source's ModifiableValue state over what
            // they wrote.
            SetMin(source.Min, triggerStatChangeEvent);
            SetMax(source.Max, triggerStatChangeEvent);
            Set(source.Value, triggerStatChangeEvent);

            SetMinimumDelta(source.MinimumDelta, triggerStatChangeEvent);
            RoundingMode = source.RoundingMode;

            // The entries are rebuilt under this stat's Name and keep each recorded application
            // value, so a later unapply here subtracts the same amounts as on the source.
            Modifications = source.Modifications
                .Select(m => new StatModification(m.Modification, Name, m.Value, m.Source, m.GetApplicationValue()))
                .ToList();

            Min.CopyFrom(source.Min);
            Max.CopyFrom(source.Max);
            Value.CopyFrom(source.Value);
        }

        public override BaseStat Clone()
        {
            StatusStat clone = new StatusStat() { Name = Name };
            // Events are suppressed, so cloning notifies no listeners.
            clone.CopyFrom(this, triggerStatChangeEvent: false);
            return clone;
        }

        public static implicit operator float(StatusStat s) => s.Value;

        /// <summary>
        /// Returns an offset from BaseValue that replaces the whole ModificationValue, putting the
        /// value at EndValue + modValue clamped to the bounds. Overcharge is added only when Max is
        /// finite. With BaseValue 50, EndValue 90, Max 100, no overcharge and +20, the target 110
        /// clamps to 100 and the method returns 50.
        /// </summary>
        private float CalcModValueRestrictedByBounds(float modValue)
        {
            float limit = Value.EndValue + modValue;
            float valueUpperBound = float.IsInfinity(Max) ? (float)Max : (float)Max + OverchargeCapacity;
            return Mathf.Clamp(limit, Min, valueUpperBound) - Value.BaseValue;
        }

        protected override void ApplyStatModification(StatModification statMod)
        {
            float previousValue = 0;
            StatChangeType statChangeType = StatChangeType.Value;
            float applicationValue = 0;

            switch (statMod.Modification)
            {
                case StatModificationType.Add:
                case StatModificationType.Multiply:
                    previousValue = Value;
                    statChangeType = StatChangeType.Value;
                    // The assignment inside the expression stores the computed amount in
                    // applicationValue and also adds it to the running total.
                    Value.ModificationValue += applicationValue = CalcModValueBasedOn(Value.BaseValue, statMod, RoundingMode);
                    break;
                case StatModificationType.AddRestrictedToBounds:
                case StatModificationType.MultiplyRestrictedToBounds:
                    previousValue = Value;
                    statChangeType = StatChangeType.Value;
                    applicationValue = CalcModValueBasedOn(Value.BaseValue, statMod, RoundingMode);
                    // The stored application value stays unclamped, while ModificationValue
                    // receives the clamped offset.
                    Value.ModificationValue = CalcModValueRestrictedByBounds(applicationValue);
                    break;
                case StatModificationType.AddMax:
                case StatModificationType.MultiplyMax:
                    previousValue = Max;
                    statChangeType = StatChangeType.Max;
                    Max.ModificationValue += applicationValue = CalcModValueBasedOn(Max.BaseValue, statMod, RoundingMode);
                    break;
                case StatModificationType.AddMin:
                case StatModificationType.MultiplyMin:
                    previousValue = Min;
                    statChangeType = StatChangeType.Min;
                    Min.ModificationValue += applicationValue = CalcModValueBasedOn(Min.BaseValue, statMod, RoundingMode);
                    break;
                case StatModificationType.None:
                default:
                    throw new System.NotSupportedException("Unsupported modification type!");
            }

            // The amount is recorded before the entry is added, so the stored modification carries
            // what UnapplyStatModification will subtract. The event's new value is previousValue
            // plus that unclamped amount.
            statMod.SetApplicationValue(applicationValue);
            Modifications.Add(statMod);
            OnStatChange(statChangeType, previousValue, previousValue + applicationValue);
        }

        protected override void UnapplyStatModification(StatModification statMod)
        {
            float previousValue = 0;
            StatChangeType statChangeType = StatChangeType.Value;

            switch (statMod.Modification)
            {
                case StatModificationType.Add:
                case StatModificationType.Multiply:
                    previousValue = Value;
                    statChangeType = StatChangeType.Value;
                    Value.ModificationValue -= statMod.GetApplicationValue();
                    break;
                case StatModificationType.AddRestrictedToBounds:
                case StatModificationType.MultiplyRestrictedToBounds:
                    previousValue = Value;
                    statChangeType = StatChangeType.Value;
                    // The removal is clamped from the current value, so it need not restore the
                    // earlier one. After the +20 example clamped at 100, removing it targets 100 −
                    // 20 = 80, not the earlier 90.
                    Value.ModificationValue = CalcModValueRestrictedByBounds(- statMod.GetApplicationValue());
                    break;
                case StatModificationType.AddMax:
                case StatModificationType.MultiplyMax:
                    previousValue = Max;
                    statChangeType = StatChangeType.Max;
                    Max.ModificationValue -= statMod.GetApplicationValue();
                    break;
                case StatModificationType.AddMin:
                case StatModificationType.MultiplyMin:
                    previousValue = Min;
                    statChangeType = StatChangeType.Min;
                    Min.ModificationValue -= statMod.GetApplicationValue();
                    break;
                case StatModificationType.None:
                default:
                    throw new System.NotSupportedException("Unsupported modification type!");
            }

            Modifications.Remove(statMod);
            OnStatChange(statChangeType, previousValue, previousValue - statMod.GetApplicationValue());
        }

        public override void ReapplyModifications()
        {
            // Each total is rebuilt from scratch from its base value and its own modifications, so
            // amounts never stack on earlier totals.
            Value.ModificationValue = GetValueModifications()
                .Sum(mod => CalcModValueBasedOn(Value.BaseValue, mod, RoundingMode));
            Min.ModificationValue = GetMinModifications()
                .Sum(mod => CalcModValueBasedOn(Min.BaseValue, mod, RoundingMode));
            Max.ModificationValue = GetMaxModifications()
                .Sum(mod => CalcModValueBasedOn(Max.BaseValue, mod, RoundingMode));
            // The stored application values follow, so a later removal takes back what is applied now.
            for (int i = 0; i < Modifications.Count; i++)
            {
                StatModification mod = Modifications[i];
                // A modification counts as a Max one, then a Min one, and otherwise as a Value
                // one; its amount is recomputed from that value's base.
                ModifiableValue bound = GetMaxModifications().Contains(mod) ? Max : GetMinModifications().Contains(mod) ? Min : Value;
                mod.SetApplicationValue(CalcModValueBasedOn(bound.BaseValue, mod, RoundingMode));
                // Writes the updated entry back into the list.
                Modifications[i] = mod;
            }
        }

        public System.Collections.Generic.IEnumerable<StatModification> GetMaxModifications()
        {
            // A lazy query that is evaluated again on each enumeration, so the loop above rescans
            // Modifications for every entry.
            return Modifications.Where(m =>
                m.Modification == StatModificationType.AddMax ||
                m.Modification == StatModificationType.MultiplyMax);
        }

        public System.Collections.Generic.IEnumerable<StatModification> GetMinModifications()
        {
            return Modifications.Where(m =>
                m.Modification == StatModificationType.AddMin ||
                m.Modification == StatModificationType.MultiplyMin);
        }

        public override void Clear()
        {
            base.Clear();
            // Fresh ModifiableValue objects, not the infinite-based ones set when the stat was
            // constructed.
            Min = new ModifiableValue();
            Max = new ModifiableValue();
        }

        public override string ToString() => $"{Name}: {Value.EndValue}/{Max.EndValue}";

        public override string DebugInfo()
        {
            if (Modifications.Count == 0)
            {
                return ToString();
            }
            // With modifications present, the interpolation uses ModifiableValue's own text form
            // instead of EndValue.
            return $"{Name}: {Value}/{Max}";
        }

        public StatResult GenerateStatResult()
        {
            // Each ModifiableValue is converted to a plain float, giving a snapshot that later
            // modifications do not change.
            return new StatResult()
            {
                Name = Name,
                Min = Min,
                Max = Max,
                Value = Value
            };
        }
    }
}
