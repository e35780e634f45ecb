/*
 * Shows the viewer faction's running manufacturing, research and facility construction jobs as
 * rows, and each row reads its remaining time through a delegate. Init binds the module to a view
 * context, scans for current jobs and starts a timed callback that refreshes the rows every
 * second; Uninit stops that callback. Rows come from a pool filled in Awake, which grows by
 * instantiating the prefab, and finished rows go back to it. Removal is deferred: Dispose only
 * marks a row, and the next UpdateData pass drops it from the tracked list and rescans for current
 * jobs.
 */
using Base.Core;
using Base.UI;
using I2.Loc;
using Newtonsoft.Json;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities.Abilities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleFactionAgendaTracker : UIModuleBehavior
    {
        [Header("Linkable objects")]
        [LinkableUIAsset]
        public UIFactionDataTrackerElement TrackerRowPrefab;
        [LinkableUIAsset]
        public RectTransform Container;
        [LinkableUIAsset]
        public PhoenixGeneralButton LogButton;
        [LinkableUIAsset]
        public RectTransform CurrentEventsContainer;
        [LinkableUIAsset]
        public RectTransform PreviousEventsContainer;
        [LinkableUIAsset]
        public HotkeyController GeoscapeLogHotkeyController;

        /// <summary>
        /// Looked up by TrackerType with FirstOrDefault, so the first entry of a type wins and a
        /// missing type yields a null ViewElementDef.
        /// </summary>
        public List<TrackerTypeSettings> VisualSettings;

        public enum TrackerType
        {
            Manufacturing,
            Research,
            Facility
        }

        [Serializable]
        public class TrackerTypeSettings
        {
            public TrackerType Type;
            public ViewElementDef ViewElementDef;
        }

        private GeoscapeViewContext _context;
        private GeoFaction _faction;

        /// <summary>
        /// Handle to the repeating timed callback; Init starts a new one only when none exists or
        /// the last one has stopped, so repeated Init calls do not stack callbacks.
        /// </summary>
        private IUpdateable _updateable;

        /// <summary>
        /// Set by Dispose so that the next UpdateData reruns InitialSetup and picks up whatever job
        /// is now current.
        /// </summary>
        private bool _needsRefresh = false;

        List<UIFactionDataTrackerElement> _currentTrackedElements = new List<UIFactionDataTrackerElement>();
        /// <summary>
        /// Rows marked by Dispose; they are taken out of the tracked list at the start of the next
        /// UpdateData, because Dispose can run inside that method's loop over the tracked list.
        /// </summary>
        List<UIFactionDataTrackerElement> _elementsToRemove = new List<UIFactionDataTrackerElement>();

        /// <summary>
        /// Idle rows ready for reuse; Awake seeds it with the rows already under
        /// CurrentEventsContainer, inactive ones included.
        /// </summary>
        Queue<UIFactionDataTrackerElement> CurrentEventsPool = new Queue<UIFactionDataTrackerElement>();
        Queue<UIFactionDataTrackerElement> HistoryPool = new Queue<UIFactionDataTrackerElement>();

        private void Awake()
        {
            foreach (UIFactionDataTrackerElement element in CurrentEventsContainer.GetComponentsInChildren<UIFactionDataTrackerElement>(true))
            {
                this.CurrentEventsPool.Enqueue(element);
            }
            this.LogButton.BaseButton.onClick.AddListener(new UnityAction(this.ToGeoscapeLog));
        }

        public void Init(GeoscapeViewContext context)
        {
            _context = context;
            _faction = _context.ViewerFaction;
            UpdateData();

            if (this._updateable == null || this._updateable.Stopped)
            {
                this._updateable = _context.Level.Timing.Start(UpdateModuleDataCrt, NextUpdate.NextFrame, null);
            }

            InitialSetup();
            this.GeoscapeLogHotkeyController.Init(context.Input);
        }

        public void Uninit()
        {
            if(this._updateable != null)
                this._updateable.Stop(null);
        }

        /// <summary>
        /// Sets sibling order so the row with the most time left comes first: rows with 5h, 2h and
        /// 8h left get indices 1, 2 and 0.
        /// </summary>
        private void OrderElements()
        {
            List<UIFactionDataTrackerElement> orderedElements = (from t in _currentTrackedElements
                                                      orderby t.CurrentTimeLeft descending
                                                      select t).ToList();
            for (int i = 0; i < orderedElements.Count; i++)
            {
                orderedElements[i].transform.SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Timed callback started by Init: refreshes the rows, then asks to run again one second
        /// later via TimeOrNextFrame.
        /// </summary>
        private NextUpdate UpdateModuleDataCrt(Timing timing)
        {
            this.UpdateData();
            return NextUpdate.TimeOrNextFrame(TimeUnit.FromSeconds(1L), true);
        }

        private void OnResearchQueueReordered()
        {
            this.UpdateData();
        }

        /// <summary>
        /// Does nothing until Init has supplied a context, since the button is wired in Awake.
        /// </summary>
        private void ToGeoscapeLog()
        {
            GeoscapeViewContext context = this._context;
            if(context == null)
                return;

            context.View.ToGeoscapeLog();
        }

        void InitialSetup()
        {
            var manufacturing = _faction.Manufacture;
            var research = _faction.Research;

            UIUtil.EnsureActiveComponentsInContainer(CurrentEventsContainer, TrackerRowPrefab);



            if(manufacturing?.Current != null)
            {
                OnItemStartedManufacturing(manufacturing.Current);
            }

            if(research?.Current != null)
            {
                OnResearchStarted(research.Current);
            }

            // Facility rows exist only for a Phoenix faction; facilities still building but with
            // zero construction time get no row.
            GeoPhoenixFaction phoenixFaction = _faction as GeoPhoenixFaction;
            if(phoenixFaction != null)
            {
                foreach (var facility in phoenixFaction.Bases.SelectMany(t => t.Layout.Facilities.Where(f => f.IsBuilding && f.ConstructionTime != TimeUnit.Zero)))
                {
                    OnFacilityBuilding(facility);
                }
            }
        }

        void UpdateData()
        {
            // Remove all unwanted elements from the main container.
            foreach(var element in _elementsToRemove)
            {
                _currentTrackedElements.Remove(element);
            }
            _elementsToRemove.Clear();

            // Runs after the removals above, so the rescan sees the tracked list without the
            // disposed rows.
            if(_needsRefresh)
            {
                this.InitialSetup();
                this._needsRefresh = false;
            }

            // Update current elements:
            for(int i = 0; i < _currentTrackedElements.Count; i++)
            {
                UIFactionDataTrackerElement element = _currentTrackedElements[i];
                // An expired row is disposed but still gets UpdateData in this pass; it leaves the
                // tracked list on the next call.
                if(element.GetTimeLeft() <= TimeUnit.Zero)
                {
                    Dispose(element);
                }

                element.UpdateData();
            }
        }

        void OnAddedElement(UIFactionDataTrackerElement element)
        {
            _currentTrackedElements.Add(element);
            OrderElements();
        }

        void OnFacilityBuilding(GeoPhoenixFacility facility)
        {
            var freeElement = GetFreeElement();
            // Time left is the unbuilt fraction of the build time: with 0.25 done of 40 hours it
            // reports 30 hours.
            freeElement.Init(facility, () => (1f - facility.ConstructionPercentage) * facility.ConstructionTime, LocalizationManager.GetTranslation(facility.Def.ViewElementDef.DisplayName1.LocalizationKey), facility.Def.ViewElementDef);
            OnAddedElement(freeElement);
        }

        void OnFacilityStateChanged(GeoPhoenixFaction faction, GeoPhoenixFacility facility, GeoPhoenixFacility.FacilityState prevState)
        {
            // Only UnderContstruction adds a row and Destroyed cancels the row tracking this
            // facility; the other states change nothing.
            switch(facility.State)
            {
                case GeoPhoenixFacility.FacilityState.UnderContstruction:
                    var freeElement = GetFreeElement();
                    // Unlike OnFacilityBuilding, the icon comes from the Facility entry of
                    // VisualSettings, not from the facility's own definition.
                    freeElement.Init(facility, () => (1f - facility.ConstructionPercentage) * facility.ConstructionTime, LocalizationManager.GetTranslation(facility.Def.ViewElementDef.DisplayName1.LocalizationKey), VisualSettings.FirstOrDefault(t => t.Type == TrackerType.Facility)?.ViewElementDef);
                    OnAddedElement(freeElement);
                    break;
                case GeoPhoenixFacility.FacilityState.Destroyed:
                    var element = _currentTrackedElements.FirstOrDefault(t => t.TrackedObject == facility);
                    if (element != null)
                    {
                        element.Cancel();
                    }
                    break;
                case GeoPhoenixFacility.FacilityState.Damaged:
                case GeoPhoenixFacility.FacilityState.Repairing:
                case GeoPhoenixFacility.FacilityState.Functioning:
                    break;
            }
        }

        void OnItemStartedManufacturing(ItemManufacturing.ManufactureQueueItem queueElement)
        {
            var manufacturing = _context.ViewerFaction.Manufacture;
            var freeElement = GetFreeElement();
            // The manufacturing object is captured when the row is created, and each refresh asks
            // it for this queue item's total time left.
            freeElement.Init(queueElement, () => manufacturing.GetTotalTimeLeft(queueElement), LocalizationManager.GetTranslation(queueElement.Item.RelatedItemDef.GetDisplayName().LocalizationKey), VisualSettings.FirstOrDefault(t => t.Type == TrackerType.Manufacturing)?.ViewElementDef);
            OnAddedElement(freeElement);
        }

        void OnQueueReordered()
        {

        }

        void OnResearchStarted(ResearchElement research)
        {
            var freeElement = GetFreeElement();
            var resDef = research.ResearchDef;
            // The delegate reads the viewer faction's research each time it runs, not the object
            // present when the row was made.
            freeElement.Init(research, () => _context.ViewerFaction.Research.GetTotalTimeLeft(research), research.GetLocalizedName(), VisualSettings.FirstOrDefault(t => t.Type == TrackerType.Research)?.ViewElementDef);
            OnAddedElement(freeElement);
        }

        private UIFactionDataTrackerElement CreateNewElement()
        {
            return UnityEngine.Object.Instantiate<UIFactionDataTrackerElement>(this.TrackerRowPrefab, this.CurrentEventsContainer, false);
        }

        /// <summary>
        /// Takes an idle row from the pool first and instantiates a new one under
        /// CurrentEventsContainer only when the pool is empty.
        /// </summary>
        UIFactionDataTrackerElement GetFreeElement()
        {
            if(CurrentEventsPool.Count > 0)
            {
                return CurrentEventsPool.Dequeue();
            }
            else
            {
                return CreateNewElement();
            }
        }

        void OnTrackerEnd(UIFactionDataTrackerElement element)
        {
            Dispose(element);
        }

        /// <summary>
        /// Cancels the row and returns it to the pool at once, but its removal from the tracked
        /// list waits for the next UpdateData.
        /// </summary>
        void Dispose(UIFactionDataTrackerElement element)
        {
            _elementsToRemove.Add(element);
            element.Cancel();
            CurrentEventsPool.Enqueue(element);
            _needsRefresh = true;

        }



        /// <summary>
        /// Time to the next whole hour: at 14:20:30 the hour is advanced to 15:20:30 and truncated
        /// to 15:00:00, giving 39.5 minutes less Mathf.Epsilon; at 14:00:00 it gives 60 minutes.
        /// </summary>
        private TimeUnit GetNextHourUpdate(Timing timing)
        {
            DateTime currentTime = timing.Now.DateTime;
            DateTime nextHour = currentTime.AddHours(1);
            nextHour = new DateTime(nextHour.Year, nextHour.Month, nextHour.Day, nextHour.Hour, 0, 0, 0);

            return TimeUnit.FromMinutes((float)(nextHour - currentTime).TotalMinutes - Mathf.Epsilon);
        }
    }
}
