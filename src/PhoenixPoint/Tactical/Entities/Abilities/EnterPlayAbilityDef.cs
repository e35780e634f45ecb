/*
 * Data asset holding the three flags the enter-play ability reads: cinematic camera, edge-only
 * playback and reinforcement-only playback.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "EnterPlayAbilityDef", menuName = "Defs/Abilities/Tactical/EnterPlay")]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class EnterPlayAbilityDef : TacticalAbilityDef
	{
		public bool UseCinematicCamera;
		public bool PlayAnimOnlyIfOnTheEdge;
		public bool PlayAnimOnlyIfReinforcement;
	}
}
