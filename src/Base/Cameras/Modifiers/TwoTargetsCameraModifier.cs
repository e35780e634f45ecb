/*
 * Frames two targets with a Cinemachine virtual camera. On activation, it places Target1 and
 * Target2 at the first two focus points. On first use, it builds one setup per preset and keeps
 * the one whose camera position is least obstructed. Each LateUpdate then places and aims the
 * camera from that cached setup, in a frame built on the two targets.
 */
using System.Linq;
using Base.Levels;
using Base.Utils.Maths;
using Cinemachine;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Cameras.Modifiers;
using UnityEngine;

namespace Base.Cameras.Modifiers
{
	public class TwoTargetsCameraModifier : MonoBehaviour, ICameraModifier
	{
		/// <summary>
		/// Weight for each of the three checks in GetCameraPriority, so a setup scores between 0
		/// and 300.
		/// </summary>
		private const float _notObstructedPriority = 100f;

		public ActionCamFocusDef FocusData;
		public TwoTargetsCameraPresetsDef Presets;
		public CinemachineVirtualCamera Camera;

		public Transform Target1;
		public Transform Target2;

		private TwoTargetsCameraSetup _cameraSetup;
		private readonly PhysicsCast _checkCast = new PhysicsCast();

		private TwoTargetsCameraSetup CameraSetup
		{
			get
			{
				if (_cameraSetup == null)
				{
					// Scored once and cached: lens FOV and aspect are copied at this moment, and
					// 0.0174532924 (π/180) turns the preset tilt from degrees into radians.
					IOrderedEnumerable<TwoTargetsCameraSetup> setups = Presets.Presets.Select(x => new TwoTargetsCameraSetup(x.P1, x.P2)
					{
						FOVDegrees = Camera.m_Lens.FieldOfView,
						Aspect = Camera.m_Lens.Aspect,
						Tilt = 0.0174532924f * x.Tilt
					}).OrderByDescending(GetCameraPriority);
					// The highest score wins; ties keep the earlier preset because
					// OrderByDescending is stable, and an empty preset list throws here.
					_cameraSetup = setups.First();
				}

				return _cameraSetup;
			}
		}
		/// <summary>
		/// Needs at least two focus points; the targets are positioned only here.
		/// </summary>
		public void Activate(ActionCam actionCam)
		{
			System.Collections.Generic.List<Vector3> points = FocusData.GetAllPoints(actionCam.DirectorParams);
			Target1.position = points[0];
			Target2.position = points[1];
		}

		public void Deactivate()
		{
		}

		private void GetCameraAndLookAt(TwoTargetsCameraSetup cameraSetup, out Vector3 cameraPosition, out Vector3 lookAtPosition)
		{
			Vector3 position = cameraSetup.CamPositionCoordinates;
			Vector3 target = cameraSetup.CamTargetCoordinates;
			cameraSetup.GetRefPoints(Target1, Target2, out Vector3 p1, out Vector3 p2);

			// Preset coordinates are relative to a frame whose origin is the first reference point
			// and which is built from the p1-to-p2 vector, so the camera moves and turns with the
			// targets.
			CoordinateSystem refCoordinateSystem = CoordinateSystem.CreateCoordinateSystemFromVector(p2 - p1);
			refCoordinateSystem.Origin = p1;

			position = refCoordinateSystem.GetWorldPosition(position);
			target = refCoordinateSystem.GetWorldPosition(target);

			cameraPosition = position;
			lookAtPosition = target;
		}

		//Returns distance percentage distance of nearest obstruction. 1 if there is no obstruction. Zero if inside of obstacle
		private float GetPriorityForTarget(Vector3 cameraPosition, Vector3 targetPosition)
		{
			//Priority zero if camera is in collider
			_checkCast.Reset();
			// A 0.01-radius sphere cast at the camera position checks whether the camera starts
			// inside blocking geometry.
			_checkCast.LayerMask = (int)UnityLayers.BlockingAll;
			_checkCast.Sphere = new Sphere(Vector3.zero, 0.01f);
			_checkCast.Ray.origin = cameraPosition;
			_checkCast.CastAndReset();
			if (_checkCast.HasResults) //we are inside of static collider - bad!
			{
				return 0f;
			}

			_checkCast.LayerMask = (int)UnityLayers.BlockingAll;
			_checkCast.SetLine(cameraPosition, targetPosition);
			_checkCast.CastAndReset();
			if (_checkCast.HasResults) //obstructed
			{
				// Fraction of the line covered before the first reported hit; e.g. a hit 3 units
				// along a 10-unit line gives 0.3.
				return (_checkCast.Results[0].Point - cameraPosition).magnitude / (targetPosition - cameraPosition).magnitude;
			}

			return 1f;
		}

		private float GetCameraPriority(TwoTargetsCameraSetup cameraSetup)
		{
			GetCameraAndLookAt(cameraSetup, out Vector3 cameraPosition, out Vector3 lookAtPosition);

			float priority = 0f;
			priority += _notObstructedPriority * GetPriorityForTarget(cameraPosition, Target1.position);
			priority += _notObstructedPriority * GetPriorityForTarget(cameraPosition, Target2.position);
			// The look-at point is checked too, so a clear view of both targets and the aim point
			// scores 300.
			priority += _notObstructedPriority * GetPriorityForTarget(cameraPosition, lookAtPosition);

			return priority;
		}

		private void LateUpdate()
		{
			GetCameraAndLookAt(CameraSetup, out Vector3 cameraPosition, out Vector3 lookAtPosition);
			Camera.transform.position = cameraPosition;
			Camera.transform.rotation = Quaternion.LookRotation(lookAtPosition - cameraPosition);
		}
	}
}
