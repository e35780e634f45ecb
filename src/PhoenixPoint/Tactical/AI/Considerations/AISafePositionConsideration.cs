/*
 * Scores how well protected the target position is, as the product of a cover factor and a
 * visibility factor. A position in a fire voxel scores 0 unless the actor is immune to the fire
 * damage type. Each enemy within VisionRange that could see the actor standing there contributes
 * the cover on that enemy's side. That cover is counted once per distinct cover direction and
 * compared with high cover on every such side. The visibility factor is the share of enemies that
 * cannot see the position, replaced by a configured value when all of them can.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Entities.Statuses;
using Base.Levels;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Mist;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    [Base.Defs.DefTarget(typeof(AISafePositionConsideration))]
    [CreateAssetMenu(fileName = "SafePosition_AIConsiderationDef", menuName = "Defs/AI/Considerations/SafePosition_AIConsiderationDef")]
    public class AISafePositionConsiderationDef : Base.AI.Defs.AIConsiderationDef
    {
        [Base.Utils.PropertyAttributes.EnumMask]
        public ActorType EnemyMask = ActorType.Combatant;

        [Header("Cover Protection")]
        public float HighCoverProtection = 1;

        public float LowCoverProtection = 0.5f;
        public float NoneCoverProtection = 0;

        [Header("Vision")]
        public float VisionRange = float.PositiveInfinity;

        /// <summary>
        /// Used instead of the share formula when every enemy sees the position; the formula would
        /// give 0 in that case.
        /// </summary>
        [Tooltip("Vision Score when visible by all enemies")]
        public float VisionScoreWhenVisibleByAllEnemies = 0.2f;
    }

    public class AISafePositionConsideration : Base.AI.AIConsideration
    {
        public new AISafePositionConsiderationDef Def => (AISafePositionConsiderationDef) BaseDef;

        public override float Evaluate(Base.AI.IAIActor actor, Base.AI.IAITarget target, object context)
        {
            var tacticalActor = (TacticalActor) actor;
            var tacticalTarget = (TacAITarget) target;

            var targetActor = tacticalActor;
            var mapCenteredInPosition = tacticalTarget.Pos;
            var tacticalVoxelMatrix = targetActor.TacticalLevel.VoxelMatrix;

            // The fire check runs only for actors that are not immune to the fire damage type.
            if (false == targetActor.IsImmuneTo(tacticalVoxelMatrix.VoxelMatrixData.FireDamageTypeDef))
            {
                TacticalVoxel targetVoxel = tacticalVoxelMatrix.GetVoxel(tacticalTarget.Pos);

                if (targetVoxel is null)
                {
                    // A missing voxel is logged only inside map bounds. Either way scoring
                    // continues without the fire check.
                    if (tacticalVoxelMatrix.IsPositionInBounds(tacticalTarget.Pos))
                        Debug.LogError($"[ERROR] Voxel at position {tacticalTarget.Pos} is null. This should not happen.");
                }
                else
                {
                    if (targetVoxel.GetVoxelType() == TacticalVoxelType.Fire)
                        return 0.0f;
                }
            }

            // Directions are compared with a vector comparer, so several enemies on the same cover
            // side add that side's cover only once.
            var coverDirs = new HashSet<Vector3>(Vector3EqualityComparer.Default);
            var coverScore = 0f;
            var maxCoverScore = 0f;
            var enemies = 0;
            var notMyCells = 0;
            // Squared range is compared with squared distances. The default infinity lets every
            // enemy pass the range test.
            var visionRangeSqr = Def.VisionRange * Def.VisionRange;
            foreach (var enemy in targetActor.TacticalFaction.AIBlackboard.GetEnemies(targetActor.AIActor.GetEnemyMask(Def.EnemyMask)))
            {
                enemies++;
                if ((tacticalTarget.Pos - enemy.Pos).sqrMagnitude < visionRangeSqr && TacticalFactionVision.CheckVisibleLineBetweenActors(enemy, enemy.Pos, targetActor, checkAllPoints: true, mapCenteredInPosition))
                {
                    // This count is raised before the above/below skip, so such an enemy still
                    // lowers visibility but adds no cover.
                    notMyCells++;
                    var direction = enemy.Pos - tacticalTarget.Pos;
                    // An enemy straight above or below has no horizontal direction to map onto a
                    // cover side.
                    if (Utl.Equals(direction.x, 0) && Utl.Equals(direction.z, 0))
                    {
                        Debug.LogWarning($"Enemy {enemy.name} is in direction {direction} - above/below me {targetActor.name}. This enemy is ignored.", targetActor);
                        continue;
                    }

                    var coverDir = targetActor.TacticalPerception.GetCoverDirection(tacticalTarget.Pos, direction);
                    if (!coverDirs.Contains(coverDir))
                    {
                        var coverInfoInDirection = targetActor.Map.GetCoverInfoInDirection(tacticalTarget.Pos, coverDir, targetActor.TacticalPerception.Height);
                        coverDirs.Add(coverDir);
                        coverScore += GetCoverProtection(coverInfoInDirection.CoverType);
                        // Each new direction adds the high-cover value to the maximum. Example
                        // with defaults: high cover on one side and none on another gives (1 + 0)
                        // / 2 = 0.5.
                        maxCoverScore += Def.HighCoverProtection;
                    }
                }
            }

            var coverFactor = 1f;
            // With no seeing enemy in range the cover factor stays 1.
            if (maxCoverScore > 0)
            {
                coverFactor = coverScore / maxCoverScore;
            }

            var visibilityFactor = 1f;
            if (enemies > 0)
            {
                if (enemies != notMyCells)
                {
                    // Example: 4 enemies with 1 seeing gives 1 - 1/4 = 0.75. With all 4 seeing,
                    // the def value is used instead (default 0.2).
                    visibilityFactor = 1f - notMyCells / (float) enemies;
                }
                else
                {
                    visibilityFactor = Def.VisionScoreWhenVisibleByAllEnemies;
                }
            }

            // More distinct directions than orthogonal grid directions is only logged; the score
            // is still returned.
            if (coverDirs.Count > TacticalMap.OrthogonalGridDirections.Count)
            {
                var cvrDirs = "";
                foreach (var cover in coverDirs)
                {
                    cvrDirs += cover + " ";
                }

                Debug.LogError($"!!! More than {TacticalMap.OrthogonalGridDirections.Count} cover directions calculated by {Def.name}, while evaluating ai actions of {targetActor}: " + cvrDirs, targetActor);
            }

            return coverFactor * visibilityFactor;
        }

        private float GetCoverProtection(CoverType coverType)
        {
            switch (coverType)
            {
                case CoverType.None:
                    return Def.NoneCoverProtection;
                case CoverType.Low:
                    return Def.LowCoverProtection;
                case CoverType.High:
                    return Def.HighCoverProtection;
                default:
                    // Any other enum value throws, which ends the whole evaluation.
                    throw new ArgumentException("Can't get cover protection for invalid CoverType");
            }
        }
    }
}
