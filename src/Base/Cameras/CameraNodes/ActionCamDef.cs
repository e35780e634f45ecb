/*
 * Asset holding ActionCam settings: spawn placement, camera prefab, dead-zone ratio, a
 * field-of-view cap limited to 1–179, position offset and fog settings.
 */
using Base.Defs;
using UnityEngine;

namespace Base.Cameras.CameraNodes
{
	[CreateAssetMenu(fileName = "ActionCamDef", menuName = "Defs/Cameras/ActionCam")]
	[DefTarget(typeof(ActionCam))]
	public class ActionCamDef : CamDef
	{
		public bool InstantiateOnTarget;
		public bool InstantiateInWorldSpace = true;
		public GameObject CameraPrefab;
		public float DeadZoneRatio = 0.9f;
		[Range(1f, 179f)]
		public float MaxFOV = 90f;
		public Vector3 PositionOffset = Vector3.zero;
		[Header("Fog Settings")]
		public CameraBehavior.FogSettings FogSettings;

		/// <summary>
		/// When the director reaches the same node again, the existing camera is updated instead of
		/// a new one being created.
		/// </summary>
		[Tooltip("If set to true and the Camera Director evaluates to the same node it will not create a new camera, but the old one will have its parameters updated.")]
		public bool PersistentInstance = true;
	}
}
