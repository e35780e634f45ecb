/*
 * Abstract base for defs instantiated as scoring considerations.
 */
using Base.Defs;

namespace Base.AI.Defs
{
    public abstract class AIConsiderationDef : BaseDef
    {
    }
}
