/*
 * Base class for AI actions configured by a def: Init stores the def, ActionDef casts it to
 * AIActionDef, and subclasses run as a Timing coroutine against a scored target.
 */
using System.Collections.Generic;
using Base.AI.Defs;
using Base.Core;
using Base.Defs;

namespace Base.AI
{
    public abstract class AIAction : Defineable
    {
        public AIActionDef ActionDef => (AIActionDef) BaseDef;
        
        public BaseDef BaseDef
        {
            get;
            set;
        }            
        
        public void Init(BaseDef def, DefRepository repo)
        { 
            BaseDef = def;
        }
        
        public abstract IEnumerator<NextUpdate> Execute(AIScoredTarget aiTarget);
    }
}
