/*
 * Data for a timed status bar message: start and end times, an actor, and a callback that returns
 * the current text.
 */
using System;
using Base.Core;
using PhoenixPoint.Geoscape.Entities;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
	public class StatusBarTimedMessage
	{
		public TimeUnit TimeStart;
		public TimeUnit TimeEnd;

		public GeoActor ChaseActor;

		public Func<string> UpdateMessageHandler;
	}
}
