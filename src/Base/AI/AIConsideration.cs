/*
 * Base class for AI considerations: Init stores the def, and subclasses return a float score for
 * an actor and a target, with an untyped context object.
 */
using Base.AI.Defs;
using Base.Defs;

namespace Base.AI
{
    public abstract class AIConsideration : Defineable
    {
        public BaseDef BaseDef
        {
            get;
            set;
        }            
        
        public virtual void Init(BaseDef def, DefRepository repo)
        { 
            BaseDef = def;
        }      

        public abstract float Evaluate(IAIActor actor, IAITarget target, object context);
    }
}
