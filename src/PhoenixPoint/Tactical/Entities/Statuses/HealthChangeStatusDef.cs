/*
 * Holds the tuning data read by HealthChangeStatus. ValidateObject logs an error for a zero change
 * amount, because a zero amount would never change any health.
 */
using Base.Defs;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Eventus;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "HealthChangeStatusDef", menuName = "Defs/Statuses/HealthChangeStatus")]
	[DontCreateDefaultDefInstance]
	public class HealthChangeStatusDef : TacStatusDef
	{
		public override void ValidateObject()
		{
			base.ValidateObject();
			if (this.HealthChangeAmount.IsZero(1E-05f))
			{
				Debug.LogError(base.name + " requires a change amount but is currently set to 0!");
			}
		}

		[Header("Regeneration/Degeneration Status")]
		public float HealthChangeAmount;

		/// <summary>
		/// When true, the amount is applied to the actor's total health before any body-part slots.
		/// </summary>
		public bool TargetActorHealth = true;

		/// <summary>
		/// Needs a non-empty BodypartSlotNames and a TacticalActor to have any effect.
		/// </summary>
		public bool TargetBodypartsHealth;

		/// <summary>
		/// Only used when a body-part slot actually changed; it also applies to damage.
		/// </summary>
		public bool HealBodyProportionally;

		/// <summary>
		/// When set, slots whose Enabled flag is false are skipped.
		/// </summary>
		public bool IgnoreDisabledBodyparts;

		[Tooltip("If enabled it will look for the first damage slot to heal and only heal that one.")]
		public bool TargetFirstDamagedBodypart;

		/// <summary>
		/// Each name is resolved through the actor's BodyState; unknown names are ignored.
		/// </summary>
		public string[] BodypartSlotNames;

		[Header("Event Data")]
		public TacticalEventDef EventOnStartTurn;
	}
}
