/*
 * Backend that forwards lines to Debug.DrawLine, which handles durations itself, so DrawAll does
 * nothing. Each instance constructed becomes the static Instance.
 */
using Base.Core;
using UnityEngine;

namespace Base.Utils.Dbg
{
	public class UnityDebugDraw : DebugDraw
	{
		public static UnityDebugDraw Instance;

		public UnityDebugDraw()
		{
			UnityDebugDraw.Instance = this;
		}

		public override void Line(Vector3 src, Vector3 dst, Color color, float duration = 0f, bool depthTest = false) => Debug.DrawLine(src, dst, color, duration, depthTest);

		public override void DrawAll(TimeUnit now)
		{
		}
	}
}
