/*
 * Shows the screen for restocking items the Phoenix faction is missing. On entry it pauses the
 * game, sets the Replenish UI layer with Manufacturing input and section, and fills the module
 * with the faction's missing items. It also starts the info bar, initialises every scroller under
 * the module with the input source, turns off camera input and hooks the OK button. Any change in
 * faction resources resets the current selection and recalculates every item's cost. OK and cancel
 * both finish the queried state. ExitState unhooks the two handlers that entry added.
 */
using System.Collections.Generic;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.View.ViewControllers;
using static PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers.Manufacturing;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
	public class UIStateReplenish : GeoscapeViewState
	{
		private UIModuleGeoSectionBar _sectionBarModule
		{
			get
			{
				return this._geoscapeModules.GeoSectionBarModule;
			}
		}

		private UIModuleReplenish _replenishModule
		{
			get
			{
				return this._geoscapeModules.ReplenishModule;
			}
		}

		private UIModuleInfoBar _resourcesModule
		{
			get
			{
				return this._geoscapeModules.ResourcesModule;
			}
		}

		protected override bool ProcessBackToPreviousState
		{
			get
			{
				return false;
			}
		}

		protected override bool AlwaysProcessSelectCancel
		{
			get
			{
				return true;
			}
		}

		protected override void EnterState()
		{
			this.Context.View.MainUILayer.SetActiveState("Replenish");
			this.Context.View.SetInputState("Manufacturing");
			this.Context.View.RequestGamePause();
			Debug.Log("Geoscape UI State: Replenish");
			this._sectionBarModule.Init(this.Context, UIGeoSection.Manufacturing);
			// The as cast makes a non-Phoenix viewer faction null here, and the call would then
			// throw, so this state expects the viewer to be a GeoPhoenixFaction.
			List<MissingItems> missingItems = (this.Context.ViewerFaction as GeoPhoenixFaction).GetMissingItems();
			this._replenishModule.Init(this.Context, missingItems);
			this._resourcesModule.Init(this.Context);
			this.Context.View.FactionResourcesChanged += this.OnResourcesChanged;
			// Passing true to GetComponentsInChildren includes inactive scrollers. The results are
			// copied into a list before the loop.
			foreach (VerticalScrollRectScroller verticalScrollRectScroller in new List<VerticalScrollRectScroller>(this._replenishModule.GetComponentsInChildren<VerticalScrollRectScroller>(true)))
			{
				verticalScrollRectScroller.Init(this.Context.Input);
			}
			this.Context.View.SetCameraInputEnabled(false);
			this._replenishModule.OkButton.PointerClicked += this.OnReplenishOKButtonClicked;
			this._replenishModule.StatusBarMessagesModule.Context = this.Context;
		}

		protected override void ExitState()
		{
			Debug.Log("Geoscape UI Exit State: Replenish");
			this._sectionBarModule.Deinit();
			this.Context.View.FactionResourcesChanged -= this.OnResourcesChanged;
			this._replenishModule.OkButton.PointerClicked -= this.OnReplenishOKButtonClicked;
		}

		/// <summary>
		/// The event arguments are ignored. Every resource change resets the selection and
		/// refreshes the cost of all items.
		/// </summary>
		private void OnResourcesChanged(Wallet wallet, ResourcePack diff, OperationReason reason)
		{
			this._replenishModule.ResetCurrentlySelected();
			foreach (GeoManufactureItem geoManufactureItem in this._replenishModule.Items)
			{
				geoManufactureItem.UpdateCostData();
			}
		}

		/// <summary>
		/// The OK button and cancel both end the state the same way.
		/// </summary>
		private void OnReplenishOKButtonClicked()
		{
			this.Context.View.FinishQueriedState();
		}

		protected override void OnCancel()
		{
			this.Context.View.FinishQueriedState();
		}
	}
}
