/*
 * Tunes RagdollDieAbility: the hit size up to which the death animation plays first, the push
 * given after that animation, and whether a main rigidbody is looked for.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [DefTarget(typeof(RagdollDieAbility))]
    [SerializeType(InheritCustomCreateFrom = typeof(DieAbilityDef))]
    [CreateAssetMenu(fileName = "RagdollDieAbilityDef", menuName = "Defs/Abilities/Tactical/Die/RagdollDie")]
    public class RagdollDieAbilityDef : DieAbilityDef
    {
        [Header("RagdollDieAbilityDef")]
        public float UseForceOnlyThreshold = 1500;

        public float ForceAfterAnimation = 600;

        public bool HasRigidbody = true;
    }
}
