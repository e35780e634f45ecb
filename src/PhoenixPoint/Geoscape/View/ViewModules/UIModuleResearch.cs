/*
 * Drives the research screen for the viewing faction: it fills a list of visible or completed
 * research, the current research and the queue behind it, and the current research of each ally,
 * and it keeps one hovered item in step with the tooltip. Awake wires events on the children that
 * already exist and on the two filter buttons. Init must run before any filter button is used,
 * because the list and queue builders read the faction it stores. Adding, cancelling and sending
 * to the top change the faction's research queue first and then rebuild the queue and, where
 * needed, the list from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.UI;
using Base.UI.MessageBox;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers.Research;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleResearch : UIModuleBehavior
    {
        [Header("Linkable objects")]
        [LinkableUIAsset]
        public ResearchListItem ResearchListPrefab;
        [LinkableUIAsset]
        public ResearchListItem CompletedResearchListPrefab;
        [LinkableUIAsset]
        public ResearchListItem OtherFactionResearchPrefab;
        [LinkableUIAsset]
        public RectTransform ResearchListContainer;
        [LinkableUIAsset]
        public RectTransform CompletedResearchListContentContainer;
        [LinkableUIAsset]
        public RectTransform CompletedResearchListContainer;
        [LinkableUIAsset]
        public RectTransform OtherFactionsContainer;
        [LinkableUIAsset]
        public RectTransform ResearchQueueContainer;
        [LinkableUIAsset]
        public RectTransform AlliedResearchesContainer;
        [LinkableUIAsset]
        public ResearchQueueItem CurrentResearch;
        [LinkableUIAsset]
        public ResearchQueueItem ResearchQueueElementPrefab;
        [LinkableUIAsset]
        public PhoenixGeneralButton AvailableFilterButton;
        [LinkableUIAsset]
        public PhoenixGeneralButton ResearchedFilterButton;
        [LinkableUIAsset]
        public Text NoResearchesText;
        [LinkableUIAsset]
        public ResearchTooltip ResearchTooltip;
        [LinkableUIAsset]
        public UINavigationalElementsHolder ResearchListNavHolder;
        [LinkableUIAsset]
        public UINavigationalElementsHolder CompletedResearchListNavHolder;
        [LinkableUIAsset]
        public UINavigationalElementsHolder ResearchQueueListNavHolder;

        /// <summary>
        /// Replaced with the reused or created items each time SetupResearches rebuilds a list, so
        /// it holds only the list shown last.
        /// </summary>
        public List<ResearchListItem> Researches { get; private set; } = new List<ResearchListItem>();

        private GeoFaction _faction;

        private GeoscapeViewContext _context;

        private Dictionary<PhoenixGeneralButton, Predicate<ResearchElement>> _filterMapper 
            = new Dictionary<PhoenixGeneralButton, Predicate<ResearchElement>>();

        /// <summary>
        /// Optional external filter, applied only to the visible list in ShowAvailable and never to
        /// the completed list.
        /// </summary>
        public Func<ResearchElement, bool> ResearchFilter;

        private List<ResearchQueueItem> _researchQueueItems;

        private SharedData _sharedData;

        /// <summary>
        /// These subscriptions use += alone, so the later builders remove each handler before
        /// adding it again to keep a single subscription on these same items.
        /// </summary>
        private void Awake()
        {
            CurrentResearch.OnEnter += this.OnEnterQueueElement;
            CurrentResearch.OnCancel += this.Cancel;

            Researches = ResearchListContainer.GetComponentsInChildren<ResearchListItem>().ToList();
            this._researchQueueItems = ResearchQueueContainer.GetComponentsInChildren<ResearchQueueItem>().ToList();

            foreach (var item in Researches)
            {
                item.OnSelected += this.AddToQueue;
                item.OnEnter += OnEnterElement;
            }
            foreach (var item in _researchQueueItems)
            {
                item.OnSelected += this.Cancel;
                item.OnEnter += OnEnterQueueElement;
                item.SendToTopOfQueue += SendToTopOfQueue;
            }

            SetupFilters();
        }

        /// <summary>
        /// The message box is fetched once and reused by every later confirmation.
        /// </summary>
        public void Init(GeoscapeViewContext context)
        {
            _context = context;
            this._faction = context.ViewerFaction;
            if (_confirmationBox == null)
            {
                _confirmationBox = GameUtl.GetMessageBox();
            }
            ShowAvailable();
            SetupQueue();
            SetupAlliedResearches();
            ResearchListNavHolder.RefreshInteractableList();
            CompletedResearchListNavHolder.RefreshInteractableList();
        }

        private IResearchVisualContainer _hoveredItem;

        private PhoenixGeneralButton _selectedButton;

        private Predicate<ResearchElement> _currentFilter;

        private MessageBox _confirmationBox;

        /// <summary>
        /// Clears the hover highlight and any pending confirmed research, but leaves the event
        /// subscriptions in place.
        /// </summary>
        public void Uninit()
        {
            if (_hoveredItem != null)
            {
                _hoveredItem.SetSelected(false);
                _hoveredItem = null;
            }
            _researchToAddToQueue = null;
            _selectedButton = null;
        }

        /// <summary>
        /// Only the Phoenix faction keeps new-entity knowledge, so every other faction yields
        /// false. The check is only whether a "research" key exists, not whether any IDs remain
        /// under it.
        /// </summary>
        public bool HasNew()
        {
            if (_faction == null || _faction.Research == null)
            {
                return false;
            }

            if (!(_faction is GeoPhoenixFaction f))
            {
                return false;
            }

            return f.NewEntityKnowledge.ContainsKey("research");
        }

        /// <summary>
        /// Gets exactly resCount active items from the container, reusing existing ones or creating
        /// more from the prefab. Item i is paired with research i by position, so the order of the
        /// sequence passed in is the order shown.
        /// </summary>
        private void SetupResearches(IEnumerable<ResearchElement> researches, RectTransform container, ResearchListItem prefab)
        {
            int resCount = researches.Count();
            var researchVisuals = container.EnsureActiveComponentsInContainer(prefab, resCount);
            bool hasNew = HasNew();
            for (int i = 0; i < resCount; i++)
            {
                ResearchListItem researchListItem = researchVisuals.ElementAt(i);
                ResearchElement research = researches.ElementAt(i);
                // An item is marked new only if the faction tracks new research at all and the
                // element itself reports new.
                researchListItem.Init(research, hasNew && research.IsNew());
                // Completed research cannot be queued, so only unfinished items get the AddToQueue
                // handler.
                if (!research.IsCompleted)
                {
                    researchListItem.OnSelected -= this.AddToQueue;
                    researchListItem.OnSelected += this.AddToQueue;
                }
                // Removing before adding keeps exactly one OnEnter handler on an item that is
                // reused across rebuilds.
                researchListItem.OnEnter -= OnEnterElement;
                researchListItem.OnEnter += OnEnterElement;
            }

            Researches = researchVisuals.ToList();
            RefreshFilters();
            // With nothing to show, the tooltip falls back to its default and no item is hovered.
            if (resCount == 0)
            {
                NoResearchesText.enabled = true;
                ResearchTooltip.ShowDefault();
                return;
            }
            NoResearchesText.enabled = false;

            // Starts a coroutine on the game's time source so that the first item is hovered and
            // fills the tooltip once this module is active.
            GameUtl.GameComponent<TimeSource>().Timing.Start(InitialSetup(Researches.First()));
        }

        /// <summary>
        /// Selecting the button already selected does nothing. Passing null deselects the current
        /// button and leaves none selected.
        /// </summary>
        private void SelectButton(PhoenixGeneralButton button)
        {
            if (_selectedButton == button)
            {
                return;
            }
            if (_selectedButton != null)
            {
                _selectedButton.IsSelected = false;
                _selectedButton.ResetButtonAnimations();
            }
            _selectedButton = button;
            if (button != null)
            {
                button.IsSelected = true;
            }
        }

        /// <summary>
        /// Polls once per frame until this GameObject is active, then hovers the item passed in.
        /// </summary>
        private IEnumerator<NextUpdate> InitialSetup(ResearchListItem research)
        {
            while (!(this.gameObject.activeSelf))
            {
                yield return NextUpdate.NextFrame;
            }
            this.OnFirstTimeEnterElement(research);
        }

        /// <summary>
        /// Both states come from the faction's full lists, not from the filtered list on screen.
        /// </summary>
        private void RefreshFilters()
        {
            AvailableFilterButton.SetEnabled(_faction.Research.Visible.Any());
            ResearchedFilterButton.SetInteractable(_faction.Research.Completed.Any());
        }

        private void SetupFilters()
        {
            AvailableFilterButton.BaseButton.onClick.AddListener(ShowAvailable);
            ResearchedFilterButton.BaseButton.onClick.AddListener(ShowCompleted);
        }

        /// <summary>
        /// The Researched button is deselected here directly, besides what SelectButton does,
        /// before the visible list is rebuilt.
        /// </summary>
        private void ShowAvailable()
        {
            CompletedResearchListContentContainer.gameObject.SetActive(false);
            ResearchedFilterButton.IsSelected = false;
            ResearchedFilterButton.ResetButtonAnimations();
            this.SelectButton(AvailableFilterButton);

            IEnumerable<ResearchElement> researches = _faction.Research.Visible;
            if (ResearchFilter != null)
            {
                researches = researches.Where(ResearchFilter);
            }
            // Sorting on a bool puts true first, and the LINQ sort is stable, so research that has
            // progress but is not running comes to the top in its prior order. For example, one at
            // Progress01 0.4 and not in progress sorts above one at 0 or one in progress.
            researches = researches.OrderByDescending(r => !r.IsInProgress && r.Progress01 > 0f);
            SetupResearches(researches, ResearchListContainer, ResearchListPrefab);
        }

        /// <summary>
        /// Completed research is shown unfiltered and in the faction's own order.
        /// </summary>
        private void ShowCompleted()
        {
            this.SelectButton(ResearchedFilterButton);
            CompletedResearchListContentContainer.gameObject.SetActive(true);
            SetupResearches(_faction.Research.Completed, CompletedResearchListContainer, CompletedResearchListPrefab);
        }

        /// <summary>
        /// Shows the current research in its own slot and hides that slot when there is none. The
        /// queue slots are pooled and sized by InQueueCount.
        /// </summary>
        private void SetupQueue()
        {
            bool hasCurrent = _faction.Research.Current != null;
            CurrentResearch.gameObject.SetActive(hasCurrent);
            if (hasCurrent)
            {
                CurrentResearch.Init(_faction.Research.Current, _faction);
            }

            ResearchQueueItem[] rqis = ResearchQueueContainer.EnsureActiveComponentsInContainer(
                ResearchQueueElementPrefab,
                _faction.Research.InQueueCount)
                .ToArray();
            // Index 0 is skipped and entry i fills slot i - 1. For example, Count 3 fills rqis[0]
            // and rqis[1] with entries 1 and 2, so InQueueCount must be at least Count - 1.
            for (int i = 1; i < _faction.Research.Count; i++)
            {
                ResearchQueueItem researchQueueItem = rqis[i - 1];
                researchQueueItem.Init(_faction.Research.ResearchQueue[i], _faction);
                // Each handler is removed and then added again, so a reused slot never fires
                // twice.
                researchQueueItem.OnCancel -= Cancel;
                researchQueueItem.OnCancel += Cancel;
                researchQueueItem.OnEnter -= OnEnterQueueElement;
                researchQueueItem.OnEnter += OnEnterQueueElement;
                researchQueueItem.SendToTopOfQueue -= SendToTopOfQueue;
                researchQueueItem.SendToTopOfQueue += SendToTopOfQueue;
            }

            this._researchQueueItems = rqis.ToList();

            ResearchQueueListNavHolder.RefreshInteractableList();
        }

        /// <summary>
        /// Makes one tile for each ally that is researching something and shows that ally's current
        /// research, never marked as new.
        /// </summary>
        private void SetupAlliedResearches()
        {
            IEnumerable<GeoFaction> alliedResearches = _faction.Allies.Where(t => t.Research != null && t.Research.Current != null);
            int researchesCount = alliedResearches.Count();
            var resVisuals = AlliedResearchesContainer.EnsureActiveComponentsInContainer(OtherFactionResearchPrefab, researchesCount);
            for (int i = 0; i < researchesCount; i++)
            {
                GeoFaction curr = alliedResearches.ElementAt(i);
                resVisuals.ElementAt(i).Init(curr.Research.Current, false);
            }
        }

        /// <summary>
        /// Only the queue is rebuilt here, because moving an entry does not change the list of
        /// visible research.
        /// </summary>
        private void SendToTopOfQueue(ResearchQueueItem element)
        {
            this._faction.Research.PutInFromOfQueue(element.Research);
            SetupQueue();
        }

        /// <summary>
        /// The list is rebuilt as well, since a cancelled item returns to it and may now sort first
        /// by its partial progress.
        /// </summary>
        private void Cancel(ResearchQueueItem element)
        {
            this._faction.Research.Cancel(element.Research);
            this.SetupQueue();
            this.ShowAvailable();
        }

        /// <summary>
        /// When the research has costs, only the first cost's confirmation text is used. An empty
        /// text starts the research at once, otherwise a Yes/No dialog defers the start to
        /// OnAddToQueueConfirmation. The navigation refresh below runs right away, before the
        /// dialog is answered.
        /// </summary>
        private void AddToQueue(ResearchListItem listItem)
        {
            if (listItem.Research.Costs.Length > 0)
            {
                _researchToAddToQueue = listItem.Research;
                string confirmationText = _researchToAddToQueue.Costs[0].GetConfirmation();
                if (confirmationText.IsNullOrEmpty())
                {
                    StartResearch(listItem.Research);
                }
                else
                {
                    _confirmationBox.ShowModal(confirmationText, MessageBoxIcon.Warning, MessageBoxButtons.YesNo, OnAddToQueueConfirmation, this);
                }
            }
            else
            {
                StartResearch(listItem.Research);
            }
            ResearchQueueListNavHolder.RefreshInteractableList();
        }

        /// <summary>
        /// Holds the research awaiting confirmation between AddToQueue and the dialog callback. A
        /// No answer leaves it set until it is overwritten or Uninit clears it.
        /// </summary>
        private ResearchElement _researchToAddToQueue;

        private void StartResearch(ResearchElement research)
        {
            _faction.Research.AddResearchToQueue(research);
            this.SetupQueue();
            this.ShowAvailable();
        }

        /// <summary>
        /// Only Yes starts the research and clears the pending value, and any other answer does
        /// nothing.
        /// </summary>
        private void OnAddToQueueConfirmation(MessageBoxCallbackResult res)
        {
            if (res.DialogResult == MessageBoxResult.Yes)
            {
                StartResearch(_researchToAddToQueue);
                _researchToAddToQueue = null;
            }
        }

        private void OnFirstTimeEnterElement(ResearchListItem research)
        {
            this.HoverElement(research);
        }

        public void OnEnterQueueElement(ResearchQueueItem research)
        {
            this.HoverElement(research);
        }

        /// <summary>
        /// Entering a new item removes its ID from the faction's "research" knowledge and clears
        /// its badge. The key itself stays, so HasNew remains true afterwards.
        /// </summary>
        private void OnEnterElement(ResearchListItem element)
        {
            if (element.IsNew)
            {
                if (_faction is GeoPhoenixFaction f)
                {
                    f.NewEntityKnowledge["research"].Remove(element.Research.ResearchID);
                }

                element.SetIsNew(false);
            }

            this.HoverElement(element);
        }

        /// <summary>
        /// Returns false and changes nothing when the same element is hovered again and the tooltip
        /// still shows its research. Otherwise it moves the selection highlight from the old item
        /// to the new one and reloads the tooltip.
        /// </summary>
        private bool HoverElement(IResearchVisualContainer research)
        {
            if (_hoveredItem != null
                && _hoveredItem.Element == research.Element
                && ResearchTooltip.Research == _hoveredItem.Research)
            {
                return false;
            }

            _hoveredItem?.SetSelected(false);
            _hoveredItem = research;
            ShowTooltip(research);
            _hoveredItem.SetSelected(true);

            return true;
        }

        private void ShowTooltip(IResearchVisualContainer research)
        {
            this.ResearchTooltip.Init(research.Research);
        }
    }
}
