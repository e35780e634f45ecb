/*
 * Static entry points for debug drawing that check a DbgContext before doing any work. Each method
 * returns at once unless the context's Draw flag is set. Otherwise it forwards its arguments
 * unchanged to the DebugDraw returned by the context's GetDebugDraw, so the backend decides how
 * lines are shown. DrawPathRequest builds its per-point markers here and passes them through
 * DrawOrigin, so each marker goes through the same gate.
 */
using Base.Core;
using Base.Levels;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Utils.Dbg
{
	public static class DbgUtil
	{
		/// <summary>
		/// Built once when the class is initialised, with a null first argument and the label
		/// "General", and shared by every caller that uses it.
		/// </summary>
		public static DbgContext CtxGeneral { get; } = new DbgContext(null, "General");
		/// <summary>
		/// Returns the static field UnityDebugDraw.Instance. That field is null until a
		/// UnityDebugDraw is constructed, and after that holds the most recently constructed one.
		/// </summary>
		public static DebugDraw DefaultDebugDraw => UnityDebugDraw.Instance;

		public static void DrawPathRequest(DbgContext context, PathRequest pathRequest, float duration = 0f)
		{
			if ( !context.Draw )
				return;
			// The path must hold at least one point, because it is read before the loop. With
			// exactly one point the loop body never runs and nothing is drawn.
			Vector3 previous = pathRequest.Path[0].Position;
			for ( int index = 1; index < pathRequest.Path.Count; ++index )
			{
				Vector3 current = pathRequest.Path[index].Position;
				context.GetDebugDraw().Line(previous, current, Color.white, duration);
				// Two identical consecutive points give a zero direction, since Unity normalizes
				// near-zero vectors to zero. The marker axes then collapse to nothing.
				Vector3 forward = (current - previous).normalized;
				Vector3 right;
				Vector3 up;
				// A segment pointing straight up (within 0.01) would make Cross(Vector3.up,
				// forward) zero, so this branch builds the right axis from Vector3.forward
				// instead.
				if ( (forward - Vector3.up).sqrMagnitude < 0.0001f )
				{
					forward = 0.25f * forward;
					right = 0.25f * Vector3.Cross(Vector3.forward, forward).normalized;
					up = 0.25f * Vector3.Cross(forward, right).normalized;
				}
				else
				{
					// Each axis is scaled to 0.25. For a segment along +z: forward is (0,0,0.25),
					// right is 0.25·Cross(up,z) = (0.25,0,0), and up comes out as (0,0.25,0).
					forward = 0.25f * forward;
					right = 0.25f * Vector3.Cross(Vector3.up, forward).normalized;
					up = 0.25f * Vector3.Cross(forward, right).normalized;
				}
				// The marker sits at the end of each segment, so the first path point never gets
				// one.
				DrawOrigin(context, current, right, up, forward, duration);
				previous = current;
			}
		}

		/// <summary>
		/// Null axes fall back to unit world axes inside DebugDraw.Origin.
		/// </summary>
		public static void DrawOrigin(DbgContext context, Vector3 origin, Vector3? right = null, Vector3? up = null, Vector3? forward = null, float duration = 0f)
		{
			if ( !context.Draw )
				return;
			context.GetDebugDraw().Origin(origin, right, up, forward, duration);
		}

		public static void DrawCone(DbgContext context, Cone cone, Color? color = null, float duration = 0f, bool depthTest = false)
		{
			if ( !context.Draw )
				return;
			context.GetDebugDraw().Cone(cone, color, duration, depthTest);
		}

		public static void DrawUnitCube(DbgContext context, Vector3 pos, Vector3 scale, Color? color = null, float duration = 0f, bool depthTest = false)
		{
			if ( !context.Draw )
				return;
			context.GetDebugDraw().UnitCube(pos, scale, color, duration, depthTest);
		}

		public static void DrawUnitSquare(DbgContext context, Vector3 pos, Vector2 scale, Color? color = null, float duration = 0f, Vector3? direction = null, bool depthTest = false)
		{
			if ( !context.Draw )
				return;
			context.GetDebugDraw().UnitSquare(pos, scale, color, duration, direction, depthTest);
		}

		public static void DrawLine(DbgContext context, Vector3 src, Vector3 dst, Color color, float duration = 0f, bool depthTest = false)
		{
			if ( !context.Draw )
				return;
			context.GetDebugDraw().Line(src, dst, color, duration, depthTest);
		}

		public static void DrawBounds(DbgContext context, Bounds bounds, Quaternion rot, Color? color = null, float duration = 0f, bool depthTest = false)
		{
			if ( !context.Draw )
				return;
			context.GetDebugDraw().Bounds(bounds, rot, color, duration, depthTest);
		}

		public static void DrawCross(DbgContext context, Vector3 pos, Vector3 direction, float duration = 0f, Color? color = null, float range = 0.25f, bool depthTest = false)
		{
			if ( !context.Draw )
				return;
			context.GetDebugDraw().Cross(pos, direction, duration, color, range, depthTest);
		}

		public static void DrawArrow(DbgContext context, Vector3 src, Vector3 dst, float size, Color color, float duration = 0f, bool depthTest = false)
		{
			if ( !context.Draw )
				return;
			context.GetDebugDraw().Arrow(src, dst, size, color, duration, depthTest);
		}

		public static void DrawPolygon(DbgContext context, Vector3 center, Quaternion orientation, float radius, int sides, Color color, float duration = 0f, bool depthTest = false)
		{
			if ( !context.Draw )
				return;
			context.GetDebugDraw().Polygon(center, orientation, radius, sides, color, duration, depthTest);
		}

		public static void DrawSphere(DbgContext context, Vector3 pos, float radius, Color? color = null, float duration = 0f, bool depthTest = false)
		{
			if ( !context.Draw )
				return;
			context.GetDebugDraw().Sphere(pos, radius, color, duration, depthTest);
		}
	}
}
