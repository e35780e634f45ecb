/*
 * Abstract debug-drawing backend whose subclasses only have to supply Line and DrawAll. Every
 * shape helper here breaks down into Line calls, so any backend gets boxes, squares, crosses,
 * arrows, polygons, spheres, cones and axis frames without extra code. Null colours become white,
 * except that axis frames always use red, green and blue for right, up and forward. Duration and
 * depthTest are passed through to Line, and the backend decides what they mean. Origin and
 * PathRequest pass no depthTest, so they use Line's default of false.
 */
using System;
using Base.Core;
using Base.Levels;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Utils.Dbg
{
	public abstract class DebugDraw : IDisposable
	{
		/// <summary>
		/// The only drawing primitive. Every helper in this class ends in calls to it.
		/// </summary>
		public abstract void Line(Vector3 src, Vector3 dst, Color color, float duration = 0, bool depthTest = false);

		/// <summary>
		/// Per-frame hook that receives the current time. Backends that buffer timed lines draw
		/// them and drop expired ones here.
		/// </summary>
		public abstract void DrawAll(TimeUnit now);

		/// <summary>
		/// Does nothing by default; backends that own resources override it to release them.
		/// </summary>
		public virtual void Dispose()
		{
		}

		/// <summary>
		/// Each of the eight corner offsets is rotated about the box centre, not the world origin,
		/// and the 12 edges are then drawn: four around the back face (-z), four around the front
		/// face, and four joining the two faces. Example: with centre 0, extents (1,1,1) and
		/// identity rotation, topLeftBack is (-1,1,-1).
		/// </summary>
		public void Bounds(Bounds bounds, Quaternion rotation, Color? color = null, float duration = 0f, bool depthTest = false)
		{
			Vector3 center = bounds.center;
			Vector3 extents = bounds.extents;
			Color lineColor = color ?? Color.white;
			Vector3 topLeftBack = rotation * new Vector3(-extents.x, extents.y, -extents.z) + center;
			Vector3 topRightBack = rotation * new Vector3(extents.x, extents.y, -extents.z) + center;
			Vector3 bottomLeftBack = rotation * new Vector3(-extents.x, -extents.y, -extents.z) + center;
			Vector3 bottomRightBack = rotation * new Vector3(extents.x, -extents.y, -extents.z) + center;
			Vector3 topLeftFront = rotation * new Vector3(-extents.x, extents.y, extents.z) + center;
			Vector3 topRightFront = rotation * new Vector3(extents.x, extents.y, extents.z) + center;
			Vector3 bottomLeftFront = rotation * new Vector3(-extents.x, -extents.y, extents.z) + center;
			Vector3 bottomRightFront = rotation * new Vector3(extents.x, -extents.y, extents.z) + center;
			Line(topLeftBack, topRightBack, lineColor, duration, depthTest);
			Line(topRightBack, bottomRightBack, lineColor, duration, depthTest);
			Line(bottomRightBack, bottomLeftBack, lineColor, duration, depthTest);
			Line(bottomLeftBack, topLeftBack, lineColor, duration, depthTest);
			Line(topLeftFront, topRightFront, lineColor, duration, depthTest);
			Line(topRightFront, bottomRightFront, lineColor, duration, depthTest);
			Line(bottomRightFront, bottomLeftFront, lineColor, duration, depthTest);
			Line(bottomLeftFront, topLeftFront, lineColor, duration, depthTest);
			Line(topLeftBack, topLeftFront, lineColor, duration, depthTest);
			Line(topRightBack, topRightFront, lineColor, duration, depthTest);
			Line(bottomRightBack, bottomRightFront, lineColor, duration, depthTest);
			Line(bottomLeftBack, bottomLeftFront, lineColor, duration, depthTest);
		}

		public void AABB(Maths.AABB aabb, Quaternion rotation, Color? color = null, float duration = 0f, bool depthTest = false)
		{
			// Unity's Bounds constructor takes a size, so the extents used by Bounds are half of
			// aabb.Size.
			Bounds bounds = new Bounds(aabb.Center, aabb.Size);
			Bounds(bounds, rotation, color, duration, depthTest);
		}

		/// <summary>
		/// pos is the centre of the bottom face, not of the cube. The box rises scale.y along world
		/// up and is never rotated: two horizontal squares plus four vertical edges at ±scale.x/2
		/// and ±scale.z/2.
		/// </summary>
		public void UnitCube(Vector3 pos, Vector3 scale, Color? color = null, float duration = 0f, bool depthTest = false)
		{
			if ( color == null )
				color = Color.white;
			Vector3 bottom = pos;
			Vector3 top = pos + Vector3.up * scale.y;
			UnitSquare(bottom, new Vector2(scale.x, scale.z), color, duration, depthTest:depthTest);
			UnitSquare(top, new Vector2(scale.x, scale.z), color, duration, depthTest:depthTest);
			Vector3 halfRight = Vector3.right * scale.x * 0.5f;
			Vector3 halfForward = Vector3.forward * scale.z * 0.5f;
			Line(bottom - halfRight - halfForward, top - halfRight - halfForward, color.Value, duration, depthTest);
			Line(bottom - halfRight + halfForward, top - halfRight + halfForward, color.Value, duration, depthTest);
			Line(bottom + halfRight - halfForward, top + halfRight - halfForward, color.Value, duration, depthTest);
			Line(bottom + halfRight + halfForward, top + halfRight + halfForward, color.Value, duration, depthTest);
		}

		/// <summary>
		/// pos is the centre of the square, and direction is its normal. FromToRotation turns
		/// forward onto the normal, so the rotated right and up axes span the square's plane. With
		/// the default normal (up), scale.x lies along world x and scale.y along world z.
		/// </summary>
		public void UnitSquare(Vector3 pos, Vector2 scale, Color? color = null, float duration = 0f, Vector3? direction = null, bool depthTest = false)
		{
			if ( color == null )
				color = Color.white;
			if ( direction == null )
				direction = Vector3.up;
			Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, direction.Value);
			Vector3 halfRight = rotation * Vector3.right * scale.x * 0.5f;
			Vector3 halfUp = rotation * Vector3.up * scale.y * 0.5f;
			Vector3 bottomLeft = pos - halfRight - halfUp;
			Vector3 bottomRight = pos + halfRight - halfUp;
			Vector3 topLeft = pos - halfRight + halfUp;
			Vector3 topRight = pos + halfRight + halfUp;
			Line(bottomLeft, bottomRight, color.Value, duration, depthTest);
			Line(topLeft, topRight, color.Value, duration, depthTest);
			Line(bottomLeft, topLeft, color.Value, duration, depthTest);
			Line(bottomRight, topRight, color.Value, duration, depthTest);
		}

		/// <summary>
		/// Draws two perpendicular segments in the plane facing direction, each centred on pos and
		/// 2·range long. The default range of 0.25 gives arms 0.5 long.
		/// </summary>
		public void Cross(Vector3 pos, Vector3 direction, float duration = 0f, Color? color = null, float range = 0.25f, bool depthTest = false)
		{
			if ( color == null )
				color = Color.white;
			Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, direction);
			Vector3 right = rotation * Vector3.right * range;
			Vector3 up = rotation * Vector3.up * range;
			Line(pos - right, pos + right, color.Value, duration, depthTest);
			Line(pos - up, pos + up, color.Value, duration, depthTest);
		}

		public void Arrow(Vector3 src, Vector3 dst, float size, Color color, float duration = 0f, bool depthTest = false)
		{
			// A size of zero means a tenth of the shaft length. For a 5-unit arrow, size is 0.5,
			// so each head line starts 0.5 back from dst and is offset sideways by the
			// perpendicular scaled by 0.25.
			if ( size == 0f )
				size = (dst - src).magnitude / 10f;
			Vector3 side = Utl.Perpendicular(dst - src) * size / 2f;
			Vector3 back = (src - dst).normalized * size;
			Line(src, dst, color, duration, depthTest);
			Line(dst + back + side, dst, color, duration, depthTest);
			Line(dst + back - side, dst, color, duration, depthTest);
		}

		public void Polygon(Vector3 center, Quaternion orientation, float radius, int sides, Color color, float duration = 0f, bool depthTest = false)
		{
			// Vertices lie on a circle turned about local up and then rotated by orientation. The
			// half-step offset places edges, not vertices, on the axes. For 4 sides the vertices
			// fall at -45°, 45°, 135°, 225° and 315°, and 315° is the same point as -45°, so the
			// four lines close the shape.
			float step = 360f / sides;
			Vector3 previous = center + orientation * Quaternion.AngleAxis(-step / 2f, Vector3.up) * Vector3.forward * radius;
			for ( float angle = 0.0f; angle < 360f; angle += step )
			{
				Vector3 next = center + orientation * Quaternion.AngleAxis(angle + step / 2f, Vector3.up) * Vector3.forward * radius;
				Line(previous, next, color, duration, depthTest);
				previous = next;
			}
		}

		public void Sphere(Vector3 pos, float radius, Color? color = null, float duration = 0f, bool depthTest = false)
		{
			int segments = 24;
			int rings = 12;
			// 12 rings of 25 points each, plus the two poles, give 302 points.
			Vector3[] points = new Vector3[(segments + 1) * rings + 2];
			points[0] = Vector3.up * radius;
			for ( int ring = 0; ring < rings; ++ring )
			{
				// Rings sit at theta = π(r+1)/13, so neither pole is repeated inside a ring.
				float theta = Mathf.PI * (ring + 1) / (rings + 1);
				float sinTheta = Mathf.Sin(theta);
				float cosTheta = Mathf.Cos(theta);
				for ( int segment = 0; segment <= segments; ++segment )
				{
					// Segment 24 gives phi = 2π, which repeats the ring's first point and closes
					// the ring.
					float phi = 2f * Mathf.PI * segment / segments;
					float z = Mathf.Sin(phi) * sinTheta;
					float x = Mathf.Cos(phi) * sinTheta;
					points[segment + ring * (segments + 1) + 1] = new Vector3(x, cosTheta, z) * radius;
				}
			}
			points[points.Length - 1] = Vector3.up * -radius;
			// One continuous polyline: from the north pole, around each ring in turn, stepping
			// down at phi 0 to the next ring, and finally to the south pole.
			for ( int index = 0; index < points.Length - 1; ++index )
				Line(points[index] + pos, points[index + 1] + pos, color ?? Color.white, duration, depthTest);
		}

		public void Cone(Cone cone, Color? color = null, float duration = 0f, bool depthTest = false)
		{
			int segments = 24;
			float step = 2f * Mathf.PI / segments;
			Quaternion rotation = Quaternion.LookRotation(cone.Forward);
			// The rim is centred Height along Forward from Tip, with radius Radius, in the plane
			// that LookRotation(Forward) faces. There are 25 iterations, so the last one redraws
			// the first rim segment and its tip line.
			for ( int index = 0; index < segments + 1; ++index )
			{
				float x1 = cone.Radius * Mathf.Cos(step * index);
				float y1 = cone.Radius * Mathf.Sin(step * index);
				Vector3 rimStart = cone.Tip + cone.Forward * cone.Height + rotation * new Vector3(x1, y1, 0.0f);
				float x2 = cone.Radius * Mathf.Cos(step * (index + 1));
				float y2 = cone.Radius * Mathf.Sin(step * (index + 1));
				Vector3 rimEnd = cone.Tip + cone.Forward * cone.Height + rotation * new Vector3(x2, y2, 0.0f);
				Line(rimStart, rimEnd, color ?? Color.white, duration, depthTest);
				Line(rimStart, cone.Tip, color ?? Color.white, duration, depthTest);
			}
			// The cone's own axes are drawn from the tip at the lengths of its Right, Up and
			// Forward vectors.
			Line(cone.Tip, cone.Tip + cone.Right, Color.red, duration, depthTest);
			Line(cone.Tip, cone.Tip + cone.Up, Color.green, duration, depthTest);
			Line(cone.Tip, cone.Tip + cone.Forward, Color.blue, duration, depthTest);
		}

		public void Origin(Vector3 origin, Vector3? right = null, Vector3? up = null, Vector3? forward = null, float duration = 0f)
		{
			// The given axes are drawn at their own lengths, not normalized.
			right = right ?? Vector3.right;
			up = up ?? Vector3.up;
			forward = forward ?? Vector3.forward;
			Line(origin, origin + right.Value, Color.red, duration);
			Line(origin, origin + up.Value, Color.green, duration);
			Line(origin, origin + forward.Value, Color.blue, duration);
		}

		/// <summary>
		/// Same marker construction as DbgUtil.DrawPathRequest, but with no context check; it needs
		/// a non-empty path.
		/// </summary>
		public void PathRequest(Base.Levels.PathRequest pathRequest, float duration = 0f)
		{
			Vector3 previous = pathRequest.Path[0].Position;
			for ( int index = 1; index < pathRequest.Path.Count; ++index )
			{
				Vector3 current = pathRequest.Path[index].Position;
				Line(previous, current, Color.white, duration);
				Vector3 forward = (current - previous).normalized;
				Vector3 right;
				Vector3 up;
				if ( (forward - Vector3.up).sqrMagnitude < 0.0001f )
				{
					forward = 0.25f * forward;
					right = 0.25f * Vector3.Cross(Vector3.forward, forward).normalized;
					up = 0.25f * Vector3.Cross(forward, right).normalized;
				}
				else
				{
					forward = 0.25f * forward;
					right = 0.25f * Vector3.Cross(Vector3.up, forward).normalized;
					up = 0.25f * Vector3.Cross(forward, right).normalized;
				}
				Origin(current, right, up, forward, duration);
				previous = current;
			}
		}
	}
}
