/*
 * Editor filter criteria for sites: a site type, where None means any, plus faction and tag lists
 * that match every site when empty.
 */
using System.Collections.Generic;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.MapEditor
{
	public class GeoSiteFilter
	{
		public GeoSiteType SiteTypeFilter;
		public readonly IList<GeoFactionDef> FactionsFilter = new List<GeoFactionDef>();
		public List<string> TagFilter = new List<string>();
	}
}
