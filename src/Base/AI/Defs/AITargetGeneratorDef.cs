/*
 * Abstract base for defs instantiated as target generators.
 */
using Base.Defs;

namespace Base.AI.Defs
{
    public abstract class AITargetGeneratorDef : BaseDef
    {
    }
}
