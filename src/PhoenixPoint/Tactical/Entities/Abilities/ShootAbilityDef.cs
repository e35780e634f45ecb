/*
 * Holds the data asset for shoot abilities. It sets the attack type, the number of targets and
 * bursts, camera options, an optional follow-up ability status, and multipliers for projectile
 * spread and range.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "ShootAbilityDef", menuName = "Defs/Abilities/Tactical/Shoot/Shoot")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    [DefTarget(typeof(ShootAbility))]
    public class ShootAbilityDef : TacticalAbilityDef
    {
        [Header("ShootAbilityDef")]
        public bool IsDefault;
        public AttackType AttackType;
        /// <summary>
        /// Read by ShootAbility.TargetsCount; defaults to a single target.
        /// </summary>
        public int TargetsCount = 1;
        [Tooltip("How many times the AutoFireShotCount weapon burst is executed.")]
        public int ExecutionsCount = 1;
        public bool UpdatePrediction = true;
        public bool CanShootOnEnemyBodyParts;
        public bool CanUseFirstPersonCam = true;
        public bool ForceFirstPersonCam;

        [Tooltip("Should the associated AbilityActivated Hint be removed from the Camera Director State when soldiers are returning fire.")]
        public bool RemoveCameraDirectorHintOnReturnFire;
        public AddAbilityStatusDef AddFollowupAbilityStatusDef;

        /// <summary>
        /// Both multipliers default to 1, which leaves the weapon's spread and range unchanged.
        /// </summary>
        public float ProjectileSpreadMultiplier = 1;
        public float ProjectileRangeMultiplier = 1;
    }
}
