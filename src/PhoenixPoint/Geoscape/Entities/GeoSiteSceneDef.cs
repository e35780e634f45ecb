/*
 * Scene-side description of a site on the geoscape globe. The root transform is a pivot rotated at
 * the origin, and the site's world location is read from a child sphere collider. SiteInfo takes a
 * serializable snapshot of a site, and InitfromSiteInfo rebuilds a site from one by copying its
 * collections, so the two never share arrays or lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Common.Core;
using Base.UI;
using UnityEngine;
using Base.Levels.SceneObjectIds;

namespace PhoenixPoint.Geoscape.Entities{

	public class GeoSiteSceneDef : MonoBehaviour, ISceneObjectIdTarget
	{
		public Transform Surface
		{
			get
			{
				// The Unity null check also treats a destroyed transform as missing, so it is
				// fetched again. GetComponentInChildren searches this object and its children for
				// the first SphereCollider.
				if (!this._surface) {
					this._surface = base.GetComponentInChildren<SphereCollider>().transform;
				}
				return this._surface;
			}
		}

		public Vector3 Position
		{
			get
			{
				return this.Surface.position;
			}
		}

		public Transform PivotTransform
		{
			get
			{
				return base.transform;
			}
		}


		public void InitfromSiteInfo(GeoSiteSceneDef.SiteInfo siteInfo)
		{
			base.name = siteInfo.name;
			// The pivot stays at the origin and only its rotation places the site; the child
			// surface's offset then gives Position.
			base.transform.SetPositionAndRotation(Vector3.zero, siteInfo.Rotation);
			this.SiteName = siteInfo.SiteName;
			this.SiteDescription = siteInfo.SiteDescription;
			this.PotentialFactions = siteInfo.PotentialFactions.ToArray<GeoFactionDef>();
			this.Type = siteInfo.Type;
			this.SiteTags = siteInfo.SiteTags.ToList<string>();
		}

		public event Action<GeoSiteSceneDef> PropertyChanged;



		/// <summary>
		/// Returns true on the first given faction found in PotentialFactions; an empty list gives
		/// false.
		/// </summary>
		public bool HasAnyFaction(IList<GeoFactionDef> factions)
		{
			foreach (GeoFactionDef value in factions) {
				if (Array.IndexOf<GeoFactionDef>(this.PotentialFactions, value) != -1) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only adds factions: those already present keep their place, and new ones are appended in
		/// filter order. Nothing is removed, and repeats inside the filter itself are not
		/// collapsed.
		/// </summary>
		public void SetAllFactionsFrom(IList<GeoFactionDef> factionsFilter)
		{
			IEnumerable<GeoFactionDef> newFactions = from f in factionsFilter
												where !this.PotentialFactions.Contains(f)
												select f;
			this.PotentialFactions = this.PotentialFactions.Concat(newFactions).ToArray<GeoFactionDef>();
		}

		/// <summary>
		/// Copies only factions and type; name, tags, texts and rotation stay as they are.
		/// </summary>
		public void CloneFrom(GeoSiteSceneDef site)
		{
			this.PotentialFactions = site.PotentialFactions.ToArray<GeoFactionDef>();
			this.Type = site.Type;
		}

		/// <summary>
		/// Uses default string equality, so the match is exact and case-sensitive.
		/// </summary>
		public bool ContainsSiteTag(string tag)
		{
			return this.SiteTags.Contains(tag);
		}

		private Transform _surface;

		public GeoFactionDef[] PotentialFactions = new GeoFactionDef[0];

		public GeoSiteType Type = GeoSiteType.Haven;


		[Header("Description:")]
		public LocalizedTextBind SiteName;

		public LocalizedTextBind SiteDescription;

		public List<string> SiteTags = new List<string>();

		[Serializable]
		public class SiteInfo
		{
			public SiteInfo(GeoSiteSceneDef siteSceneDef)
			{

				this.Rotation = siteSceneDef.PivotTransform.localRotation;
				this.SiteName = siteSceneDef.SiteName;
				this.SiteDescription = siteSceneDef.SiteDescription;
				this.PotentialFactions = siteSceneDef.PotentialFactions.ToArray<GeoFactionDef>();
				this.Type = siteSceneDef.Type;
				this.SiteTags = siteSceneDef.SiteTags.ToList<string>();
				this.name = siteSceneDef.name;
				this.WorldPosition = siteSceneDef.Position;

			}

			public string name;

			public LocalizedTextBind SiteName;

			public LocalizedTextBind SiteDescription;

			public GeoFactionDef[] PotentialFactions;

			public GeoSiteType Type;

			public List<string> SiteTags;

			public Quaternion Rotation;

			public Vector3 WorldPosition;
		}
	}
}
