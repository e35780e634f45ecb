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
        public override bool CanEarlyExit()
        {
            return _scores.Any((float score) => score < 0.0001f);
        }

        /// <summary>
        /// This multiplies the scores exactly like the multiply combiner and applies no weights, so
        /// a near-zero score forces the result to near zero. That is why an early exit is allowed.
        /// </summary>
        public override float GetCombinedScore()
        {
            float product = 1f;
            foreach (float score in _scores)
            {
                product *= score;
            }
            return product;
        }
    }
}
