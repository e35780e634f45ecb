/*
 * Shows the license agreement panel and reports the player's choice through LicenseAccepted: true
 * for accept, false for reject. From the agreement the player can open the terms of service or the
 * privacy policy text. While either is open, accept and reject are hidden, and a back button
 * returns to the agreement by calling ShowLicenseAgreement again, which resets the panel's layout.
 */
using Base;
using Base.Input;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Home.View.ViewModules
{
    public class UIModuleLicenseAgreement : UIModuleBehavior
    {
        public int LicenseVersion = 1;

        /// <summary>
        /// Invoked with a null check, so with no listener assigned, accept and reject do nothing.
        /// </summary>
        public Action<bool> LicenseAccepted;

        [Header("Linkable objects")]
        [LinkableUIAsset]
        public GameObject LicensePanel;
        [LinkableUIAsset]
        public Button AcceptButton;
        [LinkableUIAsset]
        public Button RejectButton;
        [LinkableUIAsset]
        public Button TermsOfServiceButton;
        [LinkableUIAsset]
        public GameObject TermsOfServiceTextPanel;
        [LinkableUIAsset]
        public VerticalScrollRectScroller TermsOfServiceScroller;
        [LinkableUIAsset]
        public Button PrivacyPolicyButton;
        [LinkableUIAsset]
        public GameObject PrivacyPolicyTextPanel;
        [LinkableUIAsset]
        public VerticalScrollRectScroller PrivacyPolicyScroller;
        [LinkableUIAsset]
        public Button BackToAgreementButton;

        void Awake()
        {
            // The panel starts hidden and appears only when ShowLicenseAgreement is called with
            // true.
            LicensePanel.gameObject.SetActive(false);

            AcceptButton.onClick.AddListener(AcceptButtonClicked);
            RejectButton.onClick.AddListener(RejectButtonClicked);
            TermsOfServiceButton.onClick.AddListener(ReadTermsOfService);
            PrivacyPolicyButton.onClick.AddListener(ReadPrivacyPolicy);
            BackToAgreementButton.onClick.AddListener(BackToAgreementMenu);
        }

        public void ShowLicenseAgreement(bool showLicenseAgreement, InputController inputController = null)
        {
            // The scrollers are set up only when a controller is passed. BackToAgreementMenu
            // passes none, so the earlier setup is kept.
            if (inputController != null)
            {
                TermsOfServiceScroller.Init(inputController);
                PrivacyPolicyScroller.Init(inputController);
            }

            // Every call restores the agreement view whatever was open before: both text panels
            // hidden, accept and reject shown, and back hidden.
            LicensePanel.gameObject.SetActive(showLicenseAgreement);
            TermsOfServiceTextPanel.gameObject.SetActive(false);
            PrivacyPolicyTextPanel.gameObject.SetActive(false);

            AcceptButton.gameObject.SetActive(true);
            RejectButton.gameObject.SetActive(true);
            BackToAgreementButton.gameObject.SetActive(false);
        }

        private void AcceptButtonClicked()
        {
            LicenseAccepted?.Invoke(true);
        }

        private void RejectButtonClicked()
        {
            LicenseAccepted?.Invoke(false);
        }

        /// <summary>
        /// Opening one text panel closes the other, so at most one of them is visible at a time.
        /// </summary>
        private void ReadTermsOfService()
        {
            TermsOfServiceTextPanel.gameObject.SetActive(true);
            PrivacyPolicyTextPanel.gameObject.SetActive(false);

            BackToAgreementButton.gameObject.SetActive(true);
            AcceptButton.gameObject.SetActive(false);
            RejectButton.gameObject.SetActive(false);
        }

        private void ReadPrivacyPolicy()
        {
            PrivacyPolicyTextPanel.gameObject.SetActive(true);
            TermsOfServiceTextPanel.gameObject.SetActive(false);

            BackToAgreementButton.gameObject.SetActive(true);
            AcceptButton.gameObject.SetActive(false);
            RejectButton.gameObject.SetActive(false);
        }

        private void BackToAgreementMenu()
        {
            ShowLicenseAgreement(true);
        }
    }
}
