/*
 * Runs the Geoscape section bar. Clicking a section button opens that section's view state and
 * pauses the level's timing; clicking the button of the section that is already current goes back
 * to the plain Geoscape view instead. Init must run first: it stores the context and current
 * section that the click handlers, the per-frame badge update and the progress bars all read, and
 * it selects the matching tab. Init also starts a timing callback that refreshes the base,
 * research and manufacturing progress bars about every ten game minutes; Deinit and OnDisable stop
 * it.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleGeoSectionBar : UIModuleBehavior
    {
        /// <summary>
        /// Raised before a section's view state is entered, or when returning to the Geoscape; for
        /// Phoenixpedia it is raised after the state switch instead.
        /// </summary>
        public event Action OnSectionChanged;

        private void Awake()
        {
            // The handlers read _context, which only Init assigns, so Init must run before any of
            // these buttons can be clicked.
            this.PhoenixBasesButton.Button.PointerClicked += this.ActivatePhoenixBasesContent;
            this.GeoscapeButton.Button.PointerClicked += this.ActivateGeoscapeContent;
            this.RosterButton.Button.PointerClicked += this.ActivateRosterContent;
            this.ResearchButton.Button.PointerClicked += this.ActivateResearchContent;
            this.ManufacturingButton.Button.PointerClicked += this.ActivateManufacturingContent;
            this.DiplomacyButton.Button.PointerClicked += this.ActivateDiplomacyContent;
            this.PhoenixpediaButton.Button.PointerClicked += this.ActivatePhoenixpediaContent;
            // Exposed through Buttons in this order, with Geoscape first, which differs from the
            // subscription order above.
            this.Buttons = new GeoscapeSectionController[]
            {
                this.GeoscapeButton,
                this.RosterButton,
                this.PhoenixBasesButton,
                this.ResearchButton,
                this.ManufacturingButton,
                this.DiplomacyButton,
                this.PhoenixpediaButton
            };
        }

        public IEnumerable<GeoscapeSectionController> Buttons { get; private set; }

        public void Show(bool showSections)
        {
            this.SectionsRoot.SetActive(showSections);
        }

        public void ActivatePhoenixBasesContent()
        {
            // Clicking the tab of the section already open toggles back to the Geoscape view,
            // which raises OnSectionChanged itself, so it is not raised twice here.
            if (this._section == UIGeoSection.PhoenixBases)
            {
                this.ActivateGeoscapeContent();
                return;
            }
            Action onSectionChanged = this.OnSectionChanged;
            if (onSectionChanged != null)
            {
                onSectionChanged();
            }
            GeoscapeViewContext context = this._context;
            // Time is paused before the view switches; ActivateGeoscapeContent does not touch
            // Paused itself.
            context.Level.Timing.Paused = true;
            context.View.ToBaseLayoutState(null);
        }

        /// <summary>
        /// Every toggle-back path ends here. Unlike the other handlers it has no current-section
        /// check and does not pause time, so clicking the Geoscape tab always resets the view
        /// state.
        /// </summary>
        public void ActivateGeoscapeContent()
        {
            Action onSectionChanged = this.OnSectionChanged;
            if (onSectionChanged != null)
            {
                onSectionChanged();
            }
            this._context.View.ResetViewState(null);
        }

        public void ActivateRosterContent()
        {
            if (this._section == UIGeoSection.Roster)
            {
                this.ActivateGeoscapeContent();
                return;
            }
            Action onSectionChanged = this.OnSectionChanged;
            if (onSectionChanged != null)
            {
                onSectionChanged();
            }
            GeoscapeViewContext context = this._context;
            context.Level.Timing.Paused = true;
            context.View.ToRosterState(GeoRosterFilterMode.Soldiers, true);
        }

        public void ActivateResearchContent()
        {
            if (this._section == UIGeoSection.Research)
            {
                this.ActivateGeoscapeContent();
                return;
            }
            Action onSectionChanged = this.OnSectionChanged;
            if (onSectionChanged != null)
            {
                onSectionChanged();
            }
            GeoscapeViewContext context = this._context;
            context.Level.Timing.Paused = true;
            context.View.ToResearchState();
        }

        public void ActivateManufacturingContent()
        {
            if (this._section == UIGeoSection.Manufacturing)
            {
                this.ActivateGeoscapeContent();
                return;
            }
            Action onSectionChanged = this.OnSectionChanged;
            if (onSectionChanged != null)
            {
                onSectionChanged();
            }
            GeoscapeViewContext context = this._context;
            context.Level.Timing.Paused = true;
            context.View.ToManufacturingState(null, null, false);
        }

        public void ActivateDiplomacyContent()
        {
            if (this._section == UIGeoSection.Diplomacy)
            {
                this.ActivateGeoscapeContent();
                return;
            }
            Action onSectionChanged = this.OnSectionChanged;
            if (onSectionChanged != null)
            {
                onSectionChanged();
            }
            GeoscapeViewContext context = this._context;
            context.Level.Timing.Paused = true;
            context.View.ToDiplomacyState();
        }

        public void ActivatePhoenixpediaContent()
        {
            if (this._section == UIGeoSection.Phoenixpedia)
            {
                this.ActivateGeoscapeContent();
                return;
            }
            // Here the state switch happens before OnSectionChanged is raised, so subscribers run
            // with the Phoenixpedia state already entered.
            GeoscapeViewContext context = this._context;
            context.Level.Timing.Paused = true;
            context.View.ToPhoenixpediaState();
            Action onSectionChanged = this.OnSectionChanged;
            if (onSectionChanged != null)
            {
                onSectionChanged();
            }
        }

        /// <summary>
        /// Stores the section the view is currently in, which the click handlers compare against
        /// for the toggle-back, and the context that they and Update read.
        /// </summary>
        public void Init(GeoscapeViewContext context, UIGeoSection currentSection)
        {
            this._section = currentSection;
            this._context = context;
            // A section value with no case here leaves the tab selection unchanged.
            switch (currentSection)
            {
                case UIGeoSection.Geoscape:
                    this.SetActiveTab(this.GeoscapeButton);
                    break;
                case UIGeoSection.PhoenixBases:
                    this.SetActiveTab(this.PhoenixBasesButton);
                    break;
                case UIGeoSection.Research:
                    this.SetActiveTab(this.ResearchButton);
                    break;
                case UIGeoSection.Roster:
                    this.SetActiveTab(this.RosterButton);
                    break;
                case UIGeoSection.Manufacturing:
                    this.SetActiveTab(this.ManufacturingButton);
                    break;
                case UIGeoSection.Diplomacy:
                    this.SetActiveTab(this.DiplomacyButton);
                    break;
                case UIGeoSection.Phoenixpedia:
                    this.SetActiveTab(this.PhoenixpediaButton);
                    break;
            }
            // Must come after _context is assigned, because InitProgress reads the level timing
            // from it; the bars are also filled at once rather than waiting for the first
            // callback.
            this.InitProgress();
        }

        /// <summary>
        /// Stops the callback but keeps the reference; InitProgress sees it as Stopped and starts a
        /// new one on the next Init.
        /// </summary>
        public void Deinit()
        {
            if (this._progressUpdateable != null && !this._progressUpdateable.Stopped)
            {
                this._progressUpdateable.Stop(null);
            }
        }

        /// <summary>
        /// At zero the badge is hidden but the text is still written, so it already shows the right
        /// count when it reappears; any non-zero value, negative included, shows the badge.
        /// </summary>
        public void UpdateDiplomacyObjectiveMissions(int diplomacyObjectivesCount)
        {
            if (diplomacyObjectivesCount == 0)
            {
                this.DiplomacyMissionObject.gameObject.SetActive(false);
            }
            else
            {
                this.DiplomacyMissionObject.gameObject.SetActive(true);
            }
            this.DiplomacyMissionsValue.text = diplomacyObjectivesCount.ToString();
        }

        private void SetActiveTab(GeoscapeSectionController button)
        {
            // Needs a ButtonTabbingController on this same GameObject; otherwise GetComponent
            // returns null and the assignment throws.
            base.GetComponent<ButtonTabbingController>().SelectedButton = button.Button;
        }

        /// <summary>
        /// A disabled tab is dimmed to 0.8 opacity and made non-interactable; the CanvasGroup must
        /// sit on the button's own GameObject.
        /// </summary>
        public void SetTabState(PhoenixGeneralButton tabButton, bool enabled)
        {
            if (enabled)
            {
                tabButton.GetComponent<CanvasGroup>().alpha = 1f;
                tabButton.BaseButton.interactable = true;
                return;
            }
            tabButton.GetComponent<CanvasGroup>().alpha = 0.8f;
            tabButton.BaseButton.interactable = false;
        }

        private void Update()
        {
            // Nothing is shown until Init has supplied a context.
            if (this._context == null)
            {
                return;
            }
            // The blinker turns on when research is idle but something is available, and off while
            // a project is running; when research is idle with nothing available, neither branch
            // runs and the blinker keeps its previous state.
            if (this._context.ViewerFaction.Research.Current == null && this._context.ViewerFaction.Research.HasAnythingToResearch)
            {
                this.ResearchButton.SetBlinker(true);
            }
            else if (this._context.ViewerFaction.Research.Current != null)
            {
                this.ResearchButton.SetBlinker(false);
            }
            GeoPhoenixFaction geoPhoenixFaction = this._context.ViewerFaction as GeoPhoenixFaction;
            if (geoPhoenixFaction != null)
            {
                // The new-element markers come from the NewEntityKnowledge lists under the keys
                // "item" and "research"; a missing key and an empty list both count as nothing
                // new.
                this.ManufacturingButton.SetNewElement(geoPhoenixFaction.NewEntityKnowledge.ContainsKey("item") && geoPhoenixFaction.NewEntityKnowledge["item"].Count > 0);
                this.ResearchButton.SetNewElement(geoPhoenixFaction.NewEntityKnowledge.ContainsKey("research") && geoPhoenixFaction.NewEntityKnowledge["research"].Count > 0);
                return;
            }
            // A faction that is not a GeoPhoenixFaction has no such knowledge, so both markers are
            // cleared.
            this.ResearchButton.SetNewElement(false);
            this.ManufacturingButton.SetNewElement(false);
        }

        /// <summary>
        /// Unlike Deinit, this also drops the reference, so the next InitProgress always starts a
        /// fresh callback.
        /// </summary>
        private void OnDisable()
        {
            if (this._progressUpdateable != null && !this._progressUpdateable.Stopped)
            {
                IUpdateable progressUpdateable = this._progressUpdateable;
                if (progressUpdateable != null)
                {
                    progressUpdateable.Stop(null);
                }
            }
            this._progressUpdateable = null;
        }

        private void InitProgress()
        {
            // A callback is started only when no live one exists, so repeated Init calls do not
            // schedule duplicates.
            if (this._progressUpdateable == null || this._progressUpdateable.Stopped)
            {
                // The first run is scheduled for the delay GetNextHourUpdate computes from the
                // level's current time.
                this._progressUpdateable = this._context.Level.Timing.Start(new TimingScheduler.UpdateCallback(this.UpdateModuleProgressBarsCrt), NextUpdate.TimeOrNextFrame(this.GetNextHourUpdate(this._context.Level.Timing), true), null);
            }
            this.UpdateProgressBars();
        }

        private NextUpdate UpdateModuleProgressBarsCrt(Timing timing)
        {
            this.UpdateProgressBars();
            // Each run returns the delay for its next run, computed the same way as the first.
            return NextUpdate.TimeOrNextFrame(this.GetNextHourUpdate(timing), true);
        }

        private void UpdateProgressBars()
        {
            this.UpdateProgressBar(UIGeoSection.PhoenixBases);
            this.UpdateProgressBar(UIGeoSection.Research);
            this.UpdateProgressBar(UIGeoSection.Manufacturing);
        }

        public void UpdateProgressBar(UIGeoSection geoSection)
        {
            // Sections other than these three fall through the switch and change nothing.
            switch (geoSection)
            {
                case UIGeoSection.PhoenixBases:
                    GeoPhoenixFaction geoPhoenixFaction = this._context.ViewerFaction as GeoPhoenixFaction;
                    if (geoPhoenixFaction != null)
                    {
                        // Only the facility closest to completion is shown, as its
                        // ConstructionPercentage; with no facility under construction, or with a
                        // faction that is not a GeoPhoenixFaction, the bar is hidden.
                        GeoPhoenixFacility soonestToCompleteFacility = geoPhoenixFaction.GetSoonestToCompleteFacility();
                        if (soonestToCompleteFacility != null)
                        {
                            this.PhoenixBasesButton.Progress.UpdateProgress(soonestToCompleteFacility.ConstructionPercentage);
                            return;
                        }
                    }
                    this.PhoenixBasesButton.Progress.HideProgressBar();
                    return;
                case UIGeoSection.Manufacturing:
                    // The faction definition must allow manufacturing and an item must be in
                    // production; otherwise the bar is hidden.
                    if (this._context.ViewerFaction.Def.HasManufacturing && this._context.ViewerFaction.Manufacture.Current != null)
                    {
                        this.ManufacturingButton.Progress.UpdateProgress(this._context.ViewerFaction.Manufacture.Progress);
                        return;
                    }
                    this.ManufacturingButton.Progress.HideProgressBar();
                    return;
                case UIGeoSection.Research:
                    if (this._context.ViewerFaction.Def.HasResearch && this._context.ViewerFaction.Research.Current != null)
                    {
                        this.ResearchButton.Progress.UpdateProgress(this._context.ViewerFaction.Research.Progress);
                        return;
                    }
                    this.ResearchButton.Progress.HideProgressBar();
                    return;
            }
        }

        /// <summary>
        /// Adds ten game minutes to now, truncates the result to the whole minute by dropping
        /// seconds and sub-seconds, and returns the gap from now minus Mathf.Epsilon. Example: at
        /// 14:03:45 the target is 14:13:45, truncated to 14:13:00, so the delay is 9.25 minutes; at
        /// exactly 14:03:00 it is 10 minutes. Refreshes therefore aim at whole game minutes.
        /// </summary>
        private TimeUnit GetNextHourUpdate(Timing timing)
        {
            DateTime now = timing.Now.DateTime;
            DateTime nextUpdate = now.AddMinutes(10.0);
            nextUpdate = new DateTime(nextUpdate.Year, nextUpdate.Month, nextUpdate.Day, nextUpdate.Hour, nextUpdate.Minute, 0);
            return TimeUnit.FromMinutes((float)((nextUpdate - now).TotalMinutes - Mathf.Epsilon));
        }

        [Header("Linkable objects")]
        [LinkableUIAsset]
        public GameObject SectionsRoot;

        [LinkableUIAsset]
        public GeoscapeSectionController PhoenixBasesButton;

        [LinkableUIAsset]
        public GeoscapeSectionController GeoscapeButton;

        [LinkableUIAsset]
        public GeoscapeSectionController RosterButton;

        [LinkableUIAsset]
        public GeoscapeSectionController ResearchButton;

        [LinkableUIAsset]
        public GeoscapeSectionController ManufacturingButton;

        [LinkableUIAsset]
        public GeoscapeSectionController DiplomacyButton;

        /// <summary>
        /// This badge is visible only while UpdateDiplomacyObjectiveMissions last received a
        /// non-zero count.
        /// </summary>
        [LinkableUIAsset]
        public GameObject DiplomacyMissionObject;

        [LinkableUIAsset]
        public Text DiplomacyMissionsValue;

        [LinkableUIAsset]
        public GeoscapeSectionController PhoenixpediaButton;

        [Header("Informational art")]
        private UIGeoSection _section;

        private GeoscapeViewContext _context;

        /// <summary>
        /// Handle to the repeating progress-bar callback; null before the first Init and after
        /// OnDisable.
        /// </summary>
        private IUpdateable _progressUpdateable;
    }
}
