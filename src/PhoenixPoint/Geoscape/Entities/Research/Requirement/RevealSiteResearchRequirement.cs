/*
 * Research requirement that counts site inspections by the faction matching the def's filters on
 * owner faction, site type and alien base type. It subscribes to the faction's site-inspected
 * event during initialization and unsubscribes when complete or uninitialized.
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
	public class RevealSiteResearchRequirement : ResearchRequirement
	{
		/// <summary>
		/// RequirementDef is cast on each access, so this is usable only after Initialize.
		/// </summary>
		private RevealSiteResearchRequirementDef _revealSiteDef { get { return (RevealSiteResearchRequirementDef)RequirementDef; } }
		public RevealSiteResearchRequirement(ResearchRequirementDef def) : base(def) { }

		protected override void SubscribeEvents(GeoFaction faction)
		{
			faction.OnSiteInspected += OnSiteInspected;
		}

		protected override void UnsubscribeEvents(GeoFaction faction)
		{
			faction.OnSiteInspected -= OnSiteInspected;
		}

		private void OnSiteInspected(GeoFaction controller, GeoSite site)
		{
			// A site without a GeoAlienBase yields null here, which fails any non-null alien base
			// filter.
			GeoAlienBase geoAlienBase = site.GetComponent<GeoAlienBase>();
			bool alienTypeMatches = true;
			// With no alien base type set, every site passes this filter.
			if (_revealSiteDef.AlienBaseDef != null)
			{
				alienTypeMatches = geoAlienBase?.AlienBaseTypeDef == _revealSiteDef.AlienBaseDef;
			}
			
			// A null FactionDef or GeoSiteType.None turns that filter off. Each matching inspection
			// adds 1 to progress.
			if ((_revealSiteDef.FactionDef == null || site.Owner.Def == _revealSiteDef.FactionDef) &&
				(_revealSiteDef.Type == GeoSiteType.None || _revealSiteDef.Type == site.Type) && alienTypeMatches)
			{
				UpdateProgress();
			}
		}
	}
}
