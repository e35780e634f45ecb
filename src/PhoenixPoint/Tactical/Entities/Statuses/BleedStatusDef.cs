/*
 * Editor-creatable asset definition for BleedStatus that adds nothing to the effect status
 * definition it inherits.
 */
using Base.Entities.Statuses;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacEffectStatusDef))]
	[CreateAssetMenu(fileName = "BleedStatusDef", menuName = "Defs/Statuses/BleedStatus")]
	public class BleedStatusDef : TacEffectStatusDef
	{
	}
}
