/*
 * Renders one row of the research list and chooses what to show from the research's state.
 * Revealed research shows its requirements, unlocked research shows progress or time remaining
 * plus a queue button, and completed research hides progress. Init does all of this and can be
 * called again to refresh the row. SetTime formats the remaining time, and SetIsNew drives the new
 * marker and clears the faction's new-research record. Queue-button clicks and hovering go to the
 * owning list through OnSelected and OnEnter, and SetSelected toggles the highlight.
 */
using Base.Core;
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Research.Cost;
using PhoenixPoint.Geoscape.Entities.Research.Requirement;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Research
{
    public class ResearchListItem : MonoBehaviour, IResearchVisualContainer, IPointerClickHandler, IPointerEnterHandler
    {
        [Header("Linkable objects")]
        [LinkableUIAsset]
        public Text ResearchName;

        [LinkableUIAsset]
        public Text ResearchDescription;

        [LinkableUIAsset]
        public Text TimeText;

        [LinkableUIAsset]
        public Slider ProgressBar;

        [LinkableUIAsset]
        public Text TimeLeftText;

        [LinkableUIAsset]
        public RectTransform RequirementsContainer;

        [LinkableUIAsset]
        public RectTransform ProgressContainer;

        [LinkableUIAsset]
        public RectTransform ElementTransform;

        [LinkableUIAsset]
        public GameObject NewElementMarker;

        [LinkableUIAsset]
        public Image FactionIcon;

        [LinkableUIAsset]
        public GameObject Rollover;

        /// <summary>
        /// Callback type used by OnSelected and OnEnter; the row passes itself.
        /// </summary>
        public delegate void InteractHandler(ResearchListItem slot);

        [Header("Localizations")]
        public LocalizedTextBind DaysText;

        public LocalizedTextBind HoursText;

        public LocalizedTextBind InfinityText;

        public LocalizedTextBind InstantText;

        public LocalizedTextBind StartResearchText;

        public LocalizedTextBind RequirementsNotMetText;

        public LocalizedTextBind SharedResearchText;

        [Header("Other")]
        public PhoenixGeneralButton AddToQueueButton;

        public InteractHandler OnSelected;

        public InteractHandler OnEnter;

        public ResearchElement Research { get; private set; }

        public bool IsNew { get; private set; }

        public GameObject Element => gameObject;

        /// <summary>
        /// AddToQueueButton is optional; a row without it never raises OnSelected.
        /// </summary>
        private void Start()
        {
            if (AddToQueueButton != null)
            {
                AddToQueueButton.PointerClicked += OnAddToQueueButtonClicked;
            }
        }

        public void Init(ResearchElement research, bool isNew = false)
        {
            gameObject.SetActive(value: true);
            Research = research;
            ResearchViewElementDef viewElementDef = research.ResearchDef.ViewElementDef;
            ResearchName.text = research.GetLocalizedName();
            FactionIcon.sprite = research.ResearchDef.Faction.GeoFactionViewDef.FactionIcon;

            // Revealed research cannot be queued yet, so the button is disabled and its tooltip
            // points at the requirements-not-met text.
            if (this.Research.IsRevealed)
            {
                SetIsNew(isNew);
                RequirementsContainer.gameObject.SetActive(value: true);
                ProgressContainer.gameObject.SetActive(value: false);

                if (AddToQueueButton != null)
                {
                    AddToQueueButton.SetInteractable(isInteractable: false);
                    UITooltipText tooltip = AddToQueueButton.GetComponent<UITooltipText>();
                    if (tooltip != null)
                    {
                        tooltip.TipKey = RequirementsNotMetText;
                    }
                }
                TimeText.gameObject.SetActive(value: false);

                IEnumerable<ResearchRequirement> requirements = null;
                // Which list is shown depends on State: exactly Revealed gives the unlock
                // requirements, and any other revealed state gives the reveal requirements.
                if (this.Research.State == ResearchState.Revealed)
                {
                    requirements = this.Research.GetUnlockRequirements();
                }
                else
                {
                    requirements = this.Research.GetRevealRequirements();
                }

                // Only the first counter requirement is shown. Its text's {0} and {1} placeholders
                // receive Progress and Total, so Progress 3 and Total 5 fill in 3 and 5. A missing
                // text gives an empty description.
                ResearchRequirement counterRequirement = requirements.FirstOrDefault((r) => r.IsCounterRequirement);
                if (counterRequirement != null)
                {
                    ResearchDescription.gameObject.SetActive(value: true);
                    ResearchDescription.text = string.Format(counterRequirement.RequirementDef.RequirementText?.Localize() ?? string.Empty, counterRequirement.Progress, counterRequirement.Total);
                }
                else
                {
                    ResearchDescription.gameObject.SetActive(value: false);
                }
            }
            else if (research.IsUnlocked)
            {
                SetIsNew(isNew);
                if (AddToQueueButton != null)
                {
                    // Research already in progress counts as queueable even when CanResearch would
                    // fail.
                    bool canQueue = Research.IsInProgress || research.CanResearch();
                    AddToQueueButton.SetInteractable(canQueue);
                    UITooltipText tooltip = AddToQueueButton.GetComponent<UITooltipText>();
                    if (tooltip != null)
                    {
                        if (canQueue)
                        {
                            tooltip.TipKey = StartResearchText;
                        }
                        else
                        {
                            tooltip.TipKey = RequirementsNotMetText;
                        }
                    }
                }
                RequirementsContainer.gameObject.SetActive(value: false);
                ProgressContainer.gameObject.SetActive(value: true);
                // In-progress research shows a progress bar from 0 to 1 and the time left; other
                // unlocked research hides the bar.
                if (Research.IsInProgress)
                {
                    ProgressBar.minValue = 0f;
                    ProgressBar.value = Research.Progress01;
                    ProgressBar.maxValue = 1f;
                    ProgressContainer.gameObject.SetActive(value: true);
                    RequirementsContainer.gameObject.SetActive(value: false);
                    TimeText.gameObject.SetActive(value: false);
                    SetTime(TimeLeftText);
                }
                else
                {
                    ProgressContainer.gameObject.SetActive(value: false);
                    TimeLeftText.gameObject.SetActive(value: false);
                    // Research that has progress above zero but is not in progress gets the
                    // shared-research text in its description and shows no time. Research with no
                    // progress shows its estimated time in TimeText.
                    if (Research.Progress01 > 0f)
                    {
                        RequirementsContainer.gameObject.SetActive(value: true);
                        ResearchDescription.text = SharedResearchText.Localize();
                        TimeText.gameObject.SetActive(value: false);
                    }
                    else
                    {
                        SetTime(TimeText);
                    }
                }
            }
            else if (research.IsCompleted)
            {
                // Completed research only hides progress and time left; every other widget keeps
                // what an earlier Init call left on it.
                ProgressContainer.gameObject.SetActive(value: false);
                TimeLeftText.gameObject.SetActive(value: false);
            }
        }

        /// <summary>
        /// Acts only when the flag changes, and IsNew starts false, so calling SetIsNew(false) on a
        /// fresh row does nothing. When a row is cleared, its research ID is removed from the
        /// Phoenix faction's NewEntityKnowledge entry under the "research" key. Research must
        /// already be set before this runs.
        /// </summary>
        public void SetIsNew(bool isNew)
        {
            if (IsNew != isNew)
            {
                IsNew = isNew;
                NewElementMarker.SetActive(IsNew);
                if (!isNew && Research.Faction is GeoPhoenixFaction geoPhoenixFaction && geoPhoenixFaction.NewEntityKnowledge.ContainsKey("research"))
                {
                    geoPhoenixFaction.NewEntityKnowledge["research"].Remove(Research.ResearchID);
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            UnityEngine.Debug.Log(Research.ResearchDef.name);
        }

        /// <summary>
        /// Writes either a localized term or formatted text into timeText. Zero cost shows the
        /// instant term and TimeUnit.Max shows the infinity term, both through the Localize
        /// component. Otherwise that component is disabled so it does not replace the formatted
        /// string.
        /// </summary>
        private void SetTime(Text timeText)
        {
            timeText.gameObject.SetActive(value: true);
            Localize timeLocalize = timeText.GetComponent<Localize>();
            if (Research.ResearchCost == 0)
            {
                timeLocalize.SetTerm(InstantText.LocalizationKey);
                timeLocalize.enabled = true;
                return;
            }
            TimeUnit totalTimeLeft = Research.Faction.Research.GetTotalTimeLeft(Research);
            if (totalTimeLeft == TimeUnit.Max)
            {
                timeLocalize.SetTerm(InfinityText.LocalizationKey);
                timeLocalize.enabled = true;
                return;
            }
            timeLocalize.enabled = false;
            // Days are floored and the hours within the day are rounded up. With 53.5 hours left
            // this gives 2 days and ceil(5.5) = 6 hours. With 30 minutes left, daysLeft is 0, so
            // only the hours part (1) is written.
            int daysLeft = Mathf.FloorToInt((float)totalTimeLeft.TimeSpan.TotalDays);
            int hoursLeft = Mathf.CeilToInt((float)totalTimeLeft.TimeSpan.TotalHours % 24f);
            string timeString = "";
            if (daysLeft > 0)
            {
                timeString = string.Format(DaysText.Localize(), daysLeft) + " ";
            }
            timeString += string.Format(HoursText.Localize(), hoursLeft);
            timeText.text = timeString;
        }

        private void OnAddToQueueButtonClicked()
        {
            OnSelected?.Invoke(this);
        }

        public void SetSelected(bool selected)
        {
            Rollover.SetActive(selected);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnEnter?.Invoke(this);
        }
    }
}
