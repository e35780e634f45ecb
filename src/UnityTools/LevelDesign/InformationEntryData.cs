/*
 * Pairs a Unity object with a weight and draws it as one immediate-mode GUI row holding the
 * object's name and its weight.
 */
using UnityEngine;

namespace UnityTools.LevelDesign {
	public class InformationEntryData {
		public Object Data;
		public float Weight;

		public void Draw() {
			if (this.Data == null) {
				GUILayout.Label("NULL ENTRY");
				return;
			}

			GUILayout.BeginHorizontal();
			GUILayout.Label(this.Data.name);
			GUILayout.Label($" ({this.Weight})", GUILayout.ExpandWidth(false));
			GUILayout.EndHorizontal();
		}
	}
}
