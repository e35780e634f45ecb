/*
 * Holds the data asset for return fire: a priority for choosing among several return-fire
 * abilities, and whether to answer with a melee bash.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "ReturnFireAbilityDef", menuName = "Defs/Abilities/Tactical/ReturnFire")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class ReturnFireAbilityDef : TacticalAbilityDef
    {
        [Header("Return Fire Ability")]
        [Tooltip("When an actor has multiple return fire abilities we need to see which one to trigger. Lower numbers mean higher priority.")]
        public int ReturnFirePriority;

        /// <summary>
        /// When true, return fire uses the Bash ability tied to the same source instead of a
        /// weapon's default shoot ability.
        /// </summary>
        public bool RiposteWithBashAbility;
    }
}
