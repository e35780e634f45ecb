/*
 * Perception settings for actors that carry items and use cover: head and aim slots, peek distance
 * and crouch threshold. Validation logs an error for each required slot left unset.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
	[DontCreateDefaultDefInstance]
	[CreateAssetMenu(fileName = "TacticalPerceptionDef", menuName = "Defs/Entities/TacticalPerception")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class TacticalPerceptionDef : TacticalPerceptionBaseDef
	{
		public ItemSlotDef HeadSlot;
		public ItemSlotDef DefaultAimSlot;

		public bool UsesCovers = true;

		public float VisionPeekDistance = 1;
		public float CrouchHeightThreshold = 0.85f;

		/// <summary>
		/// Missing slots are reported but do not stop validation, so the asset still loads and the
		/// error shows up in the log.
		/// </summary>
		public override void ValidateObject()
		{
			base.ValidateObject();

			if (HeadSlot == null)
			{
				Debug.LogError("Head slot is not defined in " + name, this);
			}
			if (DefaultAimSlot == null)
			{
				Debug.LogError("Default aim slot is not defined in " + name, this);
			}
		}
	}
}
