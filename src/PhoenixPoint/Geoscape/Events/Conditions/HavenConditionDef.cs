/*
 * Event condition on a haven site: the leader's diplomacy toward a faction, the population, the
 * starving population, the leader's sex, and whether a zone with a keyword is present. Each check
 * is read from the site's GeoHaven component and skipped at its default value, and the first
 * failing check returns false.
 */
using Base.Defs;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
namespace PhoenixPoint.Geoscape.Events.Conditions
{
	[DontCreateDefaultDefInstance]
	public class HavenConditionDef : GeoEventVariationConditionDef
	{
		public ComparisonOperator LeaderDiplomacyCondition;

		public GeoFactionDef WithFactionDiplomacy;

		public int LeaderDiplomacyValue;

		public GeoCharacterSex LeaderSex;

		public string PresentZoneKeyword;

		public ComparisonOperator PopulationCondition;

		public int PopulationValue;

		public ComparisonOperator StarvationRateCondition;

		public int StarvationRateValue;

		public override bool IsTrue(GeoscapeEventContext context)
		{
			return IsTrueForSite(context.Site, context.TriggeringFaction);
		}

		public override bool IsTrueForSite(Entities.GeoSite site, GeoFaction visitingFaction)
		{
			GeoHaven geoHaven = site.GetComponent<GeoHaven>();
			if (LeaderDiplomacyCondition != 0)
			{
				GeoLevelController geoLevelController = Base.Core.GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
				// Diplomacy is measured toward the visiting faction unless WithFactionDiplomacy
				// names another faction.
				GeoFaction faction = ((WithFactionDiplomacy == null) ? visitingFaction : geoLevelController.GetFaction(WithFactionDiplomacy));
				if (!Compare(geoHaven.Leader.Diplomacy.GetDiplomacy(faction), LeaderDiplomacyValue, LeaderDiplomacyCondition))
				{
					return false;
				}
			}
			if (PopulationCondition != 0 && !Compare(geoHaven.Population, PopulationValue, PopulationCondition))
			{
				return false;
			}
			// The starving population count is compared with StarvationRateValue as a whole
			// number.
			if (StarvationRateCondition != 0 && !Compare(geoHaven.GetStarvingPopulation(), StarvationRateValue, StarvationRateCondition))
			{
				return false;
			}
			if (LeaderSex != 0 && geoHaven.Leader.Identity.Sex != LeaderSex)
			{
				return false;
			}
			if (!string.IsNullOrEmpty(PresentZoneKeyword))
			{
				bool hasZone = false;
				foreach (Entities.Sites.GeoHavenZone zone in geoHaven.Zones)
				{
					// Zones whose State is the zero value are passed over even if they carry the
					// keyword.
					if (zone.State != 0 && zone.Def.Keywords.Contains(PresentZoneKeyword))
					{
						hasZone = true;
						break;
					}
				}
				if (!hasZone)
				{
					return false;
				}
			}
			return true;
		}
	}
}
