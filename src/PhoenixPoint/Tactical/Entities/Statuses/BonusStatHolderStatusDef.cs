/*
 * Settings for BonusStatHolderStatus: which stat to target, how to modify it and by how much.
 */
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "BonusStatHolderStatusDef", menuName = "Defs/Statuses/BonusStatHolderStatus")]
	public class BonusStatHolderStatusDef : TacStatusDef
	{
		/// <summary>
		/// Its ToString result is the stat name looked up on the status component.
		/// </summary>
		public BonusStatTarget StatName;

		public StatModificationType Modification;

		public float Value;
	}
}
