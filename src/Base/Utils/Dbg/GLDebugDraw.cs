/*
 * Immediate-mode GL debug backend. A line with zero duration is drawn at once with GL calls. A
 * timed line is stored with an expiry time and redrawn by every DrawAll until that time has
 * passed. The constructor fetches Timing from the DebugComponent and builds one material with
 * depth testing and one without.
 */
using System.Collections.Generic;
using Base.Core;
using UnityEngine;
using UnityEngine.Rendering;

namespace Base.Utils.Dbg
{
	public class GLDebugDraw : DebugDraw
	{
		public Material MaterialDepth;
		public Material MaterialNoDepth;
		private Dictionary<int, LineData> _lines = new Dictionary<int, LineData>();
		/// <summary>
		/// A static list shared by every instance, emptied at the end of each DrawAll.
		/// </summary>
		private static List<int> _toRemove = new List<int>();
		/// <summary>
		/// An increasing counter, so every stored line gets its own key.
		/// </summary>
		private int _nextLineKey;
		private Timing _timing;

		public GLDebugDraw()
		{
			_timing = GameUtl.GameComponent<DebugComponent>().Timing;
			MaterialDepth = CreateMaterial(true);
			MaterialNoDepth = CreateMaterial(false);
		}

		private Material CreateMaterial(bool depthTest)
		{
			Material material = new Material(Shader.Find("Hidden/Internal-Colored"))
			{
				hideFlags = HideFlags.HideAndDontSave
			};
			material.SetInt("_SrcBlend", 5);
			material.SetInt("_DstBlend", 10);
			material.SetInt("_Cull", 0);
			material.SetInt("_ZWrite", 0);
			// With depth testing, lines pass only at or in front of existing depth; without it,
			// they always draw on top.
			CompareFunction compareFunction = depthTest ? CompareFunction.LessEqual : CompareFunction.Always;
			material.SetInt("_ZTest", (int) compareFunction);
			return material;
		}

		public override void Dispose()
		{
			// Destroys both materials created in the constructor.
			Object.Destroy(MaterialDepth);
			Object.Destroy(MaterialNoDepth);
			base.Dispose();
		}

		public override void Line(Vector3 src, Vector3 dst, Color color, float duration = 0f, bool depthTest = false)
		{
			// Zero duration draws immediately, so such calls must happen where GL drawing is
			// valid.
			if ( duration == 0f )
			{
				DrawLine(src, dst, color, depthTest);
			}
			else
			{
				LineData lineData = new LineData
				{
					Src = src,
					Dst = dst,
					Color = color,
					DepthTest = depthTest,
					Expiration = _timing.Now + (TimeUnit) duration
				};
				_lines.Add(_nextLineKey++, lineData);
			}
		}

		private void DrawLine(Vector3 src, Vector3 dst, Color color, bool depthTest)
		{
			GL.Begin(1);
			if ( depthTest )
				MaterialDepth.SetPass(0);
			else
				MaterialNoDepth.SetPass(0);
			GL.Color(color);
			GL.Vertex3(src.x, src.y, src.z);
			GL.Vertex3(dst.x, dst.y, dst.z);
			GL.End();
		}

		public override void DrawAll(TimeUnit now)
		{
			GL.PushMatrix();
			foreach ( KeyValuePair<int, LineData> line in _lines )
			{
				// A line expires only once its expiry is strictly earlier than now. Keys are
				// collected and removed after the loop, because removing entries during foreach
				// would break the enumeration.
				if ( line.Value.Expiration < now )
					_toRemove.Add(line.Key);
				else
					DrawLine(line.Value.Src, line.Value.Dst, line.Value.Color, line.Value.DepthTest);
			}
			GL.PopMatrix();
			foreach ( int key in _toRemove )
				_lines.Remove(key);
			_toRemove.Clear();
		}

		private struct LineData
		{
			public Vector3 Src;
			public Vector3 Dst;
			public Color Color;
			public bool DepthTest;
			public TimeUnit Expiration;
		}
	}
}
