/*
 * Serializable pairing of an asset bundle name with the root defs whose referenced assets belong
 * in that bundle.
 */
using System;
using System.Collections.Generic;
using Base.Defs;
using UnityEngine;

namespace Base.Assets
{
	[Serializable]
	public class AssetsBundleDependencies
	{
		public string AssetBundleName;

		[Tooltip("All of the assets referenced from the root defs and all subdefs will be included in the asset bundle")]
		public List<BaseDef> RootDefs;
	}
}
