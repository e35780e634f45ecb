/*
 * Scores a candidate position for going into overwatch with the target weapon. Actors already in
 * overwatch, or without an enabled overwatch ability for that weapon, score 0. Otherwise each grid
 * direction not blocked by high cover is tried. GetEnemiesInOverwatchFOV counts the enemies within
 * 110% of the weapon's effective range and inside the def's cone for that direction. The best
 * direction's count over the number of known enemies is the score, and that direction's aim and
 * half-cone angle are written onto the AI target.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Base.AI;
using Base.Defs;
using Base.Utils.PropertyAttributes;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Statuses;
using Weapon = PhoenixPoint.Tactical.Entities.Weapons.Weapon;
using Base.AI.Defs;
using PhoenixPoint.Tactical.Levels;
using Base.Utils.Maths;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    public class AIOverwatchConsideration : AIConsideration
    {
        public AIOverwatchConsiderationDef Def => (AIOverwatchConsiderationDef)BaseDef;

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            TacticalActor tacActor = (TacticalActor)actor;
            TacAITarget tacTarget = (TacAITarget)target;
            Weapon weapon = (Weapon)tacTarget.Equipment;

            // An actor already in overwatch gains nothing from choosing it again.
            if (tacActor.Status.GetStatus<OverwatchStatus>() != null)
            {
                return 0;
            }

            // if we are not in overwatch we have to do other way around - check whether that weapon that is possibly in overwatch can achieve a new target
            OverwatchAbility overwatchAbility = tacActor.GetAbility<OverwatchAbility>(weapon);

            // Ignoring "equipment not selected" lets a weapon that is not currently in hand still
            // qualify.
            if (overwatchAbility == null || !overwatchAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreEquipmentNotSelected))
            {
                return 0;
            }

            var enemies = tacActor.TacticalFaction.AIBlackboard.GetEnemies(tacActor.AIActor.GetEnemyMask(Def.EnemyMask), true)
                .ToList();

            // This early return also protects the division at the end from a zero count.
            if (enemies.Count == 0)
            {
                return 0;
            }

            int overwatchableCount = 0;
            foreach (var direction in TacticalMap.AllGridDirections)
            {
                var coverDirection = tacActor.TacticalPerception.GetCoverDirection(tacTarget.Pos, direction);
                var coverInfo = tacActor.Map.GetCoverInfoInDirection(tacTarget.Pos, coverDirection, tacActor.TacticalPerception.Height);
                // Directions where the position has high cover are skipped.
                if (coverInfo.CoverType != CoverType.High)
                {
                    // check how many targets are in the vision
                    Vector3 sumPos = Vector3.zero;
                    int overallInOverW = 0;
                    // Enemy offsets are summed so that the overwatch aim can point at their
                    // average.
                    foreach (var enemy in GetEnemiesInOverwatchFOV(tacTarget.Pos, direction, enemies, weapon))
                    {
                        Vector3 dir = enemy.Pos - tacTarget.Pos;
                        sumPos += dir;
                        ++overallInOverW;
                    }

                    // The strict comparison means the first direction with the highest count wins.
                    // If every direction covers 0 enemies, Direction is never set and the score is
                    // 0.
                    if (overwatchableCount < overallInOverW)
                    {
                        overwatchableCount = overallInOverW;
                        // The stored direction is the mean offset to the covered enemies, not the
                        // grid direction. Enemies at offsets (4,0,0) and (0,0,4) give (2,0,2),
                        // normalized to about (0.71,0,0.71).
                        tacTarget.Direction = (sumPos / overallInOverW).normalized;
                        // The half-angle is stored in radians: the default 60-degree cone gives 30
                        // degrees, about 0.52.
                        tacTarget.AngleInRadians = Def.OverwatchFOV / 2.0f * Mathf.Deg2Rad;
                    }
                }
            }

            // The score is the share of all known enemies covered by the single best direction;
            // for example, 2 of 5 gives 0.4.
            return (float)overwatchableCount / enemies.Count;
        }

        /// <summary>
        /// Return all enemies that are possibly visible using OW in the 3D space.
        /// </summary>
        private IEnumerable<TacticalActorBase> GetEnemiesInOverwatchFOV(Vector3 actorPos, Vector3 actorDir, IEnumerable<TacticalActorBase> enemies, Weapon targetWeapon)
        {
            // Enemies are yielded lazily, one at a time, as the caller's loop asks for them.
            foreach (var enemy in enemies)
            {
                Vector3 targetPos = enemy.Pos - actorPos;
                if (targetPos.magnitude <= targetWeapon.WeaponDef.EffectiveRange * 1.1f) // 10% larger than effective range to make him react before he is actually seen
                {
                    // The range test above uses full 3D distance; the height is dropped only
                    // afterwards, so the cone angle is measured horizontally.
                    targetPos.y = 0.0f;
                    // An enemy exactly on the cone edge still counts.
                    if (Vector3.Angle(actorDir, targetPos).LesserThanOrEqualTo(Def.OverwatchFOV / 2.0f))
                    {
                        yield return enemy;
                    }
                }
            }
        }
    }

    [Base.Defs.DefTarget(typeof(AIOverwatchConsideration))]
    [CreateAssetMenu(fileName = "Overwatch_AIConsiderationDef",
        menuName = "Defs/AI/Considerations/Overwatch_AIConsiderationDef")]
    public class AIOverwatchConsiderationDef : AIConsiderationDef
    {
        [EnumMask]
        public ActorType EnemyMask = ActorType.Combatant;
        /// <summary>
        /// This is the full cone width in degrees; half of it is used on each side of the
        /// direction.
        /// </summary>
        public float OverwatchFOV = 60.0f;
    }
}
