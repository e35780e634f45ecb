/*
 * Holds one actor, action and target, with a score built up multiplicatively.
 */
using System;

namespace Base.AI
{
    public class AIScoredTarget
    {
        public IAIActor Actor;
        public AIAction Action;
        public IAITarget Target;
        public float Score;
    }
}
