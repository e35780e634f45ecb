using System;
using UnityEngine;

namespace SETUtil.SceneUI
{
	/// <summary>
	/// A button drawn over the scene; onClick runs when it is pressed.
	/// </summary>
	public class GUIButton : iGUIElement
	{
		public Action onClick;

		public GUIButton(string text, Action onClick)
		{
			this.text = text;
			this.onClick = onClick;
		}

		public string text { get; set; }
		public Vector3? position { get; set; }
		public Rect? rect { get; set; }
		public Color color { get; set; } = Color.white;
		public FontStyle fontStyle { get; set; }
		public GUIStyle guiStyle { get; } = new GUIStyle();
	}
}
