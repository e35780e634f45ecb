/*
 * Level result holding a quit flag and the reason for entering the menu.
 */
using Base.Levels;

namespace PhoenixPoint.Common.Levels.Params
{
    public class QuitGameResult : ILevelParams
    {
        public bool QuitGame;
        public MenuEnterReason MenuEnterReason;
    }
}
