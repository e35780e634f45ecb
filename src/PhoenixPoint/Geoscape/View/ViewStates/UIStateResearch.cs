/*
 * Shows the research screen. On entry it records whether level timing was paused, forces it
 * paused, switches the UI layer and input to Research, requests a game pause and starts the
 * section bar, research module and info bar. It initialises every scroller under the research
 * module with the input source and turns off camera input. Cancel returns to Geoscape content
 * through the section bar. Exit calls the base ExitState first and then shuts down the section bar
 * and research module.
 */
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
	public class UIStateResearch : GeoscapeViewState
	{
		private UIModuleGeoSectionBar _sectionBarModule
		{
			get
			{
				return this._geoscapeModules.GeoSectionBarModule;
			}
		}

		private UIModuleResearch _researchModule
		{
			get
			{
				return this._geoscapeModules.ResearchModule;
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
			base.EnterState();
			// The previous paused flag is read before timing is forced to paused; otherwise it
			// would always read true.
			this._wasPaused = this.Context.Level.Timing.Paused;
			this.Context.Level.Timing.Paused = true;
			this.Context.View.MainUILayer.SetActiveState("Research");
			this.Context.View.SetInputState("Research");
			this.Context.View.RequestGamePause();
			this._sectionBarModule.Init(this.Context, UIGeoSection.Research);
			this._researchModule.Init(this.Context);
			this._resourcesModule.Init(this.Context);
			// Passing true includes inactive scrollers, and the results are copied into a list
			// before the loop.
			foreach (VerticalScrollRectScroller verticalScrollRectScroller in new System.Collections.Generic.List<VerticalScrollRectScroller>(this._researchModule.GetComponentsInChildren<VerticalScrollRectScroller>(true)))
			{
				verticalScrollRectScroller.Init(this.Context.Input);
			}
			this.Context.View.SetCameraInputEnabled(false);
			Debug.Log("Geoscape UI State: Research");
		}

		protected override void ExitState()
		{
			base.ExitState();
			this._sectionBarModule.Deinit();
			this._researchModule.Uninit();
		}

		protected override void OnCancel()
		{
			this._sectionBarModule.ActivateGeoscapeContent();
		}

		private bool _wasPaused;
	}
}
