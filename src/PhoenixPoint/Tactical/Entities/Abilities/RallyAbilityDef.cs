/*
 * Settings for the obsolete RallyAbility: the particle effect shown on each rallied actor and the
 * will points offered to each target, capped by what that target is missing.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [System.Obsolete("Not used any more.", true)]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    [CreateAssetMenu(fileName = "RallyAbilityDef", menuName = "Defs/Abilities/Tactical/Rally")]
    public class RallyAbilityDef : TacticalAbilityDef
    {
        [Header("VFX")]
        public ParticleEffectDef ParticleEffectDef;

        [Header("Gameplay")]
        public int WillPointsToRestore = 9001;
    }
}
