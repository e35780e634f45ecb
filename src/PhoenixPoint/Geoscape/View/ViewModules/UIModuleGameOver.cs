/*
 * A UI module whose BackToMainMenu calls the OnBackToMainMenu callback and does nothing when none
 * is set.
 */
using Base.Core;
using Base.UI;
using PhoenixPoint.Common.Core;
using System;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleGameOver : UIModuleBehavior
    {
        public Action OnBackToMainMenu;
        public void BackToMainMenu()
        {
            this.OnBackToMainMenu?.Invoke();
        }
    }
}
