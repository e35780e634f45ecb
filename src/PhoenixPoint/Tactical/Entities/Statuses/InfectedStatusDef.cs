/*
 * Adds no fields and keeps the damage-over-time settings; it is the def used to find existing
 * InfectedStatus instances when stacking.
 */
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacEffectStatusDef))]
	[CreateAssetMenu(fileName = "InfectedStatusDef", menuName = "Defs/Statuses/InfectedStatus")]
	public class InfectedStatusDef : DamageOverTimeStatusDef
	{
	}
}
