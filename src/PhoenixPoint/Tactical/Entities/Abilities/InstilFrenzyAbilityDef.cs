/*
 * Configures InstilFrenzyAbility; FrenzyStatusDef is both the status applied to each target and
 * the status whose presence excludes an actor from targeting.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "InstilFrenzyAbilityDef", menuName = "Defs/Abilities/Tactical/InstilFrenzy")]
    [DefTarget(typeof(InstilFrenzyAbility))]
    [DontCreateDefaultDefInstance]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class InstilFrenzyAbilityDef : TacticalAbilityDef
    {
        public FrenzyStatusDef FrenzyStatusDef;
    }
}
