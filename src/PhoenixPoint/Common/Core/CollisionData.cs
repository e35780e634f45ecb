/*
 * Holds per-material collision data and a default physic material. Init initialises each entry,
 * and a lookup returns the first entry whose Material matches, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
	[Serializable]
	public class CollisionData
	{
		public List<MaterialData> Materials;
		public PhysicMaterial DefaultMaterial;

		public void Init()
		{
			this.Materials.ForEach(delegate(MaterialData m)
			{
				m.Init();
			});
		}

		public MaterialData GetDataForMaterial(PhysicMaterial material)
		{
			return this.Materials.FirstOrDefault((MaterialData m) => m.Material == material);
		}

	}
}
