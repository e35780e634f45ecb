using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Common.Levels.Missions
{
	/// <summary>
	/// Who attacks a Phoenix base: the faction, the deployment it brings and the sites the attack
	/// comes from.
	/// </summary>
	public class PhoenixBaseAttacker
	{
		public GeoFaction Faction { get; }
		public int Deployment { get; }
		public IEnumerable<GeoSite> ParticipatingSites { get; }

		public PhoenixBaseAttacker(GeoFaction faction, int deployment, IEnumerable<GeoSite> participatingSites = null)
		{
			Faction = faction;
			Deployment = deployment;
			ParticipatingSites = participatingSites?.ToList() ?? new List<GeoSite>();
		}
	}
}
