/*
 * Level result holding the scene binding of the tactical level to play.
 */
using Base.Levels;

namespace PhoenixPoint.Common.Levels.Params
{
    public class PlayTacticalGameLevelResult : ILevelParams
    {
        public LevelSceneBinding LevelSceneBinding;
    }
}
