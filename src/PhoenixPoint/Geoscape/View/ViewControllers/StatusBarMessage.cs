/*
 * Plain data pairing a geoscape log entry with an actor, ChaseActor, for the status bar.
 */
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
	public class StatusBarMessage
	{
        public GeoscapeLogEntry Message;

        public GeoActor ChaseActor;
	}
}
