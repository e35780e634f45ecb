/*
 * Renders one entry of the research queue with its name, faction icon, progress, time left, and
 * buttons to cancel it or send it to the top. Init is called with the faction whose queue is
 * shown. That faction's current research hides the send-to-top button, and only the faction's own
 * research enables cancelling and shows a time. Start caches the parent transform that OnBeginDrag
 * reads, so Start must have run before any drag. Drag start and end are forwarded to the owner
 * through OnBeginDragHandler and OnEndDragHandler.
 */
using Base.Core;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Levels;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Research
{
    public class ResearchQueueItem : MonoBehaviour, IResearchVisualContainer, IPointerEnterHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Header("Linkable objects")]
        [LinkableUIAsset]
        public Text ResearchName;

        [LinkableUIAsset]
        public Text TimeText;

        [LinkableUIAsset]
        public Slider ProgressBar;

        /// <summary>
        /// Optional: Start and Init skip it when it is unassigned.
        /// </summary>
        public Button CancelQueueButton;

        [LinkableUIAsset]
        public LocalizedTextBind DaysText;

        [LinkableUIAsset]
        public LocalizedTextBind HoursText;

        [LinkableUIAsset]
        public LocalizedTextBind InfinityText;

        [LinkableUIAsset]
        public Image FactionIcon;

        [LinkableUIAsset]
        public PhoenixGeneralButton SendToTopButton;

        [LinkableUIAsset]
        public GameObject Rollover;

        public Action<ResearchQueueItem, PointerEventData> OnBeginDragHandler;

        public Action<ResearchQueueItem, PointerEventData> OnEndDragHandler;

        public Action<ResearchQueueItem, PointerEventData> OnDragHandler;

        public InteractHandler OnSelected;

        public InteractHandler OnCancel;

        public InteractHandler SendToTopOfQueue;

        public InteractHandler OnEnter;

        private Canvas _parentContainer;

        private RectTransform _parent;

        /// <summary>
        /// Set only when OnBeginDrag accepts a drag, so OnEndDragHandler fires only for drags that
        /// actually began.
        /// </summary>
        private bool _dragging;

        public delegate void InteractHandler(ResearchQueueItem slot);

        public ResearchElement Research { get; private set; }

        public GameObject Element => gameObject;

        private void Start()
        {
            CancelQueueButton?.onClick.AddListener(delegate
            {
                OnCancel?.Invoke(this);
            });
            _parentContainer = GetComponentInParent<Canvas>();
            _parent = base.transform.parent as RectTransform;
            SendToTopButton.BaseButton.onClick.AddListener(delegate
            {
                SendToTopOfQueue?.Invoke(this);
            });
        }

        public void Init(ResearchElement research, GeoFaction faction)
        {
            gameObject.SetActive(value: true);
            Research = research;
            // The entry that equals the faction's current research hides the send-to-top button.
            bool isCurrent = faction.Research.Current == Research;
            ProgressBar.gameObject.SetActive(research.IsInProgress);
            bool isOwnResearch = faction == research.Faction;
            if (CancelQueueButton != null)
            {
                CancelQueueButton.interactable = isOwnResearch;
            }
            SendToTopButton.gameObject.SetActive(!isCurrent);
            ResearchName.text = research.GetLocalizedName();
            FactionIcon.sprite = Research.ResearchDef.Faction.GeoFactionViewDef.FactionIcon;
            if (research.IsInProgress)
            {
                ProgressBar.minValue = 0f;
                ProgressBar.value = Research.Progress01;
                ProgressBar.maxValue = 1f;
            }
            TimeText.gameObject.SetActive(isOwnResearch);
            if (isOwnResearch)
            {
                TimeUnit totalTimeLeft = Research.Faction.Research.GetTotalTimeLeft(Research);
                // Invalid and Max both show the infinity term and return early, which leaves
                // TimeText's string to the Localize component.
                if (totalTimeLeft == TimeUnit.Invalid || totalTimeLeft == TimeUnit.Max)
                {
                    Base.Localization.LocalizationsTools.GetLocalizeComponent(TimeText.gameObject).SetTerm(InfinityText.LocalizationKey);
                    return;
                }
                // Days are floored and the hours within the day are rounded up: 26.2 hours gives 1
                // day and ceil(2.2) = 3 hours. Here both parts are always written, even when days
                // are 0.
                int daysLeft = Mathf.FloorToInt((float)totalTimeLeft.TimeSpan.TotalDays);
                int hoursLeft = Mathf.CeilToInt((float)totalTimeLeft.TimeSpan.TotalHours % 24f);
                TimeText.text = string.Format(DaysText.Localize(), daysLeft, daysLeft) + string.Format(HoursText.Localize(), hoursLeft, hoursLeft);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            UnityEngine.Debug.Log(Research.ResearchDef.name);
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // A parent with one child or none holds only this item, so no drag starts and
            // _dragging stays false.
            if (_parent.transform.childCount <= 1)
            {
                return;
            }
            _dragging = true;
            OnBeginDragHandler?.Invoke(this, eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_dragging)
            {
                OnEndDragHandler?.Invoke(this, eventData);
            }
            _dragging = false;
        }

        private void SetDraggedPosition(PointerEventData data)
        {
            var rt = _parentContainer.transform as RectTransform;

            Vector3 globalMousePos;
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, data.position, data.pressEventCamera, out globalMousePos))
            {
                (transform as RectTransform).position = data.position;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnEnter?.Invoke(this);
        }

        public void SetSelected(bool selected)
        {
            Rollover.SetActive(selected);
        }
    }
}
