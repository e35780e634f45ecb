/*
 * Tunable point values read by TacticalContribution, which multiplies raw amounts by the modifiers
 * and adds the flat values unchanged.
 */
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Characters
{
    [System.Serializable]
    public class TacticalContributionSettings
    {
        [Tooltip("Direct damage inflicted on an enemy")]
        public int DirectDamageMod = 10;
        [Tooltip("Indirect damage from explosions")]
        public int IndirectDamageMod = 5;
        [Tooltip("Inflicting poison or virus damage")]
        public int DamageOverTimeMod = 10;

        [Tooltip("Healing")]
        public int HealingMod = 10;

        [Tooltip("Being injured")]
        public int HealthLostMod = 20;

        [Tooltip("Triggering a will point objective")]
        public int WillpointObjective = 20;

        [Tooltip("Opening a crate")]
        public int OpeningCrate = 20;

        [Tooltip("Mind control a creature with virus")]
        public int MindControl = 40;

        [Tooltip("Min amount of contribution required to recieve base experience on mission")]
        public int MinimalContribution = 100;

        /// <summary>
        /// A damage type listed here takes precedence over the over-time list; 4 damage of a type
        /// in both scores 4 times 5, which is 20.
        /// </summary>
        public DamageTypeBaseEffectDef[] IndirectDamageTypes;

        public DamageTypeBaseEffectDef[] DamageOverTimeTypes;
    }
}
