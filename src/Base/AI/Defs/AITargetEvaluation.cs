/*
 * One scoring stage of an action: a generator with an optional fallback, considerations applied to
 * each candidate, and the settings for filtering the stage's results.
 */
using System;
using UnityEngine;

namespace Base.AI.Defs
{
    [Serializable]
    public class AITargetEvaluation
    {
        [Tooltip("Generates targets for evaluation.\n\rIf no targets are generated there is a fallback target generator which is more likely to generate targets, but is not as optimized")]
        public AITargetGeneratorDef TargetGeneratorDef;
        [Tooltip("Used only if the default target generator doesn't generate any targets")]
        public AITargetGeneratorDef FallbackTargetGeneratorDef;
        public AIAdjustedConsideration[] Considerations;
        /// <summary>
        /// With both percentages at 1, the filter keeps every scored target, because the score
        /// floor is zero and the count floor is the whole list.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float TopScoresToConsiderPerc = 1.0f;
        [Range(0.0f, 1.0f)]
        public float MinNumberOfTargetsPerc = 1.0f;
        public int MinNumberOfTargets = 10;
    }
}
