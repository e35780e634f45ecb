/*
 * Configuration for AreaStunAbility: the attenuation rule used to predict stuns, the damage
 * payload that is applied, and whether friendly actors are excluded.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;


namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "AreaStunAbilityDef", menuName = "Defs/Abilities/Tactical/AreaStunAbility")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class AreaStunAbilityDef : TacticalAbilityDef
    {
        /// <summary>
        /// Supplies CalcDamageAtDistance and the choice between actor position and nearest aim
        /// point for distance checks.
        /// </summary>
        public AttenuatingDamageTypeEffectDef StunDamageTypeEffectDef;
        public DamagePayload DamagePayload;
        /// <summary>
        /// When set, every actor friendly to the owner is passed to the payload as a character to
        /// ignore.
        /// </summary>
        public bool IgnoreAllies;
    }
}
