/*
 * Serializable set of victory and defeat titles and descriptions for one mission type, matched by
 * Mission in the haven outcome view.
 */
using System;
using Base.UI;
using PhoenixPoint.Common.Levels.Missions;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	[Serializable]
	public class HavenInfiltrateMissionOutcomeFactionDataEntry
	{
		public TacMissionTypeDef Mission;

		public LocalizedTextBind VictoryKey;

		public LocalizedTextBind DefeatKey;

		public LocalizedTextBind VictoryDescription;

		public LocalizedTextBind DefeatDescription;
	}
}
