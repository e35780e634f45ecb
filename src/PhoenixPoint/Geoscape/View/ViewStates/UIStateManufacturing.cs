/*
 * Drives the manufacturing screen. On entry it pauses geoscape time and initialises the section
 * bar, the manufacturing list and the resources bar. It subscribes to resource and queue-order
 * changes so costs and progress stay current, and removes those handlers on exit. Cancel asks for
 * confirmation when there are items to scrap. Leaving either pops back to the previous state or
 * returns to the geoscape view through the section bar, depending on how the state was built.
 */
using Base.Core;
using Base.Input;
using Base.UI.MessageBox;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.View.ViewControllers.Manufacturing;
using PhoenixPoint.Geoscape.View.ViewModules;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    public class UIStateManufacturing : GeoscapeViewState
    {
        private UIModuleGeoSectionBar _sectionBarModule
        {
            get
            {
                return _geoscapeModules.GeoSectionBarModule;
            }
        }

        private UIModuleManufacturing _manufacturingModule
        {
            get
            {
                return _geoscapeModules.ManufacturingModule;
            }
        }

        private UIModuleInfoBar _resourcesModule
        {
            get
            {
                return _geoscapeModules.ResourcesModule;
            }
        }

        protected override bool ProcessBackToPreviousState
        {
            get
            {
                return false;
            }
        }

        protected override bool AlwaysProcessSelectCancel => true;

        /// <summary>
        /// filter and order are handed to the manufacturing module on entry, and either may be
        /// null. popOnExit decides whether a confirmed Cancel pops this state or goes back to the
        /// geoscape content.
        /// </summary>
        public UIStateManufacturing(Predicate<IManufacturable> filter = null, Func<IManufacturable, IComparable> order = null, bool popOnExit = false)
        {
            _filter = filter;
            _order = order;
            _popOnExit = popOnExit;
        }

        protected override void EnterState()
        {
            base.EnterState();
            // The paused flag is recorded before it is forced to true, so the earlier value is
            // kept.
            _wasPaused = base.Context.Level.Timing.Paused;
            base.Context.Level.Timing.Paused = true;
            base.Context.View.MainUILayer.SetActiveState("Manufacture");
            base.Context.View.SetInputState("Manufacturing");
            base.Context.View.RequestGamePause();
            Debug.Log("Geoscape UI State: Manufacturing");
            _sectionBarModule.Init(base.Context, UIGeoSection.Manufacturing);
            _manufacturingModule.Init(base.Context, _filter, _order, UIModuleManufacturing.UIMode.Manufacture);
            _resourcesModule.Init(base.Context);
            base.Context.View.FactionResourcesChanged += OnResourcesChanged;
            // The viewer faction may have no Manufacture. ExitState repeats the same null check,
            // so subscribe and unsubscribe always match.
            if (base.Context.ViewerFaction.Manufacture != null)
            {
                base.Context.ViewerFaction.Manufacture.OnQueueReordered += OnQueueReordered;
            }
            // Passing true includes inactive children, so scrollers that are hidden at this moment
            // also get the input context.
            foreach (VerticalScrollRectScroller scroller in new List<VerticalScrollRectScroller>(_manufacturingModule.GetComponentsInChildren<VerticalScrollRectScroller>(true)))
            {
                scroller.Init(base.Context.Input);
            }
            base.Context.View.SetCameraInputEnabled(false);
        }

        protected override bool OnInputEvent(InputEvent ev)
        {
            // Cancel is always consumed. With items to scrap, the state is left only after a
            // confirmation. Without them it returns to the previous state at once. Other input is
            // passed on by returning false.
            if (ev.Type == InputEventType.Pressed && ev.Name == "Cancel")
            {
                if (_manufacturingModule.HasItemsToScrap)
                {
                    _manufacturingModule.ShowExitScreenConfirmation(ConfirmLeave);
                }
                else
                {
                    SwitchToPreviousState();
                }
                return true;
            }
            return false;
        }

        private void ShowConfirmation()
        {
            _manufacturingModule.ShowExitScreenConfirmation(ConfirmLeave);
        }

        /// <summary>
        /// Only a Yes answer leaves. Any other answer keeps the screen open.
        /// </summary>
        protected void ConfirmLeave(MessageBoxCallbackResult res)
        {
            if (res.DialogResult == MessageBoxResult.Yes)
            {
                Cancel();
            }
        }

        /// <summary>
        /// Any wallet change clears the current selection. Item costs are recomputed only while the
        /// module is in Manufacture mode.
        /// </summary>
        private void OnResourcesChanged(Wallet wallet, ResourcePack diff, OperationReason reason)
        {
            _manufacturingModule.ResetCurrentlySelected();
            if (_manufacturingModule.Mode == UIModuleManufacturing.UIMode.Manufacture)
            {
                foreach (GeoManufactureItem item in _manufacturingModule.Items)
                {
                    item.UpdateCostData();
                }
            }
        }

        private void OnQueueReordered()
        {
            _sectionBarModule.UpdateProgressBar(UIGeoSection.Manufacturing);
        }

        protected override void ExitState()
        {
            // The module is closed and the handlers are removed before base.ExitState, mirroring
            // the order used in EnterState.
            _manufacturingModule.Close();
            _filter = null;
            base.Context.View.FactionResourcesChanged -= OnResourcesChanged;
            if (base.Context.ViewerFaction.Manufacture != null)
            {
                base.Context.ViewerFaction.Manufacture.OnQueueReordered -= OnQueueReordered;
            }
            _sectionBarModule.Deinit();
            base.ExitState();
        }

        /// <summary>
        /// With popOnExit the previous state comes back. Otherwise the section bar switches to the
        /// geoscape content.
        /// </summary>
        private void Cancel()
        {
            _manufacturingModule.Close();
            if (_popOnExit)
            {
                SwitchToPreviousState();
            }
            else
            {
                _sectionBarModule.ActivateGeoscapeContent();
            }
        }

        private bool _wasPaused;
        private Predicate<IManufacturable> _filter;
        private Func<IManufacturable, IComparable> _order;
        private bool _popOnExit;
    }
}
