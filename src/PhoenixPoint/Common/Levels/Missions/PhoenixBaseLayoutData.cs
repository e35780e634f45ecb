/*
 * Holds a Phoenix base layout: lists of real and fake facilities, plus the entrance side and the
 * breaching point count. IsValidLayout only requires at least one real facility. Validate only
 * logs errors, and never removes entries, when two entries in the same list share a grid position
 * and corridor level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Defs;
using Base.Levels;
using Base.Serialization;
using Base.Serialization.General;
using Newtonsoft.Json;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.MapGeneration;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
	[Serializable]
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class PhoenixBaseLayoutData
	{
		public bool IsValidLayout
		{
			get
			{
				return this.Facilities.Count > 0;
			}
		}

		public void Validate()
		{
			foreach (PhoenixBaseFacilityData facility in this.Facilities)
			{
				// The reference comparison excludes the entry itself. A clash is reported from
				// both sides, so two facilities at (1,2) on the same level log two errors. The
				// same cell on different corridor levels is allowed.
				if (this.Facilities.Any((PhoenixBaseFacilityData p) => p != facility && p.GridPosition == facility.GridPosition && p.IsCorridorLevel == facility.IsCorridorLevel))
				{
					Debug.LogError(string.Format("Facilitiy {0} at pos {1} corridor {2} has another Facilitiy on the same position!", facility.ParcelDef, facility.GridPosition, facility.IsCorridorLevel));
				}
			}
			foreach (PhoenixBaseFacilityData fake in this.Fakes)
			{
				// Fakes are checked only against other fakes, so a fake may share a slot with a
				// real facility.
				if (this.Fakes.Any((PhoenixBaseFacilityData p) => p != fake && p.GridPosition == fake.GridPosition && p.IsCorridorLevel == fake.IsCorridorLevel))
				{
					Debug.LogError(string.Format("Fake {0} at pos {1} corridor {2} has another  fake on the same position!", fake.ParcelDef, fake.GridPosition, fake.IsCorridorLevel));
				}
			}
		}

		public List<PhoenixBaseFacilityData> Facilities = new List<PhoenixBaseFacilityData>();

		public List<PhoenixBaseFacilityData> Fakes = new List<PhoenixBaseFacilityData>();

		public PhoenixBaseLayoutEdge BaseEntranceSide;

		public int BreachingPoints;
	}
}
