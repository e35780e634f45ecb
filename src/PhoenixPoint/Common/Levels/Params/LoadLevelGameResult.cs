/*
 * Level result that wraps the scene binding of the level to load, set through its constructor. It
 * only stores the binding reference it is given.
 */
using Base.Levels;

namespace PhoenixPoint.Common.Levels.Params
{
    public class LoadLevelGameResult : ILevelParams
    {
        public LevelSceneBinding LevelSceneBinding;

        public LoadLevelGameResult(LevelSceneBinding levelSceneBinding)
        {
            this.LevelSceneBinding = levelSceneBinding;
        }
    }
}
