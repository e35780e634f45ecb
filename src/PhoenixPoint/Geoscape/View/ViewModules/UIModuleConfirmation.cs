/*
 * Shows a confirmation panel and reports the player's choice back to the caller. Init makes the
 * panel visible, sets its three texts and attaches one click listener to each button. OK calls the
 * confirm callback with true and the caller's data object, and Cancel calls the cancel callback
 * with false and the same object. Either button then calls Close, which removes the listeners and
 * hides the panel. Each Init should be followed by a Close before the next Init.
 */
using System;
using Base.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleConfirmation : UIModuleBehavior
    {
        [LinkableUIAsset]
        public Localize ConfirmationMsg;

        [LinkableUIAsset]
        public Button OkButton;

        [LinkableUIAsset]
        public Button CancelButton;

        [LinkableUIAsset]
        public Localize OkButtonText;

        [LinkableUIAsset]
        public Localize CancelButtonText;

        [LinkableUIAsset]
        public GameObject MainModule;

        public LocalizedTextBind OkTextTerm;

        public LocalizedTextBind CancelTextTerm;

        private void Awake()
        {
            // The panel starts hidden and is only shown by Init.
            this.MainModule.SetActive(false);
        }

        /// <summary>
        /// Sets the button labels from the okText and cancelText keys. A null callback is skipped,
        /// and the button still closes the panel.
        /// </summary>
        public void Init(object data, Action<bool, object> confirmCallback, Action<bool, object> cancelCallback, LocalizedTextBind confirmationMsg, LocalizedTextBind okText, LocalizedTextBind cancelText)
        {
            this.MainModule.SetActive(true);
            // The lambdas capture data and the callbacks, so each click reports the values from
            // the Init call that attached it.
            this.OkButton.onClick.AddListener(delegate()
            {
                Action<bool, object> confirmCallback3 = confirmCallback;
                if (confirmCallback3 != null)
                {
                    confirmCallback3(true, data);
                }
                this.Close();
            });
            this.CancelButton.onClick.AddListener(delegate()
            {
                Action<bool, object> cancelCallback2 = cancelCallback;
                if (cancelCallback2 != null)
                {
                    cancelCallback2(false, data);
                }
                this.Close();
            });
            this.OkButtonText.SetTerm(okText.LocalizationKey);
            this.CancelButtonText.SetTerm(cancelText.LocalizationKey);
            this.ConfirmationMsg.SetTerm(confirmationMsg.LocalizationKey);
        }

        /// <summary>
        /// Same as the other overload, except the button labels come from the OkTextTerm and
        /// CancelTextTerm set on the component.
        /// </summary>
        public void Init(object data, Action<bool, object> confirmCallback, Action<bool, object> cancelCallback, LocalizedTextBind confirmationMsg)
        {
            this.MainModule.SetActive(true);
            this.OkButton.onClick.AddListener(delegate()
            {
                Action<bool, object> confirmCallback3 = confirmCallback;
                if (confirmCallback3 != null)
                {
                    confirmCallback3(true, data);
                }
                this.Close();
            });
            this.CancelButton.onClick.AddListener(delegate()
            {
                Action<bool, object> cancelCallback2 = cancelCallback;
                if (cancelCallback2 != null)
                {
                    cancelCallback2(false, data);
                }
                this.Close();
            });
            this.ConfirmationMsg.SetTerm(confirmationMsg.LocalizationKey);
            this.OkButtonText.SetTerm(this.OkTextTerm.LocalizationKey);
            this.CancelButtonText.SetTerm(this.CancelTextTerm.LocalizationKey);
        }

        public void Close()
        {
            // Removing every listener here stops the next Init's buttons from also running this
            // call's callbacks. Without it, one click would fire the callbacks twice.
            this.OkButton.onClick.RemoveAllListeners();
            this.CancelButton.onClick.RemoveAllListeners();
            this.MainModule.SetActive(false);
        }
    }
}
