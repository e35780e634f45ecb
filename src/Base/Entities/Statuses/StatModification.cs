/*
 * A serializable value that describes one change to a named stat. It holds an operation kind, a
 * value, the object it came from and a separately stored application value. AccumulateModification
 * folds repeated applications into one equivalent modification. Equality and hashing use the kind,
 * stat name, value and source, and leave out the application value.
 */
using System;
using System.Collections.Generic;
using Base.Serialization;
using Base.Serialization.General;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Entities.Statuses
{
    /// <summary>
    /// Because this is a struct, SetApplicationValue changes only the copy it is called on, not
    /// copies held in collections or other variables.
    /// </summary>
    [Serializable]
    [SerializeType]
    public struct StatModification : IEquatable<StatModification>
    {
        [SerializeMember] public StatModificationType Modification;

        [SerializeMember] public string StatName;

        [SerializeMember] public float Value;

        /// <summary>
        /// Equality and hashing do not use this field. AccumulateModification resets it to 0 in the
        /// modification it returns.
        /// </summary>
        [SerializeMember] private float _applicationValue;

        [SerializeMember] private object _source;

        public object Source => _source;

        public StatModification(StatModificationType modType, string statName, float value, object source, float applicationValue)
        {
            Modification = modType;
            StatName = statName;
            Value = value;
            _source = source;
            _applicationValue = applicationValue;
        }

        /// <summary>
        /// Copies the kind, name, value and application value from statMod, but takes the new
        /// source instead of statMod's.
        /// </summary>
        public StatModification(StatModification statMod, object source)
        {
            Modification = statMod.Modification;
            StatName = statMod.StatName;
            Value = statMod.Value;
            _source = source;
            _applicationValue = statMod.GetApplicationValue();
        }

        /// <summary>
        /// Add kinds start at 0 and add Value once per application. Multiply kinds start at 1 and
        /// multiply by Value each time. For example, Add 5 over 3 applications gives 15, and
        /// Multiply 1.1 over 3 gives about 1.331. A count of zero or less returns the identity (0
        /// or 1). Any other kind throws NotSupportedException.
        /// </summary>
        public StatModification AccumulateModification(int numberOfApplications)
        {
            float accumulationValue;
            // Value is copied to a local because a lambda inside a struct member cannot capture
            // this.
            float modificationValue = Value;
            Func<float, float> modificationOperation;

            switch (Modification)
            {
                case StatModificationType.Add:
                case StatModificationType.AddMin:
                case StatModificationType.AddMax:
                case StatModificationType.AddRestrictedToBounds:
                    accumulationValue = 0;
                    modificationOperation = (x) => x + modificationValue;
                    break;

                case StatModificationType.Multiply:
                case StatModificationType.MultiplyMin:
                case StatModificationType.MultiplyMax:
                case StatModificationType.MultiplyRestrictedToBounds:
                    accumulationValue = 1;
                    modificationOperation = (x) => x * modificationValue;
                    break;

                default:
                    throw new NotSupportedException("Unsupported modification type!");
            }

            for (int i = 0; i < numberOfApplications; i++)
            {
                accumulationValue = modificationOperation.Invoke(accumulationValue);
            }

            // The result keeps the kind, name and source, with the application value set to 0.
            return new StatModification(Modification, StatName, accumulationValue, _source, 0);
        }

        public float GetApplicationValue()
        {
            return _applicationValue;
        }

        public void SetApplicationValue(float f)
        {
            _applicationValue = f;
        }

        public override int GetHashCode()
        {
            // Combines the same four fields that Equals compares. Value is hashed exactly, while
            // Equals compares it with a tolerance.
            var hashCode = -1049007058;
            hashCode = hashCode * -1521134295 + Modification.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(StatName);
            hashCode = hashCode * -1521134295 + Value.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<object>.Default.GetHashCode(_source);
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is StatModification modification))
            {
                return false;
            }

            // Value is compared through Utl.Equals with a tolerance argument of 0.00001. The
            // sources are compared with the default object equality.
            return Modification == modification.Modification
                   && StatName == modification.StatName
                   && Utl.Equals(Value, modification.Value, 0.00001f)
                   && EqualityComparer<object>.Default.Equals(_source, modification._source);
        }

        public bool Equals(StatModification other)
        {
            // Here the sources are compared with == on object, which is reference equality.
            return Modification == other.Modification &&
                   StatName == other.StatName &&
                   Utl.Equals(Value, other.Value, 0.00001f) &&
                   _source == other.Source;
        }

        /// <summary>
        /// Both operators delegate to the typed Equals overload.
        /// </summary>
        public static bool operator ==(StatModification modification1, StatModification modification2)
        {
            return modification1.Equals(modification2);
        }

        public static bool operator !=(StatModification modification1, StatModification modification2)
        {
            return !(modification1 == modification2);
        }

        public override string ToString()
        {
            // A stat named Speed with an Add of 2 and an application value of 0 prints "Speed-Add:
            // 2 (Application Value: 0)".
            return string.Format("{0}-{1}: {2} (Application Value: {3})", StatName, Modification, Value, _applicationValue);
        }
    }
}
