/*
 * ScriptableObject asset, created from the Defs/Tools menu, storing a list of names and a layer
 * mask.
 */
using System.Collections.Generic;
using UnityEngine;
using Base.Defs;

namespace UnityTools
{
	[CreateAssetMenu(fileName = "new_IgnoredObjectsDef", menuName = "Defs/Tools/Ignored Objects")]
	public class IgnoredObjectsDef : BaseDef
	{
		public List< string > IgnoredNames;
		public LayerMask IgnoredLayers;
	}
}
