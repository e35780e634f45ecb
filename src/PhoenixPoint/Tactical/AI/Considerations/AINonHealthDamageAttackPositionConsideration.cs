/*
 * Scores a candidate position for an attack valued for a status it applies rather than for the
 * damage. Each revealed enemy not already carrying the def's status is tried. The code asks for a
 * shot at it from the position with the target weapon, and counts the non-immune actors that shot
 * would affect. Enemies hit raise the weight, each friendly hit cuts it, and the blackboard's
 * enemy weight scales it. The best enemy is written onto the AI target and its weight is the
 * score. An unusable weapon or an out-of-reach position scores 0.
 */
using System.Linq;
using UnityEngine;
using Base.AI;
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Statuses;
using Weapon = PhoenixPoint.Tactical.Entities.Weapons.Weapon;
using Base.AI.Defs;
using Base.Utils.PropertyAttributes;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    public class AINonHealthDamageAttackPositionConsideration : AIConsideration
    {
        public AINonHealthDamageAttackPositionConsiderationDef Def => (AINonHealthDamageAttackPositionConsiderationDef)BaseDef;

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            TacticalActor tacActor = (TacticalActor)actor;
            TacAITarget tacTarget = (TacAITarget)target;

            // The equipment must be a Weapon: a different type makes the cast throw, while null is
            // logged and scores 0.
            Weapon targetWeapon = (Weapon)tacTarget.Equipment;
            ShootAbility targetWeaponAbility = targetWeapon?.DefaultShootAbility;
            if (targetWeapon == null || targetWeaponAbility == null)
            {
                Debug.LogError($"{Def.name} has invalid target weapon {targetWeapon} for {tacActor}", tacActor);
                return 0;
            }

            // The filter ignores "no valid targets" and "equipment not selected", so only other
            // disabled states reject the weapon here.
            if (!targetWeaponAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsAndEquipmentNotSelected))
            {
                return 0;
            }

            // This is a 0.01 tolerance for comparing path length with the move-and-shoot range.
            float diff = 10.0f / 1000.0f;
            float range = tacActor.GetMaxMoveAndActRange(targetWeapon, tacTarget.MoveAbility);
            if (tacTarget.PathLength.LesserThanOrEqualTo(range, diff))
            {
                // Only enemies the faction currently has revealed are scored.
                var enemies = tacActor.TacticalFaction.AIBlackboard.GetEnemies(tacActor.AIActor.GetEnemyMask(Def.EnemyMask), false)
                    .Where(a => tacActor.TacticalFaction.Vision.IsRevealed(a));

                // A single target object is filled in again for every enemy before being passed to
                // GetShootTarget.
                TacticalAbilityTarget ability = new TacticalAbilityTarget();
                float maxWeight = 0.0f;
                foreach (TacticalActorBase enemy in enemies)
                {
                    // Enemies that already carry the def's status are skipped, so the attack is
                    // not spent re-applying it.
                    if(Def.DamageTypeStatusDef != null && enemy.Status.GetStatus<Status>(Def.DamageTypeStatusDef) != null)
                    {
                        continue;
                    }

                    ability.Actor = enemy;
                    ability.ActorGridPosition = enemy.Pos;
                    // A null result means no shot at this enemy exists from the candidate
                    // position.
                    TacticalAbilityTarget shootAbilityTarget = AIUtil.GetShootTarget(targetWeapon, ability, tacTarget.Pos);
                    if(shootAbilityTarget == null)
                    {
                        continue;
                    }

                    // Actors immune to the weapon's top-priority damage type are dropped, since
                    // the attack would do nothing to them.
                    var affectedTargets = AIUtil.GetAffectedTargetsByShooting(shootAbilityTarget.ShootFromPos, tacActor, targetWeapon, shootAbilityTarget)
                        .Where(a => !a.IsImmuneTo(targetWeapon.GetDamagePayload().GetTopPriorityDamageType()));

                    // This check runs before the shooter is removed, so a shot affecting only the
                    // shooter passes here and then counts nothing.
                    if (!affectedTargets.Any())
                    {
                        continue;
                    }

                    if (Def.IgnoreSelfHit)
                    {
                        affectedTargets = affectedTargets.Where(a => a != tacActor);
                    }

                    int enemyAffectedCount = 0;
                    int friendlyAffectedCount = 0;
                    foreach (TacticalActorBase affected in affectedTargets)
                    {
                        // Enemies beyond MaxEnemies fail the first test and also miss the Friend
                        // test, so they add nothing. Actors that are neither enemy nor friend are
                        // ignored.
                        if (tacActor.RelationTo(affected) == FactionRelation.Enemy &&
                            enemyAffectedCount < Def.MaxEnemies)
                        {
                            ++enemyAffectedCount;
                        }
                        else if (tacActor.RelationTo(affected) == FactionRelation.Friend)
                        {
                            ++friendlyAffectedCount;
                        }
                    }

                    // With MinEnemies 0 and MaxEnemies 2, one enemy hit gives 0.5 and two give 1.
                    // Fewer than MinEnemies goes negative and is clamped to 0 below. MaxEnemies
                    // must differ from MinEnemies.
                    float weight = (float)(enemyAffectedCount - Def.MinEnemies) / (Def.MaxEnemies - Def.MinEnemies);
                    // Each friendly hit multiplies once, so two friends at the default 0.3 leave
                    // 0.09 of the weight.
                    while(friendlyAffectedCount > 0)
                    {
                        weight *= Def.FriendlyHitScoreMultiplier;
                        friendlyAffectedCount--;
                    }

                    weight *= AIUtil.GetEnemyWeight(tacActor.TacticalFaction.AIBlackboard, enemy);
                    weight = Mathf.Clamp(weight, 0, 1.0f);

                    // maxWeight starts at 0, so only positive weights pick an enemy. Otherwise the
                    // AI target's Actor is left as it was.
                    if (maxWeight < weight)
                    {
                        maxWeight = weight;
                        tacTarget.Actor = enemy;
                    }
                }

                return maxWeight;
            }
            else
            {
                return 0;
            }
        }
    }

    [Base.Defs.DefTarget(typeof(AINonHealthDamageAttackPositionConsideration))]
    [CreateAssetMenu(fileName = "NonHealthDamageAttackPosition_AIConsiderationDef",
        menuName = "Defs/AI/Considerations/NonHealthDamageAttackPosition_AIConsiderationDef")]
    public class AINonHealthDamageAttackPositionConsiderationDef : AIConsiderationDef
    {
        [EnumMask]
        public ActorType EnemyMask = ActorType.All;
        /// <summary>
        /// MinEnemies and MaxEnemies map the count of enemies hit linearly onto 0..1.
        /// </summary>
        public int MinEnemies = 0;
        public int MaxEnemies = 2;

        public bool IgnoreSelfHit = false;

        /// <summary>
        /// When set, enemies already having this status are not scored. When null, no enemy is
        /// skipped for status.
        /// </summary>
        public TacStatusDef DamageTypeStatusDef = null;

        [Tooltip("The score is multiplied by this value for every hit friendly that isn't immune to goo"), Range(0, 1)]
        public float FriendlyHitScoreMultiplier = 0.3f;
    }
}
