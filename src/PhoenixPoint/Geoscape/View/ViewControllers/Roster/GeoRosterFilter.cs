/*
 * Serializable settings for one roster filter mode: the row prefab, the number of rows and the
 * column-header object.
 */
using System;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Roster
{
	[Serializable]
	public class GeoRosterFilter
	{
        public GeoRosterFilterMode Filter;
        public GeoRosterItem ItemPrefab;		        
		public int RosterSize;
		public GameObject ColumnHeadersContainer;
	}
}
