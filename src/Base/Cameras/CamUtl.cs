/*
 * Camera math helpers and small camera-related types. CamUtl builds an orbit camera pose from a
 * target, heading, pitch and distance. It also converts a field of view by aspect ratio, measures
 * a point's signed angles from a camera's view axis, and projects screen positions onto a
 * horizontal plane. CoordinateSystem maps points between world space and a basis made of three
 * axis vectors plus an origin. CullEverythingController stops a camera drawing by zeroing its
 * culling mask and later restores the mask it captured.
 */
using Base.Core;
using Base.Utils.Maths;
using Cinemachine;
using UnityEngine;

namespace Base.Cameras
{
	public static class CamUtl
	{
		/// <summary>
		/// Angles are in degrees. The pitch about the local right axis is applied first, then the
		/// yaw about world up, so the pitch tilts the camera's own right axis.
		/// </summary>
		public static Quaternion GetRotation(float heading, float vertAngle)
		{
			var headQ = Quaternion.AngleAxis(heading, Vector3.up);
			var vangQ = Quaternion.AngleAxis(vertAngle, Vector3.right);
			return headQ * vangQ;
		}

		public static CameraParams GetCameraParams(Vector3 target, float heading, float distanceToTarget, float vertAngle, float fov)
		{
			var rot      = GetRotation(heading, vertAngle);
			// The camera sits distanceToTarget behind the target along its own forward axis, so it
			// looks straight at the target. For example, target (0,0,0) with heading 0, vertAngle
			// 0 and distance 10 gives position (0,0,-10).
			var offs     = rot * Vector3.forward;
			var position = target - offs * distanceToTarget;
			return new CameraParams {Position = position, Rotation = rot, FOV = fov};
		}

		public static float FOVFromAspect(float fovRadians, float aspect)
		{
			// Input and output are in radians, and the tangent of the half angle is scaled by
			// aspect. For example, 60 degrees (about 1.047 rad) with aspect 16/9 gives tan 0.577 ×
			// 1.778 = 1.026, then atan gives 0.798, and doubling gives about 1.597 rad.
			return 2.0f * Mathf.Atan(Mathf.Tan(fovRadians / 2.0f) * aspect);
		}

		public static void ViewAngles(Vector3 camPos, Quaternion camRot, Vector3 point, out float horAngle, out float vertAngle)
		{
			var xAxis = camRot * Vector3.right;
			var yAxis = camRot * Vector3.up;
			var zAxis = camRot * Vector3.forward;

			var off       = point - camPos;
			// offVert drops the camera-up component, which leaves the offset in the camera's
			// horizontal plane. offHorAxs drops the right component, which leaves it in the
			// vertical plane.
			var offVert   = off - yAxis * Vector3.Dot(yAxis, off);
			var offHorAxs = off - xAxis * Vector3.Dot(xAxis, off);
			offVert.Normalize();
			offHorAxs.Normalize();

			// Acos gives an unsigned angle in radians from the view axis, and the cross-product
			// test adds the sign. Points to the camera's right give a positive horAngle, and
			// points above the camera give a negative vertAngle.
			horAngle = Mathf.Acos(Vector3.Dot(zAxis, offVert));
			if (Vector3.Dot(yAxis, Vector3.Cross(zAxis, offVert)) < 0) horAngle = -horAngle;

			vertAngle = Mathf.Acos(Vector3.Dot(zAxis, offHorAxs));
			if (Vector3.Dot(xAxis, Vector3.Cross(zAxis, offHorAxs)) < 0) vertAngle = -vertAngle;
		}

		public static Vector3 ScreenToWorld(Camera camera, Vector3 screenPos, float worldHeight)
		{
			Ray   ray         = camera.ScreenPointToRay(screenPos);
			Vector3 p = new Vector3(0, worldHeight, 0);
			Plane hPlane      = new Plane(new Vector3(0, 1, 0), p);
			float distance    = 0;
			var   worldPos    = Vector3.zero;
			// If the ray runs parallel to the plane at worldHeight, or the plane lies behind the
			// ray, Raycast fails and Vector3.zero is returned.
			if (hPlane.Raycast(ray, out distance))
			{
				worldPos = ray.GetPoint(distance);
			}

			return worldPos;
		}
	}

	public class CoordinateSystem
	{
		public Vector3 Origin = Vector3.zero;
		public Vector3 X;
		public Vector3 Y;
		public Vector3 Z;

		/// <summary>
		/// X, Y and Z each widen to w = 0 and become the first three columns. The matrix therefore
		/// holds no translation, and the origin is added separately.
		/// </summary>
		public Matrix4x4 CoordinateMatrix => new Matrix4x4(X, Y, Z, new Vector4(0, 0, 0, 1));

		public Matrix4x4 InverseCoordinateMatrix => CoordinateMatrix.inverse;

		public Vector3 GetWorldPosition(Vector3 point)
		{
			return GetWorldPosition(point, Origin);
		}

		public Vector3 GetWorldPosition(Vector3 point, Vector3 origin)
		{
			// The result is point.x·X + point.y·Y + point.z·Z, shifted by origin. The axes are not
			// normalized, so their lengths scale the coordinates.
			return (Vector3)(CoordinateMatrix * point) + origin;
		}

		public Vector3 GetVectorCoordinates(Vector3 vector)
		{
			return InverseCoordinateMatrix * vector;
		}

		public Vector3 GetPointCoordinates(Vector3 point, Vector3 origin)
		{
			return GetVectorCoordinates(point - origin);
		}

		public Vector3 GetPointCoordinates(Vector3 point)
		{
			return GetPointCoordinates(point, Origin);
		}

		public static CoordinateSystem CreateCoordinateSystemFromVector(Vector3 vector, Vector3 up)
		{
			var cs = new CoordinateSystem();
			cs.X = vector;
			// Both derived axes are rescaled to the length of vector. For example, vector (2,0,0)
			// with up (0,1,0) gives Z = (0,0,-2) and Y = Cross(Z,X) rescaled = (0,-2,0).
			cs.Z = vector.magnitude * Vector3.Cross(up, vector).normalized;
			cs.Y = vector.magnitude * Vector3.Cross(cs.Z, cs.X).normalized;
			return cs;
		}

		public static CoordinateSystem CreateCoordinateSystemFromVector(Vector3 vector)
		{
			return CreateCoordinateSystemFromVector(vector, Vector3.up);
		}
	}

	public class CullEverythingController : MonoBehaviour
	{
		private int _cullingMask;
		private Camera _camera;
		
		private void Awake()
		{
			_camera      = GetComponent<Camera>();
			// The mask is captured once. PauseRendering(false) writes this captured value back and
			// overwrites any mask set on the camera since then.
			_cullingMask = _camera.cullingMask;
		}

		public void PauseRendering(bool pause)
		{
			_camera.cullingMask = pause ? 0 : _cullingMask;
		}
	}

	public class FreeCameraParams
	{
		public delegate void ExitStateCall();
		public delegate Vector3 FreeCameraOffset(Vector3 targetPos);
		public delegate void FreeCameraMoveOverCallback();
		
		public Vector3                  Position;
		public Vector3                  Target;
		public float                    FOV;
		public FreeCameraMoveOverCallback MoveOverCallback;
		public FreeCameraOffset         CamOffset;
		public ExitStateCall            ExitCall;
	}
}
