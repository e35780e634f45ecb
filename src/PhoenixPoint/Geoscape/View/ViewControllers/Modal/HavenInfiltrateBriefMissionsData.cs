/*
 * Payload the haven infiltration brief reads from its modal: the offered missions, the haven and
 * zone, and Result, which is set to the mission currently displayed.
 */
using System.Collections.Generic;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class HavenInfiltrateBriefMissionsData
	{
		public List<GeoMission> Missions;

		public GeoHaven Haven;

		public GeoHavenZone Zone;

		public GeoMission Result;
	}
}
