using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
	/// <summary>
	/// A value of -1 for either drag keeps the rigidbody's original drag.
	/// </summary>
	[CreateAssetMenu(fileName = "RagdollDummyDef", menuName = "Defs/Entities/RagdollDummy")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class RagdollDummyDef : ObjectDef
	{
		/// <summary>
		/// Should rigidbodies use gravity?
		/// </summary>
		public bool UseGravity;

		/// <summary>
		/// Ragdoll drag, low = more momentum, slides more. Set to -1 to keep originals.
		/// </summary>
		[Tooltip("Set to -1 to keep originals.")]
		public float OverrideDrag = 1.5f;

		/// <summary>
		/// Angular drag, affects how long parts twitch. Set to -1 to keep originals.
		/// </summary>
		[Tooltip("Set to -1 to keep originals.")]
		public float OverrideAngularDrag = 1.5f;

		/// <summary>
		/// Time to blend from shooting pose to first ragdolled pose.
		/// </summary>
		[Tooltip("Time to blend curve.")]
		public AnimationCurve FlinchBlendCurve;

		/// <summary>
		/// Initial flinch timeout.
		/// </summary>
		[Tooltip("Initial flinch timeout.")]
		public float FlinchTimeout = 0.4f;

		/// <summary>
		/// Flinch timeout for each additional impact.
		/// </summary>
		[Tooltip("Every additional shot will add this to the flinch timeout. Causes twitch effect.")]
		public float FlinchTimeoutSecondary = 0.2f;

		/// <summary>
		/// Initial flinch force.
		/// </summary>
		[Tooltip("Initial impact force multiplier.")]
		public float FlinchForceMultiplier = 0.4f;

		/// <summary>
		/// Flinch force of each additional impact.
		/// </summary>
		[Tooltip("Every additional impact will use this force multiplier.")]
		public float FlinchForceMultiplierSecondary = 0.2f;

		//leash settings
		public bool UseLeash = true;
		/// <summary>
		/// Leash spring, damper and maximum distance apply only while UseLeash is true.
		/// </summary>
		public float LeashSpring = 2500;
		public float LeashDamper = 0.5f;
		public float LeashMaxDistance = 0.5f;
	}
}
