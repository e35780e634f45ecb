/*
 * Stun settings: the fraction of the actor's maximum action points removed per stun, from 0 to 1.
 * At the default 0.75, an actor with 4 maximum AP loses 3.
 */
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacEffectStatusDef))]
	[CreateAssetMenu(fileName = "StunStatusDef", menuName = "Defs/Statuses/StunStatus")]
	public class StunStatusDef : TacEffectStatusDef
	{
		[Header("StunStatusDef")]
		[Range(0.0f, 1.0f)]
		[Tooltip("The amount of AP reduced as percentage of total AP from the target on successful stun.")]
		public float ActionPointsReduction = 0.75f;
	}
}
