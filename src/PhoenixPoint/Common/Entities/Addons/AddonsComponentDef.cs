using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
	/// <summary>
	/// Which addons manager, with its rig and skeleton, an actor is built on.
	/// </summary>
	[CreateAssetMenu(fileName = "AddonsComponentDef", menuName = "Defs/Entities/AddonsComponent")]
	public class AddonsComponentDef : ObjectDef
	{
		public AddonsManagerDef AddonsManagerDef;
	}
}
