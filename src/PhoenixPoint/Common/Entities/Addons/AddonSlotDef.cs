using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
	/// <summary>
	/// Metadata of a slot: addons name the slots they require and the slots they provide by
	/// this def, and two slots match when their defs are the same.
	/// </summary>
	[CreateAssetMenu(fileName = "AddonSlotDef", menuName = "Defs/Characters/AddonSlotDef")]
	public class AddonSlotDef : BaseDef
	{
	}
}
