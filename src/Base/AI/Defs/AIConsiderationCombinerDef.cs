/*
 * Def from which an action's consideration combiner is instantiated.
 */
using Base.AI.Defs;
using Base.Defs;

namespace Base.AI.Defs
{
    [DefTarget(typeof(AIConsiderationCombiner))]
    public class AIConsiderationCombinerDef : BaseDef
    {
    }
}
