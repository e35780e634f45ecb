/*
 * Runs the end-of-mission screen: on entry it switches UI and input to "EndScreen" and gives the
 * module a handler that finishes the level and returns to the lobby. ExitState clears that
 * handler.
 */
using Base.Core;
using Base.UI;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Tactical.View.ViewModules;

namespace PhoenixPoint.Tactical.View.ViewStates
{
	internal class UIStateEndScreen : TacticalViewState
    {
        private UIModuleEndScreen _endScreenModule => _tacticalModules.EndScreenModule;

		private void GoBackToMainMenu()
        {
            GameUtl.GameComponent<PhoenixGame>().FinishLevelAndGoToLobby(MenuEnterReason.None);
        }

		protected override void EnterState()
		{
			base.EnterState();
			Context.View.MainUILayer.SetActiveState("EndScreen");
			Context.View.SetInputState("EndScreen");
            this._endScreenModule.BackToMainMenuHandler = this.GoBackToMainMenu;
		}

		protected override void ExitState()
        {
            base.ExitState();
            // Cleared so the module keeps no handler into this state after it has been left.
            _endScreenModule.BackToMainMenuHandler = null;
        }
    }
}
