/*
 * Text, a nullable world position, a nullable screen rect, a color and a font style for a scene
 * GUI element, plus a read-only GUIStyle.
 */
using UnityEngine;
namespace SETUtil.SceneUI
{
	public interface iGUIElement
	{
		string text { get; set; }

		Vector3? position { get; set; }

		Rect? rect { get; set; }

		Color color { get; set; }

		FontStyle fontStyle { get; set; }

		GUIStyle guiStyle { get; }
	}
}
