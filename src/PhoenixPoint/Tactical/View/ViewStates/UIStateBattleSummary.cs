/*
 * Runs the end-of-mission battle summary screen. On entry it switches the UI layer and input to
 * the summary, gives the module this state's context, points its back-to-geoscape callback at
 * ExitTactical, and initializes it with the viewer faction and mission type. That callback ends
 * the level with the mission result, and leaving the state clears it.
 */
namespace PhoenixPoint.Tactical.View.ViewStates
{
    using Base.Core;
    using Common.Game;
    using Common.Levels.Params;

    /// <summary>View state used solely in UI controlling battle summary module.</summary>
    internal class UIStateBattleSummary : TacticalViewState
    {
        private ViewModules.UIModuleBattleSummary _battleSummaryModule => _tacticalModules.BattleSummaryModule;

        protected override bool ProcessBackToPreviousState => false;

        protected override bool OnInputEvent(Base.Input.InputEvent ev)
        {
            switch (ev.Name)
            {
                // Cancel only stops the summary animations and is reported as handled; every other
                // input event returns false.
                case "Cancel":
                    _battleSummaryModule.StopAnimations();
                    return true;
            }
            return false;
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("BattleSummary");
            Context.View.SetInputState("BattleSummary");
            _battleSummaryModule.Context = Context;
            _battleSummaryModule.BackToGeoscapeHandler = ExitTactical;
            _battleSummaryModule.Initialize(Context.View.ViewerFaction, Context.LevelController.TacMissionDef.MissionData.MissionType);
            _battleSummaryModule.ScrollController.Init(Context.Input);
        }

        protected override void ExitState()
        {
            // Clearing the callback stops the module from calling ExitTactical on a state that has
            // already been left.
            _battleSummaryModule.BackToGeoscapeHandler = null;
            base.ExitState();
        }

        private void ExitTactical()
        {
            GameUtl.GameComponent<PhoenixGame>().FinishLevel(new TacticalGameResult()
            {
                LocalPlayerFaction = Context.View.ViewerFaction.Faction.FactionDef,
                Result = Context.LevelController.GetMissionResult()
            });
        }
    }
}
