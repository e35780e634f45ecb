using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Levels;
using Base.Levels.Nav;
using Base.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.UI
{
	public static class Utils
	{
		public static void AddPathMarker(TacticalViewContext context, TacticalActor actor, Vector3 destination, GroundMarkerType pathType)
		{
			// Created far off the map at -1000 so it stays out of view until the path line is
			// built.
			GroundMarker groundMarker = new GroundMarker(pathType, Vector3.one * -1000f, 0f);
			context.View.Markers.AddGroundMarker(GroundMarkerGroup.HoverSelection, groundMarker, false);
			TacticalPathRequest tacticalPathRequest = (TacticalPathRequest)actor.TacticalNav.CreatePathRequest();
			tacticalPathRequest.NavigationSettings = new NavigationSettings();
			// Turning in place and animation offsets are ignored, so the line follows the plain
			// nav path.
			tacticalPathRequest.NavigationSettings.AccountForInplaceTurns = false;
			tacticalPathRequest.NavigationSettings.AccountForAnimationOffsets = false;
			tacticalPathRequest.Src = actor.Pos;
			tacticalPathRequest.Dst = destination;
			tacticalPathRequest.Calculate();
			List<Vector3> list = (from p in tacticalPathRequest.Path
			select p.Position).ToList<Vector3>();
			int count = list.Count;
			// Walks backwards so removals do not shift the indices still to be checked; each point
			// is compared with the next one, and the last point is never compared with the first.
			for (int i = count - 2; i >= 0; i--)
			{
				int index = (i + 1) % count;
				int index2 = i;
				if ((list[index] - list[index2]).sqrMagnitude < 0.001f)
				{
					list.RemoveAt(index2);
				}
			}
			// With an empty path count is 0 and the loop never runs.
			TacticalView.CreatePathLine(groundMarker.VisualObject.GetComponent<LineTesselator>(), list, null, 0.1f, false);
			Utils.FadeMaterialEndPoints(groundMarker.VisualObject, actor.Pos, destination);
		}

		public static GroundMarker AddParableMarker(TacticalViewContext context, GroundMarkerType markerType, Vector3 from, Vector3 to, float? heightToLength = null)
		{
			GroundMarker groundMarker = new GroundMarker(markerType, Vector3.one * -1000f, 0f);
			context.View.Markers.AddGroundMarker(GroundMarkerGroup.HoverSelection, groundMarker, false);
			if (heightToLength != null)
			{
				groundMarker.VisualObject.GetComponent<ParableTesselator>().Curve = heightToLength.Value;
			}
			Utils.UpdateParableMarker(groundMarker, from, to);
			return groundMarker;
		}

		public static void UpdateParableMarker(GroundMarker parableMarker, Vector3 from, Vector3 to)
		{
			parableMarker.VisualObject.GetComponent<ParableTesselator>().Tesselate(from, to);
			Utils.FadeMaterialEndPoints(parableMarker.VisualObject, from, to);
		}

		public static GroundMarker AddMultipointMarker(TacticalViewContext context, GroundMarkerType markerType, List<Vector3> points)
		{
			GroundMarker groundMarker = new GroundMarker(markerType, Vector3.one * -1000f, 0f);
			context.View.Markers.AddGroundMarker(GroundMarkerGroup.HoverSelection, groundMarker, false);
			Utils.UpdateMultipointMarker(groundMarker, points);
			return groundMarker;
		}

		public static void UpdateMultipointMarker(GroundMarker parableMarker, List<Vector3> points)
		{
			LineTesselator component = parableMarker.VisualObject.GetComponent<LineTesselator>();
			if (null == component)
			{
				return;
			}
			Vector3[] path = points.ToArray();
			component.Tesselate(path, false);
			// Throws on an empty point list once a LineTesselator is found.
			Utils.FadeMaterialEndPoints(parableMarker.VisualObject, points[0], points[points.Count - 1]);
		}

		/// <summary>
		/// The shader fades between these points; a ParableTesselator lifts them by its own ground
		/// offsets so they match the drawn ends.
		/// </summary>
		public static void FadeMaterialEndPoints(GameObject obj, Vector3 start, Vector3 end)
		{
			Vector3 vector = Vector3.zero;
			Vector3 vector2 = Vector3.zero;
			ParableTesselator component = obj.GetComponent<ParableTesselator>();
			if (component != null)
			{
				vector = Vector3.up * component.GroundOffsetAtStartPosition;
				vector2 = Vector3.up * component.GroundOffsetAtEndPosition;
			}
			// Reading .material gives this renderer its own material instance, so other markers
			// are not changed.
			Material material = obj.GetComponent<MeshRenderer>().material;
			material.SetVector("_Start", start + vector);
			material.SetVector("_End", end + vector2);
		}

		public static void AddCoverMarker(TacticalViewContext context, GroundMarker marker, IList<CoverInfo> covers)
		{
			foreach (CoverInfo coverInfo in covers)
			{
				// Nudged 0.01 along the hit normal so the floor cast starts just outside the cover
				// surface.
				Vector3 point = coverInfo.Hit.point + coverInfo.Hit.normal * 0.01f;
				CastResult castResult = context.Map.CastFirstFloorAt(point, context.View.SelectedActor.TacticalNav.FloorLayers, null);
				if (castResult.HitIsValid)
				{
					point = castResult.Point;
					marker.VisualObject.GetComponent<BattleCursorCoverVisuals>().SetCoverGroup(coverInfo.DirectionFromSource, coverInfo);
				}
			}
		}

		/// <summary>
		/// Casts 1.5 up and down to find the floor, then samples four corners at about 0.475 on
		/// each axis; heights are relative to the centre and ordered as in RaycastPoints.
		/// </summary>
		public static void TiltForTerrain(TacticalViewContext context, GroundMarker marker, LayerMask mask)
		{
			float num = 1.5f;
			float num2 = 0.5f;
			float num3 = 0.95f;
			PhysicsCast physicsCast = new PhysicsCast
			{
				LayerMask = mask
			};
			physicsCast.SetLine(marker.VisualObject.transform.position + Vector3.up * num, marker.VisualObject.transform.position - Vector3.up * num);
			if (!physicsCast.CastAndReset() || !physicsCast.Results[0].HitIsValid)
			{
				return;
			}
			Vector3 point = physicsCast.Results[0].Point;
			NavAreas areas = marker.Areas;
			Vector3 center = point + (Vector3.left + Vector3.forward) * num3 * num2;
			float num4 = Utils.GetNavHeightAt(context, center, mask, areas) - point.y;
			Vector3 center2 = point + (Vector3.right + Vector3.forward) * num3 * num2;
			float num5 = Utils.GetNavHeightAt(context, center2, mask, areas) - point.y;
			Vector3 center3 = point + (Vector3.left + Vector3.back) * num3 * num2;
			float num6 = Utils.GetNavHeightAt(context, center3, mask, areas) - point.y;
			Vector3 center4 = point + (Vector3.right + Vector3.back) * num3 * num2;
			float num7 = Utils.GetNavHeightAt(context, center4, mask, areas) - point.y;
			// Order center, rightFront, rightBack, leftBack, leftFront; a mesh with exactly five
			// vertices must use this same vertex order.
			float[] heights = new float[]
			{
				0f,
				num5,
				num7,
				num6,
				num4
			};
			Utils.SegmentObject(marker.VisualObject.transform, heights);
		}

		/// <summary>
		/// Uses the nav height first; if that is NaN it falls back to a physics cast, and if that
		/// misses too it returns the sample's own y.
		/// </summary>
		private static float GetNavHeightAt(TacticalViewContext context, Vector3 center, LayerMask mask, NavAreas areas)
		{
			float navHeightAt = context.Map.GetNavHeightAt(center, areas);
			if (!float.IsNaN(navHeightAt))
			{
				return navHeightAt;
			}
			Vector3 result = center;
			float num = 1.5f;
			PhysicsCast physicsCast = new PhysicsCast
			{
				LayerMask = mask
			};
			physicsCast.SetLine(center + Vector3.up * num, center - Vector3.up * num);
			if (physicsCast.CastAndReset() && physicsCast.Results[0].HitIsValid)
			{
				result = physicsCast.Results[0].Point;
			}
			return result.y;
		}

		private static void SegmentObject(Transform objectTransform, float[] heights)
		{
			foreach (object obj in objectTransform)
			{
				Utils.SegmentObject((Transform)obj, heights);
			}
			MeshFilter component = objectTransform.GetComponent<MeshFilter>();
			if (null == component)
			{
				return;
			}
			Mesh sharedMesh = component.sharedMesh;
			int vertexCount = sharedMesh.vertexCount;
			// A mesh without exactly five vertices is tilted through shader parameters instead of
			// moving its vertices.
			if (heights.Length != vertexCount)
			{
				Utils.SkewObject(objectTransform, heights);
				return;
			}
			Vector3[] vertices = sharedMesh.vertices;
			for (int i = 0; i < vertexCount; i++)
			{
				// Height is written to local -z, so the mesh is taken to lie in its local XY plane
				// with -z pointing up.
				vertices[i].z = -heights[i];
			}
			// Writing through .mesh gives this object its own mesh copy, leaving the shared mesh
			// as it was.
			component.mesh.vertices = vertices;
		}

		private static void SkewObject(Transform objectTransform, float[] heights)
		{
			if (objectTransform.GetComponent<MeshRenderer>() == null)
			{
				return;
			}
			if (objectTransform.GetComponent<MeshRenderer>().material == null)
			{
				return;
			}
			// Front minus back and right minus left, each averaged over two corners; e.g. front
			// corners at 0.2 and back corners at 0 give _TiltZ 0.2.
			float num = (heights[1] + heights[2] - heights[4] - heights[3]) / 2f;
			float num2 = (heights[1] - heights[2] + heights[4] - heights[3]) / 2f;
			objectTransform.GetComponent<MeshRenderer>().material.SetFloat("_TiltX", num2);
			objectTransform.GetComponent<MeshRenderer>().material.SetFloat("_TiltZ", num);
		}

		public static bool ShouldUseNextAnimatorState(Animator animator)
		{
			AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
			float normalizedTime = currentAnimatorStateInfo.normalizedTime;
			// During a transition out of a looping or finished state, the next state is the one to
			// report.
			return (currentAnimatorStateInfo.loop || normalizedTime > 1f) && animator.IsInTransition(0);
		}

		public static float GetCurrentAnimTime(this Animator animator)
		{
			if (!animator.enabled)
			{
				// Only logs the error; the time is still read and returned.
				Debug.LogError("Trying to get animator time while animator is disabled: \"" + UnityUtil.GetFindPath(null, animator.transform) + "\"", animator);
			}
			if (Utils.ShouldUseNextAnimatorState(animator))
			{
				return animator.GetNextAnimatorStateInfo(0).normalizedTime;
			}
			return animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		}

		public static AnimationClip GetCurrentAnim(Animator animator)
		{
			AnimatorClipInfo[] array;
			if (Utils.ShouldUseNextAnimatorState(animator))
			{
				array = animator.GetNextAnimatorClipInfo(0);
			}
			else
			{
				array = animator.GetCurrentAnimatorClipInfo(0);
			}
			if (array.Length == 0)
			{
				return null;
			}
			return array[0].clip;
		}

		private enum RaycastPoints
		{
			center,
			rightFront,
			rightBack,
			leftBack,
			leftFront
		}
	}
}
