/*
 * Pairs a consideration def with the curve that reshapes its score.
 */
using System;
using UnityEngine;

namespace Base.AI.Defs
{
    [Serializable]
    public class AIAdjustedConsideration
    {
        public AnimationCurve ScoreCurve;
        public AIConsiderationDef Consideration;
    }
}
