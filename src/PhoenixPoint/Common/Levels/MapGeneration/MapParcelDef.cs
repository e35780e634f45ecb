using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	/// <summary>
	/// A parcel asset: the scene that holds it, its bounds and the tags that decide where it
	/// fits.
	/// </summary>
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(menuName = "Defs/Levels/MapGeneration/MapParcel", fileName = "MapParcelDef")]
	public class MapParcelDef : BaseDef
	{
		public SceneReference Scene;
		public Bounds Bounds;
		public List<string> Tags = new List<string>();

		/// <summary>
		/// A parcel with no extent, which has nothing to walk on.
		/// </summary>
		public bool EmptyBounds => Bounds.size == Vector3.zero;
	}
}
