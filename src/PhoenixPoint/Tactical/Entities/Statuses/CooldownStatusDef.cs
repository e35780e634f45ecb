/*
 * Definition for CooldownStatus, whose duration comes from an inclusive random turn range.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "CooldownStatusDef", menuName = "Defs/Statuses/CooldownStatus")]
	[DontCreateDefaultDefInstance]
	[DefTarget(typeof(CooldownStatus))]
	public class CooldownStatusDef : TacStatusDef
	{
		[Header("Cooldown random range:")]
		[Header("DurationTurns is ignored!")]
		[Header("A random number between the two is used.")]
		public int MinTurns;

		/// <summary>
		/// Inclusive upper bound of the rolled duration.
		/// </summary>
		public int MaxTurns;
	}
}
