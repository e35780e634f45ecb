/*
 * Asset definition for DeathBelcherAbility, giving the character defs to spawn on death and an
 * optional event raised before spawning.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "DeathBelcherAbilityDef", menuName = "Defs/Abilities/Tactical/SpawnActor/DeathBelcherAbility")]
	[DontCreateDefaultDefInstance]
	[DefTarget(typeof(DeathBelcherAbility))]
	[SerializeType(InheritCustomCreateFrom = typeof(RagdollDieAbilityDef))]
	public class DeathBelcherAbilityDef : RagdollDieAbilityDef
	{
		public override void ValidateObject()
		{
			base.ValidateObject();
			// Logs an error when the array is empty, because then nothing would spawn.
			if (this.TacCharacterDefs.Length < 1)
			{
				Debug.LogError(base.name + " requires at least one TacCharacterDef!", this);
			}
		}

		[Header("DeathBelcherAbilityDef")]
		public TacCharacterDef[] TacCharacterDefs;

		/// <summary>
		/// This is optional. When it is unset, the spawn skips both the event and its 0.1 second
		/// pause.
		/// </summary>
		public TacticalEventDef SplashEffectEvent;
	}
}
