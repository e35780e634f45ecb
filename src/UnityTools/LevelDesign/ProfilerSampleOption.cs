/*
 * Pairs a GUI label with the callback to run when that sampling option is chosen.
 */
using System;
using UnityEngine;

namespace UnityTools.LevelDesign {
	public class ProfilerSampleOption {

		public GUIContent GUIContent;
		public Action onSelect;

		public ProfilerSampleOption(GUIContent content, Action onSelect) {
			this.GUIContent = content;
			this.onSelect = onSelect;
		}
	}
}
