using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	/// <summary>
	/// Definition of the <see cref="PsychicScreamAbility"/>, holding the
	/// damage payload it applies.
	/// </summary>
	[DontCreateDefaultDefInstance]
	[DefTarget(typeof(PsychicScreamAbility))]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	[CreateAssetMenu(fileName = "PsychicScreamAbilityDef", menuName = "Defs/Abilities/Tactical/PsychicScreamAbility")]
	public class PsychicScreamAbilityDef : TacticalAbilityDef
	{
		/// <summary>
		/// Payload applied around the caster; its delivery type and range determine who is hit.
		/// </summary>
		public DamagePayload DamagePayload;
	}
}
