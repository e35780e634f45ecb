/*
 * Holds the single ability cost modification that ChangeAbilitiesCostStatus adds to and removes
 * from its actor.
 */
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "ChangeAbilitiesCostStatusDef", menuName = "Defs/Statuses/ChangeAbilitiesCostStatus")]
	public class ChangeAbilitiesCostStatusDef : TacStatusDef
	{
		public TacticalAbilityCostModification AbilityCostModification;
	}
}
