/*
 * Debug drawing helpers carry Conditional("DEBUG"), so calls to them are dropped from builds
 * without DEBUG. Their bodies are empty, so they draw nothing even when DEBUG is defined.
 * NextColor cycles through a fixed palette.
 */
using System.Diagnostics;
using UnityEngine;

// extended debug 
public static class DebugEx
{
	public static readonly Color[] Colors =
	{
		Color.white,
		Color.red,
		Color.green,
		Color.blue,
		Color.magenta,
		Color.yellow,
		Color.cyan,
		Color.gray,
	};

	public static float CharactersOffset = -4f;

	private static int _curColor = 0;

	public static Color NextColor()
	{
		// The counter grows on every call and wraps by modulo, so the ninth call returns white
		// again.
		var color = Colors[_curColor++ % Colors.Length];
		return color;
	}

	[Conditional("DEBUG")]
	public static void DrawAABBCE(Vector3 center, Vector3 extents, float duration = 5f, Color? color = null)
	{
	}

	[Conditional("DEBUG")]
	public static void DrawAABB(Vector3 min, Vector3 max, float duration = 5f, Color? color = null)
	{
	}

	[Conditional("DEBUG")]
	public static void DrawImage(Vector3 worldPos, Texture2D tex, Rect rect, Rect uv,
		Color? color = null, float duration = 5f)
	{
	}

	[Conditional("DEBUG")]
	public static void DrawText(Vector3 worldPos, string text, Vector2 pos, Color? color = null, float duration = 5f)
	{
	}

	[Conditional("DEBUG")]
	public static void DrawText(Vector3 worldPos, string text, float offset = 0.0f, Color? color = null,
		float duration = 5f)
	{
	}

	[Conditional("DEBUG")]
	public static void DrawSphere(Vector3 origin, float radius, float duration = 5f)
	{
	}

	[Conditional("DEBUG")]
	public static void DrawSphere(Vector3 origin, float radius, Color color, float duration = 5f)
	{
	}
}
