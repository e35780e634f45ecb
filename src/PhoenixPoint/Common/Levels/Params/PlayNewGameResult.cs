/*
 * Level result holding the scene binding used to start a new game.
 */
using Base.Levels;

namespace PhoenixPoint.Common.Levels.Params
{
    public class PlayNewGameResult : ILevelParams
    {
        public LevelSceneBinding LevelSceneBinding;
    }
}
