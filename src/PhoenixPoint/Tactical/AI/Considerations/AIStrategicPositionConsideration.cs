/*
 * Scores a candidate position by where it puts the actor relative to its own faction and to the
 * known enemies. The allies' centroid is computed with the actor moved to the candidate. An
 * offensive score measures how close each enemy is to that centroid, and a defensive score
 * measures how far the candidate is from the enemies' centroid. The def's multipliers blend the
 * two into one score.
 */
using Base.AI;
using Base.AI.Defs;
using Base.Defs;
using Base.Utils.PropertyAttributes;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    [DefTarget(typeof(AIStrategicPositionConsideration))]
    [CreateAssetMenu(fileName = "AIStrategicPositionConsiderationDef", menuName = "Defs/AI/Considerations/AIStrategicPositionConsiderationDef")]
    public class AIStrategicPositionConsiderationDef : AIConsiderationDef
    {
        [EnumMask]
        public ActorType EnemyMask = ActorType.All;
        
        /// <summary>
        /// Forwarded to the blackboard's enemy query.
        /// </summary>
        public bool checkFactionKnowledge = true;
        
        /// <summary>
        /// Weight of the defensive score in the final weighted mean; with both weights at 1 the
        /// result is the plain average of the two scores.
        /// </summary>
        [FormerlySerializedAs("DefenseMult")]
        public float DefenseMultiplier = 1f;
        
        /// <summary>
        /// Weight of the offensive score in the same mean.
        /// </summary>
        [FormerlySerializedAs("OffenseMult")]
        public float OffenseMultiplier = 1f;
    }
    public class AIStrategicPositionConsideration : AIConsideration
    {
        private AIStrategicPositionConsiderationDef Def
        {
            get { return (AIStrategicPositionConsiderationDef)BaseDef; }
        }
        
        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            TacticalActor tacticalActor = (TacticalActor)actor;
            TacAITarget tacAITarget = (TacAITarget)target;
            
            IEnumerable<TacticalActorBase> enemies = tacticalActor.TacticalFaction.AIBlackboard.GetEnemies(tacticalActor.AIActor.GetEnemyMask(Def.EnemyMask), Def.checkFactionKnowledge);
            if (!enemies.Any())
            {
                // With no known enemies, every position scores the maximum of 1.
                return 1f;
            }
            IEnumerable<TacticalActorBase> factionActors = tacticalActor.TacticalFaction.Actors;

            // Find the centroid of the faction
            int count = 0;
            float sumX = 0f;
            float sumZ = 0f;
            foreach (TacticalActorBase tacticalActorBase in factionActors)
            {
                // The actor is counted at the candidate position rather than where it stands, so
                // the centroid reflects the formation after the move.
                if (tacticalActorBase == tacticalActor)
                {
                    sumX += tacAITarget.Pos.x;
                    sumZ += tacAITarget.Pos.z;
                }
                else
                {
                    sumX += tacticalActorBase.Pos.x;
                    sumZ += tacticalActorBase.Pos.z;
                }
                count++;
            }

            // The centroid uses x and z only, with y set to 0, while the distances below are full
            // 3D magnitudes, so heights enter them.
            Vector3 centroidAllies = new Vector3(sumX / (float)count, 0f, sumZ / (float)count);
            
            // Calculate the average distance to the centroid for all faction
            float avgDistanceToCentroidAllies = 0f;
            foreach (TacticalActorBase tacticalActorBase in factionActors)
            {
                if (tacticalActorBase == tacticalActor)
                {
                    avgDistanceToCentroidAllies += (tacAITarget.Pos - centroidAllies).magnitude;
                }
                else
                {
                    avgDistanceToCentroidAllies += (tacticalActorBase.Pos - centroidAllies).magnitude;
                }
            }
            // Average spread of the faction around its centroid. It sets the distance at which an
            // enemy's offensive term is neutral.
            avgDistanceToCentroidAllies /= (float)count;
            
            
            // Find the centroid of the enemies
            sumX = 0f;
            sumZ = 0f;
            int enemyCount = 0;

            // Average their distance to the centroid of allies.
            // Have closest one give more points and lower the score the further away they are.
            float sumOfNormilizedDistances = 0f;
            float enemyNetScore = 0f;
            float maxRange = 50f;
            float maxAngle = Mathf.PI ;
            Vector3 centroidEnemies;
            float distanceToCentroidEnemies;
            
            foreach (TacticalActorBase tacticalActorBase in enemies)
            {
                float importance = AIUtil.GetEnemyWeight(tacticalActor.TacticalFaction.AIBlackboard, tacticalActorBase);
                distanceToCentroidEnemies = (tacticalActorBase.Pos - centroidAllies).magnitude;
                // Each enemy term is f(d)/f(0) times its importance, where f(d) = 1 - atan((d -
                // spread)/10)/(π/2), d is the distance to the allies' centroid, and 10 =
                // maxRange/5. f falls from near 2 to near 0 as d grows and equals 1 at d = spread.
                // Dividing by f(0) makes an enemy at the centroid score 1. For example, a spread
                // of 10 gives f(0) = 1.5, so enemies at 10 and 20 score about 0.67 and 0.33.
                sumOfNormilizedDistances += ((-Mathf.Atan( (distanceToCentroidEnemies - avgDistanceToCentroidAllies) /(maxRange/5)))/(maxAngle/2)+1) / ((-Mathf.Atan( (0 - avgDistanceToCentroidAllies) /(maxRange/5)))/(maxAngle/2)+1) * importance;
                // Total importance, used below to turn the sum into an importance-weighted
                // average.
                enemyNetScore += importance;

                sumX += tacticalActorBase.Pos.x;
                sumZ += tacticalActorBase.Pos.z;
                enemyCount++;
            }
            centroidEnemies = new Vector3(sumX / (float)enemyCount, 0f, sumZ / (float)enemyCount);
            
            // Calculate the average distance to the centroid for all enemies
            float avgDistanceToCentroidEnemies = 0f;
            foreach (TacticalActorBase tacticalActorBase in enemies)
            {
                avgDistanceToCentroidEnemies += (tacticalActorBase.Pos - centroidEnemies).magnitude;
            }

            // A single enemy has zero spread. Setting 0.001 avoids dividing by zero, so any
            // candidate more than 0.001 from that enemy gets the full defensive score.
            if (enemyCount == 1)
            {
                avgDistanceToCentroidEnemies = 0.001f;
            }
            avgDistanceToCentroidEnemies /= (float)enemyCount;

            // If every enemy has importance 0, this is 0/0, which gives NaN and is caught by the
            // check below.
            float offensiveScore = sumOfNormilizedDistances / enemyNetScore;
            // Distance from the candidate to the enemy centroid, measured in units of the enemies'
            // spread and capped at 1. For example, a spread of 4 and a distance of 2 give 0.5.
            float defensiveScore = Mathf.Min(1f, (tacAITarget.Pos - centroidEnemies).magnitude / avgDistanceToCentroidEnemies);
            
            
            float combinedScore = ((offensiveScore * Def.OffenseMultiplier) + (defensiveScore * Def.DefenseMultiplier)) / (Def.OffenseMultiplier + Def.DefenseMultiplier);
            
            // NaN also appears when both multipliers are 0. Such positions are logged with every
            // intermediate value and score 0.
            if (float.IsNaN(combinedScore))
            {
                Debug.Log("enemyScore: " + sumOfNormilizedDistances + "\nenemyNetScore: " + enemyNetScore + "\ntacTargetPosition: " + tacAITarget.Pos + "\ncentroidEnemies: " + centroidEnemies + "\navgDistanceToCentroidEnemies: " + avgDistanceToCentroidEnemies + "\ncentroidAllies: " + centroidAllies + "\navgDistanceToCentroidAllies: " + avgDistanceToCentroidAllies + "\nalliesCount: " + count + "\nenemiesCount: " + enemyCount + "\nDefOffenseMultiplier: " + Def.OffenseMultiplier + "\nDefDefenseMultiplier: " + Def.DefenseMultiplier + "\noffensiveScore: " + offensiveScore + "\ndefensiveScore: " + defensiveScore + "\n");
                return 0f;
            }
            
            return combinedScore;
        }
    }
}
