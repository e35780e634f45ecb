/*
 * Fills the haven details screen for one site by passing the context and site to the info,
 * interaction and facility controllers, and wires the close button to the CloseHavenDetails
 * callback. The facility controller's show and hide events switch the screen's CanvasGroup between
 * fully visible and transparent.
 */
using System;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View.ViewControllers.HavenDetails;
using UnityEngine;
using UnityEngine.Events;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleHavenDetailsScreen : UIModuleBehavior
    {
        private void Start()
        {
            this.HavenFacilityController.OnShowScreen += this.OnHavenScreenShow;
            this.HavenFacilityController.OnHideScreen += this.OnHavenScreenHide;
        }

        public void SetHavenDetails(GeoscapeViewContext context, GeoSite site)
        {
            // Each new site starts fully visible, even if the facility controller last hid the
            // screen.
            this.HideScreenAlpha.alpha = 1f;
            this.HavenInfoController.SetHavenInfo(context, site);
            this.HavenInteractionController.SetHavenInteractions(context, site);
            this.HavenFacilityController.SetHavenFacilities(context, site);
            // Removing before adding keeps a single close listener however often this runs;
            // UnityEvent matches the new delegate by its target and method.
            this.CloseButton.BaseButton.onClick.RemoveListener(new UnityAction(this.OnCloseButtonClicked));
            this.CloseButton.BaseButton.onClick.AddListener(new UnityAction(this.OnCloseButtonClicked));
        }

        public void Deinit()
        {
            // Only the info controller is deinitialised here.
            this.HavenInfoController.Deinit();
        }

        private void OnHavenScreenShow()
        {
            this.HideScreenAlpha.alpha = 1f;
        }

        private void OnHavenScreenHide()
        {
            this.HideScreenAlpha.alpha = 0f;
        }

        private void OnCloseButtonClicked()
        {
            // Does nothing if no owner has assigned CloseHavenDetails.
            Action closeHavenDetails = this.CloseHavenDetails;
            if (closeHavenDetails == null)
            {
                return;
            }
            closeHavenDetails();
        }

        public Action CloseHavenDetails;

        public HavenInfoController HavenInfoController;

        public HavenFacilityController HavenFacilityController;

        public HavenInteractionController HavenInteractionController;

        public CanvasGroup HideScreenAlpha;

        public PhoenixGeneralButton CloseButton;
    }
}
