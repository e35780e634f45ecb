using System.Collections.Generic;
using System.Linq;
using Base.Build;
using Base.Core;
using Base.Defs;
using Base.Levels.Nav;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	/// <summary>
	/// Root of a parcel scene. The plot loads the scene, collects the parcel's navigation data
	/// once, then copies the parcel onto each position it was chosen for.
	/// </summary>
	public class MapParcel : DefineableBehavior
	{
		public MapParcelDef MapParcelDef => this.Def<MapParcelDef>();

		private readonly List<NavMeshSceneData> _navMeshSceneData = new List<NavMeshSceneData>();

		/// <summary>
		/// Takes the navigation data pre-generated in the parcel's scene, of the types the
		/// navigation mesh expects.
		/// </summary>
		public IEnumerator<NextUpdate> GenerateParcelNavigation(INavMesh navMesh)
		{
			_navMeshSceneData.Clear();
			var sceneData = GetComponentInChildren<SceneDataComponent>();
			if (sceneData != null)
			{
				foreach (var type in navMesh.GetExpectedSceneDataTypes())
				{
					_navMeshSceneData.AddRange(sceneData.GetSceneData(type).OfType<NavMeshSceneData>());
				}
			}

			yield break;
		}

		/// <summary>
		/// Copies the parcel under the instance's position, turned by the instance's rotation.
		/// </summary>
		public void Instantiate(MapPlotGenerationData plotGeneration, MapParcelInstance instance, INavMesh navMesh)
		{
			var target = instance.TargetInPlot;
			var copy = Object.Instantiate(gameObject, target.transform);
			copy.name = gameObject.name;
			copy.transform.localPosition = Vector3.zero;
			copy.transform.localRotation = Quaternion.Euler(0f, instance.RotationDegrees, 0f);
			target.SetParcel(MapParcelDef, copy.transform, _navMeshSceneData);
		}
	}
}
