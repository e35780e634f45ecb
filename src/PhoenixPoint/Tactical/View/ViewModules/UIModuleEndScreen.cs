/*
 * Forwards a back-to-main-menu request to the assigned handler, and does nothing if none is
 * assigned.
 */
using System;
using Base.UI;

namespace PhoenixPoint.Tactical.View.ViewModules
{
    public class UIModuleEndScreen : UIModuleBehavior
    {
        public Action BackToMainMenuHandler;

        public void BackToMainMenu()
        {
            BackToMainMenuHandler?.Invoke();
        }
    }
}
