/*
 * Collects per-consideration scores and leaves their combination to subclasses: Reset clears the
 * list, AddScore appends to it, and GetCombinedScore and CanEarlyExit read it.
 * AIScoredTargetComparer orders scored targets for sorting.
 */
using System.Collections.Generic;
using Base.AI.Defs;
using Base.Defs;

namespace Base.AI
{
    public abstract class AIConsiderationCombiner : Defineable
    {
        protected List<float> _scores = new List<float>();
        
        public BaseDef BaseDef
        {
            get;
            set;
        }
        
        public AIConsiderationCombinerDef AIConsiderationCombinerDef => (AIConsiderationCombinerDef) BaseDef;

        public void Init(BaseDef def, DefRepository repo)
        {
            BaseDef = def;
        }

        public void Reset()
        {
            _scores.Clear();
        }
        
        public void AddScore(float score)
        {
            _scores.Add(score);
        }

        public abstract float GetCombinedScore();
        public abstract bool CanEarlyExit();
    }

    public class AIScoredTargetComparer : IComparer<AIScoredTarget>
    {
        /// <summary>
        /// Compares y to x, so sorting puts higher scores first, e.g. a target scored 0.9 comes
        /// before one scored 0.4.
        /// </summary>
        public int Compare(AIScoredTarget x, AIScoredTarget y)
        {
            return y.Score.CompareTo(x.Score);
        }
    }
}
