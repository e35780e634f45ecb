/*
 * Menu level params: the reason the menu was entered, the game modes offered, and whether the
 * continue button shows, which is true by default.
 */
using System;
using Base.Levels;

namespace PhoenixPoint.Common.Levels.Params
{
    [Serializable]
    public class MenuLevelParams : ILevelParams
    {
        public MenuEnterReason EnterReason;
        public GameModeDef[] GameModeDefs;
        public bool ShowContinueButton = true;
    }
}
