using System.Collections.Generic;
using Base.Defs;

namespace Base.Assets
{
	/// <summary>
	/// Database for all addressable assets to which the assets manager can have references.
	/// </summary>
	[UnityEngine.CreateAssetMenu(menuName = "Defs/Entities/AssetsManager", fileName = "AssetsManagerDef")]
	public class AssetsManagerDef : BaseDef
	{
		/// <summary>
		/// List of defs that can reference other assets during de/serialization.
		/// </summary>
		public List<AssetsBundleDependencies> AssetsBundleDependencies;
	}
}
