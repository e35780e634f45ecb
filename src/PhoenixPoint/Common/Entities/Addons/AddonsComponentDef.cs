using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
	/// <summary>
	/// Which addons manager, with its rig and skeleton, an actor is built on.
	/// </summary>
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(fileName = "AddonsComponentDef", menuName = "Defs/Entities/AddonsComponent")]
	public class AddonsComponentDef : ObjectDef
	{
		public AddonsManagerDef AddonsManagerDef;
	}
}
