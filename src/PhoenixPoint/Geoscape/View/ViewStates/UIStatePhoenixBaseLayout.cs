/*
 * Shows the layout screen of one Phoenix base. On entry it switches the UI layer and input to the
 * base screens, requests a game pause and turns off camera input. If no base was given, it falls
 * back to the viewer faction's first functioning Phoenix base site. It then starts the base layout
 * module with that base and the new-base flag, and starts the info bar and section bar after it.
 * Each cancel goes back one layer, following the layout module's current mode, and only leaves to
 * Geoscape from mode None. ExitState closes the modules that entry opened.
 */
using System;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
	public class UIStatePhoenixBaseLayout : GeoscapeViewState
	{
		private UIModuleBaseLayout _baseLayoutModule
		{
			get
			{
				return this._geoscapeModules.BaseLayoutModule;
			}
		}

		private UIModuleInfoBar _resourcesModule
		{
			get
			{
				return this._geoscapeModules.ResourcesModule;
			}
		}

		private UIModuleGeoSectionBar _sectionBarModule
		{
			get
			{
				return this._geoscapeModules.GeoSectionBarModule;
			}
		}

		private UIModuleConfirmation _confirmationModule
		{
			get
			{
				return this._geoscapeModules.ConfirmationModule;
			}
		}

		/// <summary>
		/// Both flags are fixed for this state, and cancel handling is done in OnCancel below,
		/// which picks its action from the layout module's mode.
		/// </summary>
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

		/// <summary>
		/// The base may be null, in which case EnterState chooses one. newBaseUI is kept and passed
		/// on to the layout module's Init in SelectBase.
		/// </summary>
		public UIStatePhoenixBaseLayout(GeoPhoenixBase @base, bool newBaseUI = false)
		{
			this._base = @base;
			this._newBaseUI = newBaseUI;
		}

		protected override void EnterState()
		{
			base.EnterState();
			this.Context.View.MainUILayer.SetActiveState("PXBaseLayout");
			this.Context.View.RequestGamePause();
			this.Context.View.SetInputState("PXBase");
			this.Context.View.SetCameraInputEnabled(false);
			// Fallback for a state built without a base: the first site, in the order of the
			// faction's Sites, that is a Phoenix base in Functioning state. If there is none,
			// _base stays null and null is passed to SelectBase.
			if (this._base == null)
			{
				GeoSite geoSite = (from p in this.Context.ViewerFaction.Sites
				where p.Type == GeoSiteType.PhoenixBase && p.State == GeoSiteState.Functioning
				select p).FirstOrDefault<GeoSite>();
				if (geoSite != null)
				{
					this._base = geoSite.GetComponent<GeoPhoenixBase>();
				}
			}
			// The layout module is initialised before the info bar and section bar are set up.
			this.SelectBase(this._base);
			this.Context.Level.SceneReferences.ActivateScene(GeoSceneReferences.ActiveSceneReference.Geoscape);
			this._resourcesModule.Init(this.Context);
			this._resourcesModule.ShowPhoenixBasesOnlyResources();
			this._sectionBarModule.Init(this.Context, UIGeoSection.PhoenixBases);
			Debug.Log("Geoscape UI State: PXBaseLayout");
		}

		protected override void ExitState()
		{
			this._resourcesModule.Done();
			this._baseLayoutModule.Uninit();
			// The confirmation module is null-checked here, so exit still completes without one.
			if (this._confirmationModule != null)
			{
				this._confirmationModule.Close();
			}
			this._sectionBarModule.Deinit();
			base.ExitState();
		}

		protected override void OnCancel()
		{
			// Each cancel undoes only the innermost layer. For example, with the build menu open
			// the first cancel hides it, and the next cancel acts on whatever mode the module
			// reports after that. Only None hands control back to Geoscape content through the
			// section bar.
			switch (this._baseLayoutModule.Mode)
			{
			case UIModuleBaseLayout.PhoenixBaseLayoutMode.None:
				this._sectionBarModule.ActivateGeoscapeContent();
				return;
			case UIModuleBaseLayout.PhoenixBaseLayoutMode.FacilityInfo:
				this._baseLayoutModule.HideFacilityInfo();
				return;
			case UIModuleBaseLayout.PhoenixBaseLayoutMode.Building:
				this._baseLayoutModule.HideBuildMenu();
				return;
			case UIModuleBaseLayout.PhoenixBaseLayoutMode.Confirmation:
				this._baseLayoutModule.ConfirmationDialogue.Cancel();
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Stores the base and initialises the layout module for it. The base may be null if the
		/// fallback in EnterState found no functioning base.
		/// </summary>
		private void SelectBase(GeoPhoenixBase pxBase)
		{
			this._base = pxBase;
			this._baseLayoutModule.Init(pxBase, this.Context, this._newBaseUI);
		}

		private GeoPhoenixBase _base;

		/// <summary>
		/// Set only by the constructor and read when the layout module is initialised.
		/// </summary>
		public bool _newBaseUI;
	}
}
