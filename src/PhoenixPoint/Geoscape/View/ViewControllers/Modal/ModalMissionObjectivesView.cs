/*
 * Serializable group of objective art entries for one faction, which the brief searches by the
 * haven owner's faction definition.
 */
using System;
using System.Collections.Generic;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	[Serializable]
	public class ModalMissionObjectivesView
	{
		public GeoFactionDef Faction;

		public List<ModalMissionObjectiveViewEntry> Missions;
	}
}
