/*
 * Serializable event data that carries a camera director hint together with actor and
 * ability-target parameters, with UnmanagedHint starting true.
 */
using System;
using Base.Cameras;
using Base.Eventus;
using UnityEngine;

namespace PhoenixPoint.Tactical.Cameras
{
	[Serializable]
	public class CameraEventData : BaseEventData
	{
		public CameraDirectorHint Hint;

		public CameraActorParam ActorParam;

		public CameraAbilityTargetParam AbilityTargetParam;

		public bool UnmanagedHint = true;

		public string AnimationEventID = "";
	}
}
