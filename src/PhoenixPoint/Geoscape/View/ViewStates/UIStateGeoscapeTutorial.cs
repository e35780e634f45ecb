using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    /// <summary>
    /// Shows one tutorial step; confirming it goes back to the previous state.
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
            _tutorialModule.OnConfirm += SwitchToPreviousState;
        }

        protected override void ExitState()
        {
            base.ExitState();
            _tutorialModule.OnConfirm -= SwitchToPreviousState;
        }
    }
}
