/*
 * Asset definition holding the base speed a navigation component copies on initialization.
 */
using Base.Defs;
using UnityEngine;

namespace Base.Entities
{
	[CreateAssetMenu(fileName = "NavigationComponentDef", menuName = "Defs/Entities/NavigationComponent")]
	public class NavigationComponentDef : ObjectDef
	{
		public float BaseSpeed;
	}
}
