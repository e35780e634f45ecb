/*
 * Shows the game-over screen: on entry it switches to the GameOver UI layer and the None input
 * state, requests a game pause, and makes the module's back-to-main-menu action finish the level
 * and go to the lobby.
 */
using System;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Geoscape.View.ViewModules;
using Base.Core;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    public class UIStateGameOver : GeoscapeViewState
    {
        public UIModuleGameOver GameOverModule => this._geoscapeModules.GameOverModule;

        protected override void EnterState()
        {
            this.Context.View.MainUILayer.SetActiveState("GameOver");
            this.Context.View.SetInputState("None");
            this.Context.View.RequestGamePause();
            this.GameOverModule.OnBackToMainMenu = new Action(this.ExitGeoscape);
            base.EnterState();
        }

        private void ExitGeoscape()
        {
            GameUtl.GameComponent<PhoenixGame>().FinishLevelAndGoToLobby(MenuEnterReason.None);
        }
    }
}
