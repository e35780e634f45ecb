/*
 * An action's starting weight, which also sets its evaluation order, its target-independent
 * early-exit considerations and the ordered stages that score its targets.
 */
using Base.Defs;
using UnityEngine.Serialization;

namespace Base.AI.Defs
{
    [DefTarget(typeof(AIAction))]
    public class AIActionDef : BaseDef
    {
        public float Weight;
        public AIConsiderationCombinerDef ConsiderationCombinerDef;
        [FormerlySerializedAs("Considerations")]
        public AIAdjustedConsideration[] EarlyExitConsiderations;
        public AITargetEvaluation[] Evaluations;
    }
}
