using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
	/// <summary>
	/// Metadata of a slot: addons name the slots they require and the slots they provide by
	/// this def, and two slots match when their defs are the same. Each is instanced as a plain
	/// slot of its addon.
	/// </summary>
	[DefTarget(typeof(Addon.AddonSlotImpl))]
	[CreateAssetMenu(fileName = "AddonSlotDef", menuName = "Defs/Characters/AddonSlotDef")]
	public class AddonSlotDef : BaseDef
	{
	}
}
