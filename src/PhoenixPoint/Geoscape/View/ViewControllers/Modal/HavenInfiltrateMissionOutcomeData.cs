/*
 * Serializable list of per-mission outcome texts, which the haven outcome view searches by mission
 * definition.
 */
using System;
using System.Collections.Generic;
using Base.UI;
using PhoenixPoint.Common.Levels.Missions;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	[Serializable]
	public class HavenInfiltrateMissionOutcomeData
	{
		public List<HavenInfiltrateMissionOutcomeFactionDataEntry> Missions;
	}
}
