/*
 * Groups renderers by shared mesh and material list in a first pass, counting occurrences of each
 * combination. A second pass keeps only combinations seen once, weighting each by its material
 * slot count and sorting highest first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityTools.LevelDesign;

namespace UnityTools
{
	public class LevelProfilerLogic_UniqueRenderers : ILevelProfilerLogic
	{
		public InformationEntry Process( GameObject[] allObjects )
		{
			var outList = new List< InformationEntryData >();
			var found = new List< MeshMaterialCombo >();

			foreach ( GameObject obj in allObjects )
			{
				Renderer foundRenderer = obj.GetComponent< Renderer >();
				MeshFilter foundFilter = obj.GetComponent< MeshFilter >();

				// Both a Renderer and a MeshFilter are needed, tested with Unity's object-to-bool
				// conversion.
				if ( foundRenderer && foundFilter )
				{
					// This is a linear search over the groups built so far. A match needs the same
					// mesh reference and materials that LDPUtil.CompareMaterials accepts.
					MeshMaterialCombo combo = found.FirstOrDefault( a => a.Mesh == foundFilter.sharedMesh && LDPUtil.CompareMaterials( a.Materials, foundRenderer.sharedMaterials ) );

					if ( combo != null )
					{
						combo.FoundOccurances++;
					}
					else
					{
						// RendererSource keeps the first renderer seen for a combination; later
						// matches only raise the count.
						var entry = new MeshMaterialCombo()
						{
							Mesh = foundFilter.sharedMesh,
							Materials = foundRenderer.sharedMaterials,

							RendererSource = foundRenderer,
							FoundOccurances = 1
						};

						found.Add( entry );
					}
				}
			}

			foreach ( MeshMaterialCombo entry in found )
			{
				// For example, a mesh placed three times with the same materials is dropped, while
				// a single placement is kept.
				if ( entry.FoundOccurances <= 1 )
				{
					outList.Add( new InformationEntryData()
					{
						Data = entry.RendererSource,
						Weight = entry.Materials.Length
					} );
				}
			}

			outList.Sort( ( x, y ) => y.Weight.CompareTo( x.Weight ) );

			return new InformationEntry()
			{
				ShortName = "Unique Renderers",
				DisplayValue = outList.Count,
				Data = outList
			};
		}

		/// <summary>
		/// One mesh–material combination, its first renderer, and how many objects share it.
		/// </summary>
		class MeshMaterialCombo
		{
			public Mesh Mesh;
			public Material[] Materials = new Material[ 0 ];

			public Renderer RendererSource;
			public int FoundOccurances;
		}
	}
}
