/*
 * Research requirement that counts site visits the faction reports through its first-time visit
 * event, applying the same owner, site type and alien base filters as the site-inspection
 * requirement. Subscription follows the base class: made in Initialize, dropped on completion or
 * Uninitialize.
 */
using System;
using Base.Defs;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers;
using PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase;
using UnityEngine;
using UnityEngine.Events;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
	public class VisitSiteRequirement : ResearchRequirement
	{
		/// <summary>
		/// RequirementDef is cast on each access, so this is usable only after Initialize.
		/// </summary>
		private VisitSiteRequirementDef _visitSiteDef { get { return (VisitSiteRequirementDef)RequirementDef; } }
		public VisitSiteRequirement(ResearchRequirementDef def) : base(def) { }
		protected override void SubscribeEvents(GeoFaction faction)
		{
			faction.OnSiteFirstTimeVisitEventHandler += OnSiteVisited;
		}
		protected override void UnsubscribeEvents(GeoFaction faction)
		{
			faction.OnSiteFirstTimeVisitEventHandler -= OnSiteVisited;
		}

		private void OnSiteVisited(GeoFaction controller, GeoSite site)
		{
			// A site without a GeoAlienBase yields null here, which fails any non-null alien base
			// filter.
			GeoAlienBase geoAlienBase = site.GetComponent<GeoAlienBase>();
			bool alienTypeMatches = true;
			if (_visitSiteDef.AlienBaseDef != null)
			{
				alienTypeMatches = geoAlienBase?.AlienBaseTypeDef == _visitSiteDef.AlienBaseDef;
			}

			// A null FactionDef or GeoSiteType.None turns that filter off. Each matching visit adds
			// 1 to progress.
			if ((_visitSiteDef.FactionDef == null || site.Owner.Def == _visitSiteDef.FactionDef) &&
				(_visitSiteDef.Type == GeoSiteType.None || _visitSiteDef.Type == site.Type) && alienTypeMatches)
			{
				UpdateProgress();
			}
		}
	}
}
