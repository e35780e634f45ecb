/*
 * Data for a sliding door: the events played when it opens and closes.
 */
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Eventus;

namespace PhoenixPoint.Tactical.Levels
{
	public class SlidingDoorDef : TacticalActorBaseDef
	{
		public TacticalEventDef OpenEventDef;

		public TacticalEventDef CloseEventDef;
	}
}
