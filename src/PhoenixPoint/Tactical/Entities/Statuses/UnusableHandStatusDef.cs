/*
 * Definition for the unusable-hand status; TargetSlotName is the only field it adds to the base
 * status definition.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses;

[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
[CreateAssetMenu(fileName = "UnusableHandStatusDef", menuName = "Defs/Statuses/UnusableHandStatus")]
[DontCreateDefaultDefInstance]
public class UnusableHandStatusDef : TacStatusDef
{
	[Header("Unusable Hand Status")]
	public string TargetSlotName;
}
