/*
 * A value split into a base part and a modification part whose sum is the effective value; the
 * float conversion yields that sum.
 */
using System;
using Base.Serialization.General;
using Base.Utils.Maths;

namespace Base.Entities.Statuses
{
    [Serializable]
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public struct ModifiableValue
    {
        public float BaseValue;
        public float ModificationValue;

        public static implicit operator float(ModifiableValue v)
        {
            return v.EndValue;
        }
        
        public void CopyFrom(ModifiableValue other)
        {
            BaseValue = other.BaseValue;
            ModificationValue = other.ModificationValue;
        }

        public float EndValue
        {
            get { return BaseValue + ModificationValue; }
            // Setting moves only the base, so the modification part survives; a modification of 3
            // and an EndValue of 10 give a base of 7.
            set { BaseValue = value - ModificationValue; }
        }

        /// <summary>
        /// The casts truncate toward zero; e.g. 2.9 gives 2 and -2.9 gives -2.
        /// </summary>
        public int BaseValueInt => (int)BaseValue;
        public int ModificationValueInt => (int)ModificationValue;
        
        public override string ToString()
        {
            return $"{EndValue} ({BaseValue} + {ModificationValue})";
        }
    }
}
