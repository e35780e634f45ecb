/*
 * Per-area speed settings looked up by nav area, with area names resolved through the nav mesh
 * into a dictionary on first lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Levels.Nav;
using UnityEngine;

namespace Base.Entities
{
	[Serializable]
	public class NavAreaData
	{
		public string Name;
		public float SpeedFactor;
		public float SpeedBase;
	}

	[CreateAssetMenu(fileName = "NavMeshAreasDef", menuName = "Defs/Entities/NavMeshAreasDef")]
	public class NavMeshAreasDef : BaseDef
	{
		public NavAreaData[] Areas = new NavAreaData[0];

		protected Dictionary<NavAreas, NavAreaData> _areaToData;

		public NavAreaData GetAreaData(NavAreas area, INavMesh navMesh)
		{
			// Built once from the first navMesh passed, and ToDictionary throws if two names
			// resolve to the same area.
			if (_areaToData == null) {
				_areaToData = Areas.ToDictionary(areaData => navMesh.GetNavAreas(areaData.Name));
			}
			_areaToData.TryGetValue(area, out NavAreaData data);
			return data;
		}
	}
}
