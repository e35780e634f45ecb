/*
 * Helpers for framing a set of points with a camera. One scores point visibility with physics
 * casts, one builds a look rotation spread across the points, and one computes the vertical field
 * of view needed to keep the points inside a dead zone.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using PhoenixPoint.Common.Utils;
using UnityEngine;

namespace Base.Cameras.Modifiers
{
	public static class CameraModifierUtils
	{
		public static float ScorePointList(Levels.PhysicsCast cast, Vector3 from, List<Tuple<Vector3, float>> weightedPoints)
		{
			float score = 0f;
			float visibleWeight = 0f;

			foreach (Tuple<Vector3, float> weightedPoint in weightedPoints)
			{
				cast.SetLine(from, weightedPoint.Item1);
				if (!cast.Cast())
				{
					visibleWeight += weightedPoint.Item2;
				}
			}

			// The score is 100 times the unblocked weight divided by the point count; e.g. weights
			// 1 and 0.5 with only the first unblocked give 1*100/2 = 50, and an empty list gives
			// NaN.
			score += visibleWeight * 100f / weightedPoints.Count;

			return score;
		}

		public static Quaternion CameraAngleForPoints(Vector3 from, List<Vector3> points, List<float> angleOffsets = null)
		{
			Vector3 dir = (points[0] - from).normalized;
			float angle = 0f;

			for (int i = 1; i < points.Count; i++)
			{
				Vector3 targetDir = points[i] - from;
				float targetAngle = Vector3.Angle(dir, targetDir);
				if (targetAngle > angle)
				{
					float angleOffset = targetAngle - angle;
					Vector3 up = Vector3.Cross(dir, targetDir);
					float offsetRatio = 0.5f;
					if (angleOffsets != null)
					{
						offsetRatio = angleOffsets[i - 1];
					}

					// Each point wider than any before turns dir toward it by a share of the extra
					// angle, e.g. 40° with the default ratio 0.5 gives 20°; angleOffsets therefore
					// needs one entry per point after the first.
					dir = Quaternion.AngleAxis(angleOffset * offsetRatio, up) * dir;
					angle = targetAngle;
				}
			}

			return Quaternion.LookRotation(dir);
		}

		public static float GetVFovNeeded(Vector3 camPos, Quaternion camRot, float deadZone,
			List<Vector3> points)
		{
			float aspect = GameUtl.Game().GetComponent<CameraManager>().Camera.aspect;
			float maxHVAngle = 0f;
			foreach (Vector3 point in points)
			{
				CamUtl.ViewAngles(camPos, camRot, point, out float angleH, out float angleV);
				maxHVAngle = Mathf.Max(maxHVAngle, Mathf.Max(Mathf.Abs(CamUtl.FOVFromAspect(2f * angleH, 1f / (1f - deadZone))),
					Mathf.Abs(CamUtl.FOVFromAspect(2f * angleV, aspect / (1f - deadZone)))));
			}

			// 57.29578 is 180/π, so the largest angle is converted from radians to degrees.
			return 57.29578f * maxHVAngle;
		}
	}
}
