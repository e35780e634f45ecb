/*
 * Scores how safe it is for the actor to walk from its current position to the target position. An
 * AI path is computed first, and an incomplete path scores 0. IsVisibleAlongPath samples points
 * along the path and fills a reused set with the enemies that could see the actor at any of them.
 * If none can, the score is 1. Otherwise the score falls with the number of watchers, capped at
 * MaxEnemies, and with CheckOverwatch it is scaled down further by the watchers' summed overwatch
 * damage relative to the actor's health.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    [Base.Defs.DefTarget(typeof(AISafePathConsideration))]
    [CreateAssetMenu(fileName = "SafePath_AIConsiderationDef", menuName = "Defs/AI/Considerations/SafePath_AIConsiderationDef")]
    public class AISafePathConsiderationDef : Base.AI.Defs.AIConsiderationDef
    {
        public bool CheckOverwatch;

        [Base.Utils.PropertyAttributes.EnumMask]
        public ActorType EnemyMask = ActorType.Combatant;

        /// <summary>
        /// This is the watcher count at which the visibility part of the score reaches 0.
        /// </summary>
        public int MaxEnemies = 1;
    }

    public class AISafePathConsideration : Base.AI.AIConsideration
    {
        /// <summary>
        /// The set is reused across calls. IsVisibleAlongPath clears it first, then Evaluate reads
        /// it for the count and for the overwatch pass.
        /// </summary>
        private readonly HashSet<TacticalActor> _enemiesThatCanSeeTheTarget = new HashSet<TacticalActor>();

        public new AISafePathConsiderationDef Def => (AISafePathConsiderationDef) BaseDef;

        public override float Evaluate(Base.AI.IAIActor actor, Base.AI.IAITarget target, object context)
        {
            var tacticalActor = (TacticalActor) actor;
            var tacticalTarget = (TacAITarget) target;

            // The target is only a position. The scored actor itself is checked as if it stood at
            // each point on its own path.
            var targetActor = tacticalActor;
            var targetActorPosition = tacticalTarget.Pos;
            var enemies = tacticalActor.TacticalFaction.AIBlackboard.GetEnemies(targetActor.AIActor.GetEnemyMask(Def.EnemyMask)).OfType<TacticalActor>().ToList();

            var pathRequest = targetActor.TacticalLevel.GetAiPathRequest(targetActor, targetActor.AIActor.MaxPathLength);
            pathRequest.Src = tacticalActor.Pos;
            pathRequest.Dst = targetActorPosition;
            pathRequest.Calculate();

            if (pathRequest.Status != PathStatus.Complete)
            {
                return 0;
            }

            if (IsVisibleAlongPath(pathRequest, targetActor, enemies, _enemiesThatCanSeeTheTarget))
            {
                // Example: with MaxEnemies 2, three watchers clamp to 2, so fact is 1 - 2/2 = 0;
                // one watcher gives 0.5.
                var enemiesThatCanSeeTheTargetCount = Base.Global.ClampHigh(_enemiesThatCanSeeTheTarget.Count, Def.MaxEnemies);

                var fact = 1 - enemiesThatCanSeeTheTargetCount / (float) Def.MaxEnemies;
                // Once the path is fully exposed, overwatch cannot lower the score further, so
                // that pass is skipped.
                if (fact < 0.0001f)
                {
                    return fact;
                }

                if (Def.CheckOverwatch)
                {
                    float overwatchDamage = 0;
                    foreach (var watcher in _enemiesThatCanSeeTheTarget)
                    {
                        // Only watchers that currently have an overwatch status add damage.
                        if (watcher.Status.GetStatus<OverwatchStatus>() != null)
                        {
                            var selectedWeapon = watcher.Equipments.SelectedWeapon;
                            float maxDamage;
                            if (selectedWeapon != null)
                            {
                                // This is the maximum damage the watcher's selected weapon could
                                // deal to this actor as an overwatch attack. A watcher with no
                                // selected weapon adds 0.
                                maxDamage = selectedWeapon.GetMaxDamage(targetActor, AttackType.Overwatch);
                            }
                            else
                            {
                                maxDamage = 0f;
                            }

                            overwatchDamage += maxDamage;
                        }
                    }

                    if (overwatchDamage > 0)
                    {
                        var targetActorHealthMax = (float) targetActor.Health.Value;
                        var cappedDamage = Base.Global.ClampHigh(overwatchDamage, targetActorHealthMax);
                        // Damage is capped at Health.Value. Example: fact 0.5 and 30 damage
                        // against 60 health gives 0.5 × (1 - 0.5) = 0.25; damage at or above
                        // health gives 0.
                        fact *= 1f - cappedDamage / targetActorHealthMax;
                    }
                }

                return fact;
            }

            return 1;
        }

        private bool IsVisibleAlongPath(Base.Levels.PathRequest pathRequest, TacticalActor targetActor, List<TacticalActor> enemies, HashSet<TacticalActor> enemiesThatCanSeeTheTarget)
        {
            enemiesThatCanSeeTheTarget.Clear();
            foreach (var point in AIUtil.GetPointsAlongPath(pathRequest))
            {
                foreach (var enemy in enemies)
                {
                    // Tests line of sight from the enemy's current position to the actor placed at
                    // this path point.
                    if (TacticalFactionVision.CheckVisibleLineBetweenActors(enemy, enemy.Pos, targetActor, false, point))
                    {
                        enemiesThatCanSeeTheTarget.Add(enemy);
                        // Returns early once every enemy has been found, since further points
                        // cannot add anyone.
                        if (enemiesThatCanSeeTheTarget.Count == enemies.Count)
                        {
                            return true;
                        }
                    }
                }
            }

            // An empty enemy list, or no sighting anywhere, returns false, which makes Evaluate
            // return 1.
            return enemiesThatCanSeeTheTarget.Count > 0;
        }
    }
}
