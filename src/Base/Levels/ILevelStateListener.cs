/*
 * Listener that receives a level with its previous and new state, and exposes a priority.
 */
using Base.Defs;

namespace Base.Levels
{
    public interface ILevelStateListener
    {
        int LevelListenerPriority { get; }

        void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState);
    }
}
