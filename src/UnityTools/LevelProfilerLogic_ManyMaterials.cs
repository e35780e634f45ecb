/*
 * Finds objects whose renderer has more than one material slot, weights each by its slot count,
 * and sorts them highest first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityTools.LevelDesign;

namespace UnityTools
{
	public class LevelProfilerLogic_ManyMaterials : ILevelProfilerLogic
	{
		public InformationEntry Process( GameObject[] allObjects )
		{
			var outList = new List< InformationEntryData >();

			foreach ( GameObject obj in allObjects )
			{
				var foundRenderer = obj.GetComponent< Renderer >();

				// Slots are counted, not distinct materials, so the same material in two slots
				// still qualifies with weight 2.
				if ( foundRenderer != null && foundRenderer.sharedMaterials.Length > 1 )
				{
					// Data is the GameObject here, not the renderer.
					var entry = new InformationEntryData() { Data = obj, Weight = foundRenderer.sharedMaterials.Length };
					outList.Add( entry );
				}
			}

			outList.Sort( ( x, y ) => y.Weight.CompareTo( x.Weight ) );

			return new InformationEntry()
			{
				ShortName = "Objs. w/ Many Materials",
				DisplayValue = outList.Count,
				Data = outList
			};
		}
	}
}
