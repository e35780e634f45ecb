using PhoenixPoint.Tactical.Entities;
using UnityEngine;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base.AI.Defs;
using Base.AI;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Tactical;
using System.Linq;


namespace PhoenixPoint.Tactical.AI.ConsiderationCombiners
{
    [CreateAssetMenu(fileName = "WeightedAddition_AIConsiderationCombinerDef", menuName = "Defs/AI/Consideration Combiners/WeightedAddition_AIConsiderationCombinerDef")]
    [DefTarget(typeof(AIWeightedAdditionConsiderationCombiner))]
    public class AIWeightedAdditionConsiderationCombinerDef : AIConsiderationCombinerDef
    {
    }
    
    public class AIWeightedAdditionConsiderationCombiner : AIConsiderationCombiner
    {
        /// <summary>
        /// No one score settles a sum, so every consideration is scored.
        /// </summary>
        public override bool CanEarlyExit()
        {
            return false;
        }

        /// <summary>
        /// Adds the scores, each weighted by one over their count, so a near-zero score lowers the
        /// result by its share instead of zeroing it: 1 and 0 give 0.5. No scores give 1, as the
        /// multiply combiner does.
        /// </summary>
        public override float GetCombinedScore()
        {
            float sum = 0f;
            foreach (float score in _scores)
            {
                sum += score;
            }
            return _scores.Count > 0 ? sum / _scores.Count : 1f;
        }
    }
}
