using System.Collections.Generic;
using SETUtil.SceneUI;
using UnityEngine;

namespace SETUtil
{
	/// <summary>
	/// Immediate-mode GUI helpers for tool windows, and the elements that tools draw over the
	/// scene, kept until cleared.
	/// </summary>
	public static class EditorUtil
	{
		private static readonly Stack<Color> _colors = new Stack<Color>();
		private static readonly List<iGUIElement> _sceneElements = new List<iGUIElement>();

		public static void HorizontalRule()
		{
			GUILayout.Label(string.Empty, GUILayout.ExpandWidth(true), GUILayout.Height(1));
		}

		/// <summary>
		/// Keeps the GUI colour until the matching EndColorPocket, switching to the given colour.
		/// </summary>
		public static void BeginColorPocket(Color? color = null)
		{
			_colors.Push(GUI.color);
			if (color.HasValue)
			{
				GUI.color = color.Value;
			}
		}

		public static void EndColorPocket()
		{
			if (_colors.Count > 0)
			{
				GUI.color = _colors.Pop();
			}
		}

		/// <summary>
		/// A foldout header; gives whether the section is expanded after this frame's click.
		/// </summary>
		public static bool ExpandButton(bool expanded, string label)
		{
			if (GUILayout.Button((expanded ? "- " : "+ ") + label))
			{
				return !expanded;
			}
			return expanded;
		}

		public static void DrawSceneElement(iGUIElement element)
		{
			if (!_sceneElements.Contains(element))
			{
				_sceneElements.Add(element);
			}
		}

		public static void ClearSceneGUI()
		{
			_sceneElements.Clear();
		}
	}
}
