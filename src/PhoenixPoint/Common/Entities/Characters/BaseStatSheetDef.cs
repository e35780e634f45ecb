/*
 * Data asset with a character's base attributes, their caps, and the stamina settings that
 * CharacterFatigue reads. The attribute getters map the CharacterBaseAttribute enum onto these
 * fields. The two stamina percentages choose which tactical status, tired or exhausted, a fatigued
 * character receives.
 */
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization;
using Base.Serialization.General;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Common.Entities.Characters
{
    [CreateAssetMenu(fileName = "BaseStatSheetDef", menuName = "Defs/Entities/BaseStatSheetDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
    public class BaseStatSheetDef : BaseDef
    {
        [Header("Attributes")]
        public int Strength;

        public int Will;
        public int Speed;

        public StatusDef TiredTacStatusDef;
        /// <summary>
        /// A percentage that CharacterFatigue divides by 100 and compares to the stamina ratio; a
        /// ratio equal to the cutoff counts as exhausted.
        /// </summary>
        [Range(0, 100)]
        [Tooltip("Stamina(%) must be equal or below this value for soldier to be Exhausted")]
        public int ExhaustedStatusStaminaBelow;
        public StatusDef ExhaustedTacStatusDef;

        /// <summary>
        /// Each cap defaults to 100 and is returned by GetMaxAttribute.
        /// </summary>
        public int MaxStrength = 100;

        public int MaxWill = 100;

        public int MaxSpeed = 100;


        /// <summary>
        /// Any enum value other than Strength, Will or Speed gives 0, and so does GetMaxAttribute
        /// below.
        /// </summary>
        public int GetAttribute(CharacterBaseAttribute stat)
        {
            switch (stat)
            {
                case CharacterBaseAttribute.Strength:
                    return Strength;
                case CharacterBaseAttribute.Will:
                    return Will;
                case CharacterBaseAttribute.Speed:
                    return Speed;
                default:
                    return 0;
            }
        }
        public int GetMaxAttribute(CharacterBaseAttribute stat)
        {
            switch (stat)
            {
                case CharacterBaseAttribute.Strength:
                    return MaxStrength;
                case CharacterBaseAttribute.Will:
                    return MaxWill;
                case CharacterBaseAttribute.Speed:
                    return MaxSpeed;
                default:
                    return 0;
            }
        }


        [Header("Other")]
        public int PersonalAbilitiesCount = 3;
        /// <summary>
        /// CharacterFatigue uses this as the stamina maximum and as the starting value.
        /// </summary>
        public int Stamina = 20;
        [Range(0,100)]
        [Tooltip("Stamina(%) must be equal or below this value for soldier to be Tired")]
        public int TiredStatusStaminaBelow = 50;
    }
}
