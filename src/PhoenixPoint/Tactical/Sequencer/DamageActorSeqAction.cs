using System.Collections.Generic;
using System.Linq;
using Base.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Sequencer
{
	/// <summary>
	/// Deals damage to the actor or to a specific part.
	/// </summary>
	public class DamageActorSeqAction : BaseDeployedActorSeqAction
	{
		/// <summary>
		/// Amount of Health damage to deal.
		/// </summary>
		public float Damage = 5f;

		/// <summary>
		/// Amount of impact force for the damage result.
		/// </summary>
		public float ImpactForce = 3500f;

		/// <summary>
		/// If set will perform damage to the specified body
		/// part like arm, leg or body.
		/// </summary>
		[Tooltip("Optional")]
		public string SlotName = "";

		public override IEnumerator<NextUpdate> Execute(SequenceContext context)
		{
			TacticalActor deployedActor = context.GetActor(Deployment);
			if (!deployedActor)
			{
				Debug.LogError(string.Format("Sequence {0}: Deployment zone or actor not found at: {1} - {2}"
					, name
					, Deployment.Deployment.name
					, Deployment.ActorIndex)
					, this);
				yield break;
			}

			// Defaults to the whole actor; replaced by a body part only when SlotName matches one.
			var damageReceiver = (IDamageReceiver)deployedActor;
			if (!string.IsNullOrEmpty(SlotName))
			{
				// Case-insensitive substring match takes the first hit, so "arm" can also match
				// any other slot name containing it.
				var part = deployedActor.BodyState.GetHealthSlots().FirstOrDefault(
					s => s.GetSlotName().IndexOf(SlotName, System.StringComparison.OrdinalIgnoreCase) != -1);
				if (part == null)
				{
					Debug.LogError("Sequence " + name + ": Invalid slot name " + SlotName + " or there isn't a body part in this slot for actor " + deployedActor.name + ".", deployedActor);
					yield break;
				}
				damageReceiver = part;
			}

			// Force pushes the actor backwards along its facing, and the origin is placed one unit
			// in front of its vision point.
			damageReceiver.ApplyDamage(new DamageResult
			{
				ArmorDamage = 0f,
				HealthDamage = Damage,
				ImpactForce = -deployedActor.transform.forward * ImpactForce,
				DamageOrigin = deployedActor.VisionPoint + deployedActor.transform.forward,
				Source = this
			});

			// Waits for camera, abilities and map updates so the next action sees the applied
			// damage.
			while (context.IsGameBusy)
			{
				yield return NextUpdate.NextFrame;
			}
		}
	}
}
