/*
 * Serialized settings asset for tactical perception, created from the Defs menu, holding per-actor
 * tuning values; TacticalPerceptionBase reads the mist range cost and permanent-reveal flag from
 * it.
 */
using UnityEngine;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base.Entities;

namespace PhoenixPoint.Tactical.Entities
{
	[CreateAssetMenu(fileName = "TacticalPerceptionBaseDef", menuName = "Defs/Entities/TacticalPerceptionBase")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class TacticalPerceptionBaseDef : PerceptionComponentDef
	{
		[Tooltip("Mist blobs limit the perception range of the actors")]
		public float MistBlobPerceptionRangeCost = 0;


		[Tooltip("Once revealed, this actor will remain permanently visible.")]
		public bool PermanentReveal = false;

		/// <summary>
		/// Default 1 leaves the actor's visibility to others unscaled.
		/// </summary>
		[Tooltip("Represents how visible this actor is to others")]
		public float SizeSpottingMultiplier = 1f;


		public bool UpdateOnOthersTurn = true;
		public bool ShouldOthersStopOnRevealingMe = true;
	}
}
