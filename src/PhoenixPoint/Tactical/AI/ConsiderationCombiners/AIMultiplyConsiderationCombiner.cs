/*
 * Combines consideration scores by multiplying them, so a single near-zero score drives the result
 * toward zero. For example, 0.5 and 0.8 give 0.4, and no scores at all give 1.
 */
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
    [CreateAssetMenu(fileName = "Multiply_AIConsiderationCombinerDef", menuName = "Defs/AI/Consideration Combiners/Multiply_AIConsiderationCombinerDef")]
    [DefTarget(typeof(AIMultiplyConsiderationCombiner))]
    public class AIMultiplyConsiderationCombinerDef : AIConsiderationCombinerDef
    {
    }

    public class AIMultiplyConsiderationCombiner : AIConsiderationCombiner
    {
        /// <summary>
        /// Reports that scoring can stop as soon as any collected score is below 0.0001, which
        /// counts as zero for the product.
        /// </summary>
        public override bool CanEarlyExit()
        {
            return _scores.Any((float score) => score < 0.0001f);
        }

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
