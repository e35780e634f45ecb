/*
 * Level result wrapping the level params to restart the game with.
 */
using Base.Levels;
using PhoenixPoint.Common.Core;

namespace PhoenixPoint.Common.Levels.Params
{
    public class RestartGameResult : ILevelParams
    {
        public ILevelParams RestartGameParams;
    }
}
