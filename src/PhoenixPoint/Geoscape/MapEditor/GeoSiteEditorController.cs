/*
 * Keeps a map-editor site's visuals in step with the current editor filter while in edit mode.
 * Start removes the component in play mode; otherwise it calls Init with an empty filter. Init
 * subscribes to the site definition's change event so each edit re-runs OnValidate. OnValidate
 * greys out or shows the visuals and warns when the site is not under a 'Sites' parent.
 * UpdateAccordingToFilter writes the filter's values onto the site instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View;
using UnityEngine;

namespace PhoenixPoint.Geoscape.MapEditor
{
	[ExecuteInEditMode]
	public class GeoSiteEditorController : MonoBehaviour
	{
		public Transform VisualsContainer;
		public MeshRenderer SiteIconRenderer;

		private GeoSiteSceneDef _definition;
		[HideInInspector]
		public GeoSiteFilter Filter;
		private Material _visualsMaterial;

		/// <summary>
		/// Looks up the GeoSiteSceneDef on the same GameObject on first use and caches it.
		/// </summary>
		public GeoSiteSceneDef Definition
		{
			get
			{
				if (_definition == null)
					_definition = GetComponent<GeoSiteSceneDef>();
				return _definition;
			}
		}

		public void Init(GeoSiteFilter filter, bool refresh)
		{
			Filter = filter;
			// Unsubscribing first keeps repeated Init calls from registering the handler twice.
			this.Definition.PropertyChanged -= new Action<GeoSiteSceneDef>(this.OnPropertyChange);
			this.Definition.PropertyChanged += new Action<GeoSiteSceneDef>(this.OnPropertyChange);
			if (!refresh)
				return;
			this.OnValidate();
		}

		public void OnValidate()
		{
			// Does nothing in play mode or when the object is not part of a valid scene.
			if (Application.isPlaying || !this.gameObject.scene.IsValid())
				return;

			if (Filter != null)
			{
				// A site is filtered out if any active criterion fails: a set type that differs, a
				// non-empty faction list with no faction on the site, or a non-empty tag list with
				// none of its tags on the site. A None type or empty list matches every site.
				bool filteredOut = Filter.SiteTypeFilter != GeoSiteType.None && Filter.SiteTypeFilter != this.Definition.Type || Filter.FactionsFilter.Count != 0 && !Definition.HasAnyFaction(this.Filter.FactionsFilter) || Filter.TagFilter.Count > 0 && Filter.TagFilter.FirstOrDefault(tag => this.Definition.ContainsSiteTag(tag)) == null;
				RefreshVisuals(filteredOut);
			}
			if (this.transform.parent != null && !transform.parent.name.StartsWith("Sites"))
				Debug.LogError(string.Format("Every site must be child of the 'Sites' object. In object {0}", this.gameObject), this);
		}

		public void UpdateAccordingToFilter()
		{
			// Copies each active criterion onto the definition, then revalidates so the visuals
			// reflect the new values.
			if (Filter.FactionsFilter.Count != 0)
				Definition.SetAllFactionsFrom(this.Filter.FactionsFilter);
			if (Filter.SiteTypeFilter != GeoSiteType.None)
				Definition.Type = Filter.SiteTypeFilter;
			if (Filter.TagFilter.Count > 0)
				Definition.SiteTags = new List<string>(this.Filter.TagFilter);
			OnValidate();
		}

		public void CloneFrom(GeoSiteEditorController otherComponent)
		{
		}

		private void OnPropertyChange(GeoSiteSceneDef definition)
		{
			OnValidate();
		}

		private void OnDestroy()
		{
			if (!Definition)
				return;
			Definition.PropertyChanged -= new Action<GeoSiteSceneDef>(OnPropertyChange);
		}

		private void Start()
		{
			if (Application.isPlaying)
			{
				Destroy(this);
			}
			else
				Init(new GeoSiteFilter(), true);
		}

		private void RefreshVisuals(bool filteredOut)
		{
			// The container may hold at most one visual child; more is treated as an error.
			if (VisualsContainer.childCount > 1)
				throw new Exception(string.Format("{0} has more than one active visual", this));
			GeoSiteVisualsDefs instance = GeoSiteVisualsDefs.Instance;
			if (filteredOut)
			{
				// The icon material is only replaced when it differs from the one last applied,
				// which _visualsMaterial remembers.
				if (_visualsMaterial != instance.FilteredOut)
					GeoSiteVisualsController.ReplaceActiveVisuals(SiteIconRenderer, instance.FilteredOut);
				_visualsMaterial = instance.FilteredOut;
				VisualsContainer.gameObject.SetActive(false);
			}
			else
			{
				if (_visualsMaterial != instance.Unknown)
					GeoSiteVisualsController.ReplaceActiveVisuals(SiteIconRenderer, instance.Unknown);
				_visualsMaterial = instance.Unknown;
				VisualsContainer.gameObject.SetActive(true);
			}
		}
	}
}
