/*
 * Holds the data asset for the self-damage ability, which sets how much health damage it deals to
 * its owner.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "SelfDamageAbilityDef", menuName = "Defs/Abilities/Tactical/SelfDamage")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    [DontCreateDefaultDefInstance()]
    [DefTarget(typeof(SelfDamageAbility))]
    public class SelfDamageAbilityDef : TacticalAbilityDef
    {
        /// <summary>
        /// Health damage applied to the owner on each activation, with zero armour damage.
        /// </summary>
        public float DamageAmount;
    }
}
