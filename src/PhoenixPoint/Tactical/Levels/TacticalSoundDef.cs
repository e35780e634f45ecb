/*
 * Asset holding the Wwise events, ambient states, ability lists and camera-height mapping that
 * TacticalSound reads. Listed abilities also match ability defs of derived types.
 */
using AK.Wwise;
using Base.Defs;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels
{
	[CreateAssetMenu(fileName = "TacticalSoundDef", menuName = "Defs/Audio/TacticalSound")]
	[DontCreateDefaultDefInstance]
	public class TacticalSoundDef : GamestateSoundDef
	{
		public AK.Wwise.Event OnHighStingerEvent;

		public AK.Wwise.Event OnLowStingerEvent;

		public AK.Wwise.Event OnOverwatchEvent;

		public State DayAmbientState;

		public State NightAmbientState;

		public TacticalAbilityDef[] AggroAbilities;

		public TacticalAbilityDef[] LowStingerAbilities;

		public RTPC CameraHeightParamater;

		/// <summary>
		/// Sent when the camera is at the map's lowest point. CamMaxHeight is sent at 30 units
		/// above the map's top, with linear interpolation in between.
		/// </summary>
		[Tooltip("does not affect actual camera movement, only the parameters sent for ambient sound")]
		public float CamMinHeight;

		[Tooltip("does not affect actual camera movement, only the parameters sent for ambient sound")]
		public float CamMaxHeight = 100f;
	}
}
