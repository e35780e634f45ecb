using System;

namespace Base.Utils
{
    /// <summary>
    /// Definition of an animator state for an actor.
    /// </summary>
    [Serializable]
    public struct AnimatorState
    {
        /// <summary>
        /// Layer on the animator.
        /// </summary>
        public int Layer;
        /// <summary>
        /// State within that layer.
        /// </summary>
        public int State;
    }
}
