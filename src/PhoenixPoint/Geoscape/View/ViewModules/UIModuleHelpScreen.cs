/*
 * Shows or hides the help screen image; its exit button both clears the view's help-screen setting
 * and hides the image.
 */
using Base.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleHelpScreen : UIModuleBehavior
    {
        private void Awake()
        {
            this.ExitButton.onClick.AddListener(new UnityAction(this.OnExitButtonClick));
        }

        public void ShowHelpScreen(bool showScreen)
        {
            this.HelpScreenRoot.gameObject.SetActive(showScreen);
        }

        private void OnExitButtonClick()
        {
            // Context must be assigned before the exit button is clicked, because it is used here
            // without a check.
            this.Context.View.SetHelpScreenSetting(false);
            this.HelpScreenRoot.gameObject.SetActive(false);
        }

        public Image HelpScreenRoot;

        public Button ExitButton;

        public GeoscapeViewContext Context;
    }
}
