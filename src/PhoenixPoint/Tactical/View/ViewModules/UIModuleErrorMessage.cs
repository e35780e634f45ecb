/*
 * Shows or clears a single error line. ShowErrorMessage sets the text and turns on the object and
 * its background Image, and Reset empties the text and turns both off. Awake must run first to
 * bind the text and fetch the background.
 */
using Base.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewModules
{
    public class UIModuleErrorMessage : Base.UI.UIModuleBehavior
    {
        [Bind] private Text _errorText;
        
        private Image _errorBackground;
        
        public void Awake()
        {
            Binder.BindFields(this, gameObject);
            _errorBackground = GetComponent<Image>();
        }

        public void ShowErrorMessage(string error)
        {
            _errorText.text = error;
            gameObject.SetActive(true);
            _errorBackground.enabled = true;
        }

        public void Reset()
        {
            _errorText.text = string.Empty;
            gameObject.SetActive(false);
            _errorBackground.enabled = false;
        }
    }
}
