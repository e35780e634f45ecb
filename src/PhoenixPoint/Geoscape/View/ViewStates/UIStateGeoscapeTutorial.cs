using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    /// <summary>
    /// Shows one tutorial step; confirming it finishes the view's queued switch (leaving the state
    /// and letting the next queued one show) and completes the step, which starts the next
    /// objective.
    /// </summary>
    public class UIStateGeoscapeTutorial : GeoscapeViewState
    {
        private readonly GeoscapeTutorialStep _step;

        protected override bool ProcessBackToPreviousState => false;

        private UIModuleTutorialModal _tutorialModule => _commonModules.TutorialModule;

        public UIStateGeoscapeTutorial(GeoscapeTutorialStep step)
        {
            _step = step;
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("Tutorial");
            Context.View.SetInputState("Tutorial");
            Debug.Log("Geoscape UI State: UIStateGeoscapeTutorial");
            _tutorialModule.SetTutorialStep(_step);
            _tutorialModule.OnConfirm += Confirm;
        }

        protected override void ExitState()
        {
            base.ExitState();
            _tutorialModule.OnConfirm -= Confirm;
        }

        private void Confirm()
        {
            Context.View.FinishQueriedState();
            Context.Level.Tutorial.CompleteStep(_step.StepType);
        }
    }
}
