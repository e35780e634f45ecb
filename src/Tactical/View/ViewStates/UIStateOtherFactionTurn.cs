/*
 * Shows the tactical UI while a faction the player doesn't control takes its turn. Entering
 * switches the main UI layer and the input state, sets the overwatch visuals and announces the
 * current faction through the message module. Updates then poll until the player regains control.
 */
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.View.ViewModules;
using PhoenixPoint.Tactical.View.ViewStates;
using Base.Eventus;
using Base.UI;

namespace Tactical.View.ViewStates
{
    public class UIStateOtherFactionTurn : TacticalViewState
    {
        private UIModuleOtherPlayerMessageModule _otherPlayerMessageModule => this._tacticalModules.OtherPlayerMessageModule;

        protected override void EnterState()
        {
            TacticalFaction currentFaction = Context.LevelController.CurrentFaction;
            Context.View.MainUILayer.SetActiveState("OtherPlayerTurn");
            Context.View.SetInputState("CharacterSelected");
            Context.View.SetOverwatchVisuals(false, false, true);

            // A faction with no living actors gets no TurnStart event, but its turn is still
            // announced below.
            if (currentFaction.HasAliveActors<TacticalActor>())
            {
                Context.Eventus.RaiseEvent("TurnStart",
                    new TacFactionEventContext(this, currentFaction.TacticalFactionDef));
            }

            _otherPlayerMessageModule.SetNextFactionTurn(currentFaction.TacticalFactionDef, false);
        }

        protected override void UpdateState()
        {
            // This is checked on every update rather than on an event. On the first update where
            // the current faction is player-controlled, the view switches to the initial state
            // with the ClearStackAndPush action.
            if (Context.LevelController.CurrentFaction.IsControlledByPlayer)
            {
                SwitchToState(new UIStateInitial(true), StateStackAction.ClearStackAndPush);
            }
        }
    }
}
