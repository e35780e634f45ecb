/*
 * Asset definition for a geoscape site: it creates GeoSiteInstaceData for each instance and holds
 * the site's addon options, its exploration time in hours and whether it can be revealed.
 */
using Base.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities {
	[CreateAssetMenu(fileName = "GeoSiteDef", menuName = "Defs/Levels/Sites/GeoSiteDef", order = 10)]
	public class GeoSiteDef : GeoActorDef
	{
		public override ActorInstanceData CreateInstanceData()
		{
			return new GeoSiteInstaceData();
		}

		public bool CanBuildAddons;

		public GeoSiteAddonDef[] Addons = new GeoSiteAddonDef[0];

		public int ExplorationTimeHours = 12;

		public bool CanBeRevealed = true;
	}
}
