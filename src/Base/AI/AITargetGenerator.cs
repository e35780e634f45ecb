/*
 * Abstract base for target generators, instantiated from defs; FillTargets receives the previous
 * stage's generator and scored targets and fills the candidate list.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Defs;

namespace Base.AI
{
    public abstract class AITargetGenerator : Defineable
    {
        public BaseDef BaseDef { get; set; }
        
        public void Init(BaseDef def, DefRepository repo)
        {
            BaseDef = def;
        }
        
        public abstract IEnumerator<NextUpdate> FillTargets(AIFaction faction, IAIActor actor, object context, AITargetGenerator prevGen, IList<AIScoredTarget> prevGenTargets, IList<AIScoredTarget> targets);
    }
}
