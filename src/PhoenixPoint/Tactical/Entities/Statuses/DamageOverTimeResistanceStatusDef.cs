/*
 * Lists which damage-over-time status defs DamageOverTimeResistanceStatus weakens, and by how many
 * levels each time one is applied.
 */
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "DamageOverTimeResistanceStatusDef", menuName = "Defs/Statuses/DamageOverTimeResistanceStatus")]
	public class DamageOverTimeResistanceStatusDef : TacStatusDef
	{
		[Header("DOT Resistance Status")]
		public StatusDef[] StatusDefs;

		/// <summary>
		/// Levels removed from each matching status when it is applied.
		/// </summary>
		public int ResistanceValue = 1;
	}
}
