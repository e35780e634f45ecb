using System.Collections.Generic;
using System.Linq;
using Base.Levels.Nav;
using Base.Levels.SceneObjectIds;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	/// <summary>
	/// Placeholder of a parcel position in a plot scene. Once a parcel is instantiated here it
	/// knows the parcel's def and hands on the parcel's navigation data.
	/// </summary>
	public class MapParcelPositionComponent : MonoBehaviour, ISceneObjectIdTarget
	{
		public const string Tag = "MapParcelPosition";

		public MapParcelPosition ParcelPosition = new MapParcelPosition();

		public SceneObjectId PositionId => ParcelPosition.Id;

		/// <summary>
		/// The def of the parcel instantiated here; null while the position is empty.
		/// </summary>
		public MapParcelDef MapParcelDef { get; private set; }

		private Transform _parcelRoot;
		private List<NavMeshSceneData> _navMeshSceneData = new List<NavMeshSceneData>();

		/// <summary>
		/// Positions are found by their tag, so one added at run time is tagged here.
		/// </summary>
		private void Awake()
		{
			gameObject.tag = Tag;
		}

		internal void SetParcel(MapParcelDef def, Transform parcelRoot, IEnumerable<NavMeshSceneData> navMeshSceneData)
		{
			MapParcelDef = def;
			_parcelRoot = parcelRoot;
			_navMeshSceneData = navMeshSceneData.ToList();
		}

		/// <summary>
		/// The parcel's navigation data, placed where the parcel stands and turned as it is.
		/// </summary>
		public IEnumerable<NavMeshSceneDataSource> GetNavMeshSceneData()
		{
			var root = _parcelRoot != null ? _parcelRoot : transform;
			return _navMeshSceneData.Select(data => new NavMeshSceneDataSource
			{
				Position = root.position,
				Rotation = root.rotation,
				NavMeshSceneData = data
			});
		}
	}
}
