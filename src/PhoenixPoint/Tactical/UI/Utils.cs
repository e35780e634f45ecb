/*
 * Static helpers for the tactical view's ground markers and animators. The Add methods create a
 * marker at (-1000, -1000, -1000), add it to the HoverSelection group and shape it as a walk path,
 * parabola or point line. They then pass its end points to the material through
 * FadeMaterialEndPoints. TiltForTerrain casts down at a marker, samples heights at four inset
 * corners and bends the marker's meshes or shader over its whole transform tree. AddCoverMarker
 * feeds cover hits to the cursor's cover visuals, and the animator helpers read layer 0,
 * preferring the next state during some transitions.
 */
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
		/// <summary>
		/// Draws the route the actor would walk to destination. A path request from the actor's
		/// position ignores in-place turns and animation offsets, and its path is read right after
		/// Calculate. Near-duplicate points are dropped, and the rest become the line.
		/// </summary>
		public static void AddPathMarker(TacticalViewContext context, TacticalActor actor, Vector3 destination, GroundMarkerType pathType)
		{
			GroundMarker groundMarker = new GroundMarker(pathType, Vector3.one * -1000f, 0f);
			context.View.Markers.AddGroundMarker(GroundMarkerGroup.HoverSelection, groundMarker, false);
			TacticalPathRequest tacticalPathRequest = (TacticalPathRequest)actor.TacticalNav.CreatePathRequest();
			tacticalPathRequest.NavigationSettings = new NavigationSettings();
			tacticalPathRequest.NavigationSettings.AccountForInplaceTurns = false;
			tacticalPathRequest.NavigationSettings.AccountForAnimationOffsets = false;
			tacticalPathRequest.Src = actor.Pos;
			tacticalPathRequest.Dst = destination;
			tacticalPathRequest.Calculate();
			List<Vector3> pathPoints = (from p in tacticalPathRequest.Path
			select p.Position).ToList<Vector3>();
			int count = pathPoints.Count;
			// Walks backwards so removals do not shift the indices still to be checked; each point
			// is compared with the next one, and the last point is never compared with the first.
			for (int i = count - 2; i >= 0; i--)
			{
				int nextIndex = (i + 1) % count;
				int pointIndex = i;
				// Example with points A, A2, B where A2 lies within 0.001 squared distance (about
				// 0.03) of A. At i=1, B is compared with A2 and kept; at i=0, A2 is compared with
				// A and A is removed, leaving A2, B.
				if ((pathPoints[nextIndex] - pathPoints[pointIndex]).sqrMagnitude < 0.001f)
				{
					pathPoints.RemoveAt(pointIndex);
				}
			}
			// Fading uses the actor position and destination, not the simplified path's end
			// points.
			TacticalView.CreatePathLine(groundMarker.VisualObject.GetComponent<LineTesselator>(), pathPoints, null, 0.1f, false);
			Utils.FadeMaterialEndPoints(groundMarker.VisualObject, actor.Pos, destination);
		}

		/// <summary>
		/// A null heightToLength leaves the ParableTesselator's curve unchanged; the visual must
		/// carry a ParableTesselator.
		/// </summary>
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

		/// <summary>
		/// Re-tesselates an existing parable between from and to and refreshes its material end
		/// points, so it can be called again to move the line.
		/// </summary>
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

		/// <summary>
		/// Does nothing without a LineTesselator; otherwise points must be non-empty, since the
		/// first and last are read for fading.
		/// </summary>
		public static void UpdateMultipointMarker(GroundMarker parableMarker, List<Vector3> points)
		{
			LineTesselator lineTesselator = parableMarker.VisualObject.GetComponent<LineTesselator>();
			if (null == lineTesselator)
			{
				return;
			}
			Vector3[] path = points.ToArray();
			lineTesselator.Tesselate(path, false);
			Utils.FadeMaterialEndPoints(parableMarker.VisualObject, points[0], points[points.Count - 1]);
		}

		/// <summary>
		/// Writes _Start and _End, lifted by the ParableTesselator's ground offsets when one is
		/// present. Renderer.material gives this renderer its own material instance, so markers
		/// sharing the source material are unaffected.
		/// </summary>
		public static void FadeMaterialEndPoints(GameObject obj, Vector3 start, Vector3 end)
		{
			Vector3 startOffset = Vector3.zero;
			Vector3 endOffset = Vector3.zero;
			ParableTesselator parableTesselator = obj.GetComponent<ParableTesselator>();
			if (parableTesselator != null)
			{
				startOffset = Vector3.up * parableTesselator.GroundOffsetAtStartPosition;
				endOffset = Vector3.up * parableTesselator.GroundOffsetAtEndPosition;
			}
			Material material = obj.GetComponent<MeshRenderer>().material;
			material.SetVector("_Start", start + startOffset);
			material.SetVector("_End", end + endOffset);
		}

		/// <summary>
		/// Each cover hit point is nudged 0.01 along its normal and cast for the first floor on the
		/// selected actor's floor layers. Only covers whose cast hits are handed to the marker's
		/// BattleCursorCoverVisuals, keyed by direction from the source.
		/// </summary>
		public static void AddCoverMarker(TacticalViewContext context, GroundMarker marker, IList<CoverInfo> covers)
		{
			foreach (CoverInfo coverInfo in covers)
			{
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
		/// Casts from 1.5 above to 1.5 below the marker's visual and leaves the marker as it is
		/// without a valid first hit. The four samples lie 0.475 (0.95 × 0.5) along both x and z
		/// from the hit point, each turned into a height relative to the hit. For example, a hit at
		/// y=2 with the right-front floor at y=2.2 gives rightFrontHeight 0.2.
		/// </summary>
		public static void TiltForTerrain(TacticalViewContext context, GroundMarker marker, LayerMask mask)
		{
			float castReach = 1.5f;
			float halfTileSize = 0.5f;
			float cornerInset = 0.95f;
			PhysicsCast physicsCast = new PhysicsCast
			{
				LayerMask = mask
			};
			physicsCast.SetLine(marker.VisualObject.transform.position + Vector3.up * castReach, marker.VisualObject.transform.position - Vector3.up * castReach);
			if (!physicsCast.CastAndReset() || !physicsCast.Results[0].HitIsValid)
			{
				return;
			}
			Vector3 point = physicsCast.Results[0].Point;
			NavAreas areas = marker.Areas;
			Vector3 leftFrontSample = point + (Vector3.left + Vector3.forward) * cornerInset * halfTileSize;
			float leftFrontHeight = Utils.GetNavHeightAt(context, leftFrontSample, mask, areas) - point.y;
			Vector3 rightFrontSample = point + (Vector3.right + Vector3.forward) * cornerInset * halfTileSize;
			float rightFrontHeight = Utils.GetNavHeightAt(context, rightFrontSample, mask, areas) - point.y;
			Vector3 leftBackSample = point + (Vector3.left + Vector3.back) * cornerInset * halfTileSize;
			float leftBackHeight = Utils.GetNavHeightAt(context, leftBackSample, mask, areas) - point.y;
			Vector3 rightBackSample = point + (Vector3.right + Vector3.back) * cornerInset * halfTileSize;
			float rightBackHeight = Utils.GetNavHeightAt(context, rightBackSample, mask, areas) - point.y;
			// The order centre, right-front, right-back, left-back, left-front matches
			// RaycastPoints and is what SkewObject indexes. A five-vertex mesh also receives the
			// values in this order, one per vertex; the centre is 0 as the reference.
			float[] heights = new float[]
			{
				0f,
				rightFrontHeight,
				rightBackHeight,
				leftBackHeight,
				leftFrontHeight
			};
			Utils.SegmentObject(marker.VisualObject.transform, heights);
		}

		/// <summary>
		/// Prefers the map's nav height for the marker's areas. When that is NaN it falls back to a
		/// ±1.5 physics cast. If that misses too it returns center's own y, which for a sample
		/// level with the hit gives a relative height of 0.
		/// </summary>
		private static float GetNavHeightAt(TacticalViewContext context, Vector3 center, LayerMask mask, NavAreas areas)
		{
			float navHeightAt = context.Map.GetNavHeightAt(center, areas);
			if (!float.IsNaN(navHeightAt))
			{
				return navHeightAt;
			}
			Vector3 result = center;
			float castReach = 1.5f;
			PhysicsCast physicsCast = new PhysicsCast
			{
				LayerMask = mask
			};
			physicsCast.SetLine(center + Vector3.up * castReach, center - Vector3.up * castReach);
			if (physicsCast.CastAndReset() && physicsCast.Results[0].HitIsValid)
			{
				result = physicsCast.Results[0].Point;
			}
			return result.y;
		}

		/// <summary>
		/// Children are processed first, then this transform; transforms without a MeshFilter are
		/// skipped. A mesh with exactly five vertices gets each vertex's z set to minus the
		/// matching height, and any other count falls back to SkewObject. Vertices are read from
		/// sharedMesh but written through mesh, which gives this filter its own mesh copy.
		/// </summary>
		private static void SegmentObject(Transform objectTransform, float[] heights)
		{
			foreach (object child in objectTransform)
			{
				Utils.SegmentObject((Transform)child, heights);
			}
			MeshFilter meshFilter = objectTransform.GetComponent<MeshFilter>();
			if (null == meshFilter)
			{
				return;
			}
			Mesh sharedMesh = meshFilter.sharedMesh;
			int vertexCount = sharedMesh.vertexCount;
			if (heights.Length != vertexCount)
			{
				Utils.SkewObject(objectTransform, heights);
				return;
			}
			Vector3[] vertices = sharedMesh.vertices;
			for (int i = 0; i < vertexCount; i++)
			{
				vertices[i].z = -heights[i];
			}
			meshFilter.mesh.vertices = vertices;
		}

		/// <summary>
		/// tiltZ is the right corners minus the left corners and tiltX is the front corners minus
		/// the back corners, each halved. With right-front 0.2 and the rest 0, both are 0.1.
		/// Nothing happens without a renderer or material.
		/// </summary>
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
			float tiltZ = (heights[1] + heights[2] - heights[4] - heights[3]) / 2f;
			float tiltX = (heights[1] - heights[2] + heights[4] - heights[3]) / 2f;
			objectTransform.GetComponent<MeshRenderer>().material.SetFloat("_TiltX", tiltX);
			objectTransform.GetComponent<MeshRenderer>().material.SetFloat("_TiltZ", tiltZ);
		}

		/// <summary>
		/// True only while layer 0 is transitioning and its current state either loops or has
		/// passed its end (normalizedTime above 1); callers then read the next state instead.
		/// </summary>
		public static bool ShouldUseNextAnimatorState(Animator animator)
		{
			AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
			float normalizedTime = currentAnimatorStateInfo.normalizedTime;
			return (currentAnimatorStateInfo.loop || normalizedTime > 1f) && animator.IsInTransition(0);
		}

		/// <summary>
		/// A disabled animator is logged as an error but still queried.
		/// </summary>
		public static float GetCurrentAnimTime(this Animator animator)
		{
			if (!animator.enabled)
			{
				Debug.LogError("Trying to get animator time while animator is disabled: \"" + UnityUtil.GetFindPath(null, animator.transform) + "\"", animator);
			}
			if (Utils.ShouldUseNextAnimatorState(animator))
			{
				return animator.GetNextAnimatorStateInfo(0).normalizedTime;
			}
			return animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		}

		/// <summary>
		/// Returns the first clip of the chosen layer 0 state, or null when that state has no
		/// clips.
		/// </summary>
		public static AnimationClip GetCurrentAnim(Animator animator)
		{
			AnimatorClipInfo[] clipInfos;
			if (Utils.ShouldUseNextAnimatorState(animator))
			{
				clipInfos = animator.GetNextAnimatorClipInfo(0);
			}
			else
			{
				clipInfos = animator.GetCurrentAnimatorClipInfo(0);
			}
			if (clipInfos.Length == 0)
			{
				return null;
			}
			return clipInfos[0].clip;
		}

		/// <summary>
		/// Names the five indices of the heights array built in TiltForTerrain, in the same order.
		/// </summary>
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
