/*
 * Settings for MassHatchAbility: the status applied to the caster afterwards, and whether targets
 * morph at once instead of starting to prepare.
 */
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Statuses;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [DefTarget(typeof(MassHatchAbility))]
    [DontCreateDefaultDefInstance()]
    [CreateAssetMenu(fileName = "MassHatchAbilityDef", menuName = "Defs/Abilities/Tactical/MassHatch")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class MassHatchAbilityDef : TacticalAbilityDef
    {
        [Header("Mass Hatch Ability")]
        public ExhaustedStatusDef ExhaustedStatusDef;
        public bool HatchImmediately;
    }
}
