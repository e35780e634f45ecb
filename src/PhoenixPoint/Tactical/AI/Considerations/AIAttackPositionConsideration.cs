/*
 * Scores, from 0 to 1, how good it is to attack from the AI target's candidate position, and
 * writes the best enemy found into the target's Actor. Evaluate takes one of three paths: the
 * def's ability when it is set, the weapon's bash ability for melee payloads, or the weapon's
 * default shoot ability. Each path rejects the spot when the ability is disabled or the path is
 * longer than the move-and-act range. Otherwise it takes the revealed enemies under the mask. For
 * each candidate it starts a score at 1 and multiplies in friendly and neutral hit penalties,
 * estimated damage as a fraction of MaxDamage, and the enemy's weight, keeping the maximum.
 * GetPayloadMaxDamage gives the shared damage estimate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.AI;
using Base.AI.Defs;
using Base.Defs;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    [DefTarget(typeof(AIAttackPositionConsideration))]
    [CreateAssetMenu(fileName = "AttackPosition_AIConsiderationDef", menuName = "Defs/AI/Considerations/AttackPosition_AIConsiderationDef")]
    public class AIAttackPositionConsiderationDef : AIConsiderationDef
    {
        /// <summary>
        /// Shoot path: the faction's own actors are joined to the candidate list. Ability path: the
        /// filter that keeps only enemies is skipped.
        /// </summary>
        public bool InclideAlliesAsTargets;

        /// <summary>
        /// Read only by the ability path. The acting actor, when caught in its own damage, is then
        /// not penalised by FriendlyHitScoreMultiplier.
        /// </summary>
        public bool IgnoreDamageOnSelf;

        /// <summary>
        /// Keeps assets saved under the old lowercase name. The flag requires an enabled overwatch
        /// ability, sets the watch cone, skips target-count scaling and selects the overwatch
        /// falloff curve.
        /// </summary>
        [FormerlySerializedAs("isOverwatch")]        
        [Header("Overwatch")]
        public bool IsOverwatch;
        /// <summary>
        /// When set, Evaluate uses this ability instead of the equipped weapon.
        /// </summary>
        [Header("Ability to Evaluate")]
        public TacticalAbilityDef AbilityDef;
        [Base.Utils.PropertyAttributes.EnumMask]
        public ActorType EnemyMask = ActorType.All;

        /// <summary>
        /// Damage is clamped to this and divided by it. A 150 estimate with coefficient 1 gives
        /// 150/300 = 0.5.
        /// </summary>
        [Header("Damage Coefficients")]
        public float MaxDamage = 300f;
        public float DamageOverTimeCoef = 1.0f;
        /// <summary>
        /// Used only by the shoot path. With 100 damage from a single-target payload, 100 * 2 =
        /// 200, then 200 / 300 ≈ 0.67.
        /// </summary>
        public float SingleTargetDamageCoef = 2f;
        public float MultipleTargetsDamageCoef = 1f;

        [Header("Friendly Fire")]
        public float FriendlyHitScoreMultiplier = 0.3f;
        public float NeutralHitScoreMultiplier = 1.0f;

        /// <summary>
        /// Full cone width in degrees. It is halved and converted to radians, so 60 becomes about
        /// 0.524.
        /// </summary>
        public float OverwatchFOV = 60f;
    }

    public class AIAttackPositionConsideration : AIConsideration
    {
        public new AIAttackPositionConsiderationDef Def { get { return (AIAttackPositionConsiderationDef)BaseDef; } }

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            TacAITarget tacTarget = (TacAITarget)target;
            if (Def.AbilityDef != null)
                return EvaluateWithAbility(actor, target, Def.AbilityDef);
            else
            {
                // Melee payloads are scored through the weapon's bash ability, and every other
                // delivery type through shooting.
                if (((Weapon)tacTarget.Equipment).GetDamagePayload().DamageDeliveryType == DamageDeliveryType.Melee)
                    return EvaluateWithBashAbility(actor, target);
                else
                    return EvaluateWithShootAbility(actor, target);
            }                
        }

        /// <summary>
        /// Scores shooting the target's weapon from the candidate position, trying every revealed
        /// enemy as the aimed target.
        /// </summary>
        private float EvaluateWithShootAbility(IAIActor actor, IAITarget target)
        {
            TacticalActor tacActor = (TacticalActor)actor;
            TacAITarget tacTarget = (TacAITarget)target;
            Weapon targetWeapon = (Weapon)tacTarget.Equipment;
            ShootAbility shootAbility = targetWeapon?.DefaultShootAbility;

            // Tolerance so a path that equals the range, apart from float error, still counts as
            // in range.
            const float epsilon = 0.01f;

            if (targetWeapon == null || shootAbility == null)
            {
                Debug.LogError($"{Def.name} has invalid target weapon {targetWeapon} for {tacActor}", tacActor);
                return 0f;
            }

            // The filter ignores "no valid targets" and "equipment not selected", so a weapon that
            // is not currently held is still scored.
            if (!shootAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsAndEquipmentNotSelected))
                return 0f;

            if (Def.IsOverwatch)
            {
                OverwatchAbility overwatchAbility = tacActor.GetAbility<OverwatchAbility>(targetWeapon);
                // Overwatch scoring needs this weapon's own overwatch ability to be present and
                // usable.
                if (overwatchAbility == null || !overwatchAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreEquipmentNotSelected))
                    return 0f;

                // Half the FOV is stored, which makes this a half-angle of the cone.
                tacTarget.AngleInRadians = (Def.OverwatchFOV/2) * Mathf.Deg2Rad;
            }

            float maxActionRange = tacActor.GetMaxMoveAndActRange(targetWeapon, tacTarget.MoveAbility);
            // Positions beyond move-plus-shoot reach skip the whole scoring and fall through to
            // return 0.
            if (Base.Utils.Maths.Utl.LesserThanOrEqualTo(tacTarget.PathLength, maxActionRange, epsilon))
            {
                IEnumerable<TacticalActorBase> enemies = tacActor.TacticalFaction.AIBlackboard.GetEnemies(tacActor.AIActor.GetEnemyMask(Def.EnemyMask));
                // Only enemies the faction currently has revealed are considered.
                enemies = enemies.Where(a => tacActor.TacticalFaction.Vision.IsRevealed(a));

                if (Def.InclideAlliesAsTargets)
                    enemies = enemies.Union(tacActor.TacticalFaction.Actors);

                // One target object is reused for every enemy; its actor and position are
                // overwritten on each pass.
                TacticalAbilityTarget dummyTarget = new TacticalAbilityTarget();
                List<TacticalActorBase> damagedEnemies = new List<TacticalActorBase>(5);

                float maxScore = 0f;
                foreach (TacticalActorBase enemy in enemies)
                {
                    float score = 1f;

                    dummyTarget.Actor = enemy;
                    dummyTarget.ActorGridPosition = enemy.Pos;

                    TacticalActor enemyActor = enemy as TacticalActor;
                    // Health slots of a full actor, or the actor itself for other actor types,
                    // make up the divisor for the target-count ratio below. An empty list is
                    // treated as 1.
                    List<IDamageReceiver> damageReceivers = enemyActor != null ? enemyActor.BodyState.GetHealthSlots().OfType<IDamageReceiver>().ToList() : new List<IDamageReceiver> { (IDamageReceiver)enemy };
                    int numDamageReceivers = damageReceivers.Count == 0 ? 1 : damageReceivers.Count; // avoid devide by 0

                    damagedEnemies.Clear();

                    // The blackboard computes shots at this enemy from the candidate position.
                    // Only the first entry is used as the shot, and the entry count is used later.
                    var targetsWithScores = tacActor.TacticalFaction.AIBlackboard.GetShootTargetsWithScores(targetWeapon, dummyTarget, tacTarget.Pos);
                    var shootTarget = targetsWithScores.FirstOrDefault().Key;
                    if (shootTarget != null)
                    {
                        // Every actor the shot would affect, including friends and neutrals, is
                        // gathered for the penalties below.
                        damagedEnemies.AddRange(AIUtil.GetAffectedTargetsByShooting(shootTarget.ShootFromPos, tacActor, targetWeapon, shootTarget, null));
                        if (damagedEnemies.Count > 0)
                        {
                            int numEnemies = 0;
                            foreach (TacticalActorBase damagedEnemy in damagedEnemies)
                            {
                                if (tacActor.RelationTo(damagedEnemy) == FactionRelation.Friend)
                                {
                                    score *= Def.FriendlyHitScoreMultiplier;
                                }
                                else if (tacActor.RelationTo(damagedEnemy) == FactionRelation.Neutral)
                                {
                                    score *= Def.NeutralHitScoreMultiplier;
                                }

                                if (tacActor.RelationTo(damagedEnemy) == FactionRelation.Enemy)
                                {
                                    ++numEnemies;
                                }
                            }

                            // Requires at least one enemy actually hit, and a score that friendly
                            // or neutral penalties have not driven to zero.
                            if (score >= float.Epsilon && numEnemies > 0)
                            {
                                // Only hostile actors count toward damage, and the weapon is
                                // passed so distance falloff applies.
                                float maxDamage = GetPayloadMaxDamage(tacTarget.Pos, targetWeapon.GetDamagePayload(), damagedEnemies.Where(ac => tacActor.RelationTo(ac) == FactionRelation.Enemy), targetWeapon);
                            
                                float damageCoef = targetWeapon.GetDamagePayload().IsSingleTarget() ? Def.SingleTargetDamageCoef : Def.MultipleTargetsDamageCoef;
                                float finalDamage = Base.Global.ClampHigh(maxDamage * damageCoef, Def.MaxDamage);

                                score *= finalDamage / Def.MaxDamage;

                                if (score >= float.Epsilon)
                                {
                                    // For civilians and combatants whose shot is not taken from
                                    // straight above or below, and not on overwatch, the score
                                    // scales by shots found per damage receiver. For example, 3
                                    // shots on 6 receivers gives 0.5, and the ratio is clamped to
                                    // 1.
                                    if (AIUtil.CheckActorType(enemy, ActorType.Civilian | ActorType.Combatant))
                                    {
                                        Vector3 shootPosition = shootTarget.ShootFromPos - enemy.Pos;
                                        if (!(Base.Utils.Maths.Utl.IsZero(shootPosition.x, 0.00001f) && Base.Utils.Maths.Utl.IsZero(shootPosition.z, 0.00001f)))
                                        {
                                            if (!Def.IsOverwatch)
                                            {
                                                score *= Mathf.Clamp(targetsWithScores.Count / (float)numDamageReceivers, 0, 1);
                                            }
                                        }
                                    }

                                    // The enemy's blackboard weight sets priority. The final clamp
                                    // keeps the result within 0..1.
                                    score *= AIUtil.GetEnemyWeight(tacActor.TacticalFaction.AIBlackboard, enemy);
                                    score = Mathf.Clamp(score, 0f, 1f);
                                    
                                    // Strict comparison: ties keep the earlier enemy. The target's
                                    // Actor changes only when some score beats 0.
                                    if (maxScore < score)
                                    {
                                        maxScore = score;
                                        tacTarget.Actor = enemy;
                                    }
                                }
                            }
                        }
                    }
                }

                return maxScore;
            }

            return 0f;
        }

        /// <summary>
        /// Scores a melee bash with the weapon at the candidate position, per enemy the bash can
        /// reach from there. No friendly or neutral penalties apply.
        /// </summary>
        private float EvaluateWithBashAbility(IAIActor actor, IAITarget target)
        {
            TacticalActor tacActor = (TacticalActor)actor;
            TacAITarget tacTarget = (TacAITarget)target;
            Weapon targetWeapon = (Weapon)tacTarget.Equipment;
            const float epsilon = 0.01f;

            float maxActionRange = tacActor.GetMaxMoveAndActRange(targetWeapon, tacTarget.MoveAbility);
            if (Base.Utils.Maths.Utl.GreaterThan(tacTarget.PathLength, maxActionRange, epsilon))
                return 0f;

            // The weapon def must list a bash ability, and the actor must own an instance of it
            // bound to this same weapon.
            BashAbilityDef bashAbilityDef = targetWeapon.WeaponDef.Abilities.OfType<BashAbilityDef>().FirstOrDefault();
            if (bashAbilityDef == null)
                return 0f;

            BashAbility bashAbility = tacActor.GetAbilities<BashAbility>().FirstOrDefault(x => x.BashAbilityDef == bashAbilityDef && x.Source == targetWeapon);
            if (bashAbility == null)
                return 0f;

            if (!bashAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsAndEquipmentNotSelected))
                return 0f;

            IEnumerable<TacticalActorBase> enemies = tacActor.TacticalFaction.AIBlackboard.GetEnemies(tacActor.AIActor.GetEnemyMask(Def.EnemyMask));
            enemies = enemies.Where(a => tacActor.TacticalFaction.Vision.IsRevealed(a));

            // Contains runs over the deferred enemy query, so the vision filter is applied again
            // for each bash target.
            IEnumerable<TacticalAbilityTarget> affectedTargets = bashAbility.GetTargetsAt(tacTarget.Pos).Where(x => enemies.Contains(x.Actor));
            float maxScore = 0;
            foreach (TacticalAbilityTarget attackedEnemy in affectedTargets)
            {
                float score = 1f;

                // Damage is estimated for that one actor. Hits below 10 are dropped as not worth
                // it.
                float maxDamage = GetPayloadMaxDamage(tacTarget.Pos, targetWeapon.GetDamagePayload(), Base.Global.Enumerate(attackedEnemy.Actor));
                if (maxDamage < 10)
                    continue;

                float finalDamage = Base.Global.ClampHigh(maxDamage, Def.MaxDamage);
                score *= finalDamage / Def.MaxDamage;
                score *= AIUtil.GetEnemyWeight(tacActor.TacticalFaction.AIBlackboard, attackedEnemy.Actor);

                score = Mathf.Clamp(score, 0f, 1f);
                if (maxScore < score)
                {
                    tacTarget.Actor = attackedEnemy.Actor;
                    maxScore = score;
                }
            }

            return maxScore;
        }

        /// <summary>
        /// Scores a damaging ability from the def at the candidate position, taking friendly and
        /// neutral damage into account per attacked target.
        /// </summary>
        private float EvaluateWithAbility(IAIActor actor, IAITarget target, TacticalAbilityDef abilityDef)
        {
            TacticalActor tacActor = (TacticalActor)actor;
            TacAITarget tacTarget = (TacAITarget)target;
            const float epsilon = 0.01f;

            if (abilityDef == null)
                return 0f;

            // Finds the actor's instance of this ability by its def.
            TacticalAbility ability = tacActor.GetAbilityWithDef<TacticalAbility>(abilityDef);

            if (ability == null) 
                return 0f;

            if (!ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsAndEquipmentNotSelected))
                return 0f;

            // Reach is measured with the ability itself rather than with a weapon.
            float maxActionRange = tacActor.GetMaxMoveAndActRange(ability, tacTarget.MoveAbility);
            if (Base.Utils.Maths.Utl.GreaterThan(tacTarget.PathLength, maxActionRange, epsilon))
                return 0f;

            // Abilities that do not deal damage score 0.
            DamagePayload damagePayload = (ability as IDamageDealer)?.GetDamagePayload();
            if (damagePayload == null)
                return 0f;

            IEnumerable<TacticalActorBase> enemies = tacActor.TacticalFaction.AIBlackboard.GetEnemies(tacActor.AIActor.GetEnemyMask(Def.EnemyMask));
            enemies = enemies.Where(a => tacActor.TacticalFaction.Vision.IsRevealed(a));

            IEnumerable<TacticalAbilityTarget> affectedTargets = ability.GetTargetsAt(tacTarget.Pos);

            if (!Def.InclideAlliesAsTargets)
                affectedTargets = affectedTargets.Where(x => enemies.Contains(x.Actor));

            List<TacticalActorBase> damagedEnemies = new List<TacticalActorBase>(10);
            float maxScore = 0;
            foreach (TacticalAbilityTarget attackedEnemy in affectedTargets)
            {

                float score = 1f;
                damagedEnemies.Clear();

                // Self-centred abilities hit around the candidate position; others hit around the
                // attacked actor.
                if (ability.OriginTargetData.TargetSelf)
                    damagedEnemies.AddRange(AIUtil.GetAffectedTargetsByDamageAbility(tacActor, tacTarget.Pos, ability as IDamageDealer));
                else
                    damagedEnemies.AddRange(AIUtil.GetAffectedTargetsByDamageAbility(tacActor, attackedEnemy.Actor.Pos, ability as IDamageDealer));
               
                int numEnemies = 0;
                foreach (TacticalActorBase damagedEnemy in damagedEnemies)
                {
                    if (tacActor.RelationTo(damagedEnemy) == FactionRelation.Friend)
                    {
                        // Friends are penalised unless IgnoreDamageOnSelf is set and the friend is
                        // the acting actor itself.
                        if ((Def.IgnoreDamageOnSelf && (damagedEnemy as TacticalActor) != tacActor) || (!Def.IgnoreDamageOnSelf))
                        {
                            score *= Def.FriendlyHitScoreMultiplier;
                        }
                    }
                    else if (tacActor.RelationTo(damagedEnemy) == FactionRelation.Neutral)
                    {
                        score *= Def.NeutralHitScoreMultiplier;
                    }

                    if (tacActor.RelationTo(damagedEnemy) == FactionRelation.Enemy)
                    {
                        ++numEnemies;
                    }
                }

                if (score >= float.Epsilon && numEnemies > 0)
                {
                    float maxDamage = GetPayloadMaxDamage(tacTarget.Pos, damagePayload, damagedEnemies.Where(ac => tacActor.RelationTo(ac) == FactionRelation.Enemy));
                    // As in bash scoring, a damage estimate below 10 drops this target.
                    if (maxDamage < 10)
                        continue;

                    float finalDamage = Base.Global.ClampHigh(maxDamage, Def.MaxDamage);

                    score *= finalDamage / Def.MaxDamage;
                    // The weight comes from the attacked target, not from each damaged enemy.
                    score *= AIUtil.GetEnemyWeight(tacActor.TacticalFaction.AIBlackboard, attackedEnemy.Actor);

                    score = Mathf.Clamp(score, 0f, 1f);
                    if (maxScore < score)
                    {
                        tacTarget.Actor = attackedEnemy.Actor;
                        maxScore = score;
                    }
                }
            }

            return maxScore;
        }

        /// <summary>
        /// Estimates damage for the scoring above. Callers always pass at least one actor, which
        /// First requires.
        /// </summary>
        private float GetPayloadMaxDamage(Vector3 sourceActorPos, DamagePayload payload, IEnumerable<TacticalActorBase> targetActors, Weapon sourceWeapon = null)
        {
            // For line, arc and melee delivery, only the first target is scored, using that
            // actor's AI damage score.
            if (payload.DamageDeliveryType == DamageDeliveryType.DirectLine || payload.DamageDeliveryType == DamageDeliveryType.Parabola || payload.DamageDeliveryType == DamageDeliveryType.Melee)
            {
                TacticalActorBase targetActor = targetActors.First();
                float payloadScore = payload.GetPayloadAiDamageScore(targetActor);
                AnimationCurve curve = Def.IsOverwatch
                    ? targetActor.SharedData.AISettingsDef.OverwatchDamageFalloffByWeaponSpread
                    : targetActor.SharedData.AISettingsDef.DamageFalloffByWeaponSpread;
                
                // Distance falloff is applied only when a weapon is given, which is only the shoot
                // path. It uses the target's normal or overwatch curve.
                if (sourceWeapon != null)
                {
                    payloadScore *= sourceWeapon.GetDamageModifierForDistance(targetActor, (targetActor.Pos - sourceActorPos).magnitude, curve);
                }

                return payloadScore;
            }
            else
            {
                // For other delivery types the scores of all targets are summed. For example,
                // three enemies at 40 each give 120, before the MaxDamage clamp.
                float maxDamageScore = 0;
                foreach (TacticalActorBase targetActor in targetActors)
                {
                    float payloadScore = payload.GetPayloadAiDamageScore(targetActor);
                    maxDamageScore += payloadScore;
                }

                return maxDamageScore;
            }
        }
    }
}
