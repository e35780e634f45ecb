/*
 * Represents one cubic cell of a sampling grid. At construction it keeps the objects whose
 * positions fall inside its bounds. It then runs a sampling function over them and shows the
 * result as a colored label, either as a box in the game view or as a clickable scene element.
 * SampleAndRecord has to run before Draw so that a result exists to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SETUtil;
using SETUtil.SceneUI;
using UnityEngine;

namespace UnityTools.LevelDesign {
	[Serializable]
	public class SampleCell {
		public Bounds Bounds;
		/// <summary>
		/// This list is fixed at construction and tests only each object's transform position, not
		/// its extents; Draw skips any cell whose list is empty.
		/// </summary>
		private readonly List<GameObject> _includedObjects = new List<GameObject>();
		private SampleLogicResult result;
		private List<GameObject> _usedSources = new List<GameObject>();

		private Color color = Color.green;

		private GUIButton sceneElement = new GUIButton("", null);

		public SampleCell(GameObject[] allObjects, Bounds bounds) {
			this.Bounds = bounds;

			foreach (var obj in allObjects) {
				if (this.Bounds.Contains(obj.transform.position))
					_includedObjects.Add(obj);
			}
		}

		public void SampleAndRecord(SampleLogic sampleLogic) {
			// Besides returning the result, the sampling logic reports which objects it used, and
			// that report replaces _usedSources.
			result = sampleLogic.Invoke(_includedObjects, out _usedSources);

			// Color.Lerp clamps t to 0..1. A value of 1 or less is pure green, 1.2 gives t = 0.6,
			// and about 1.33 or more is pure red.
			color = Color.Lerp(Color.green, Color.red, (result.Value - 1f) * 3f);

			// scene ui
			sceneElement.text = $"{result.Value} ({result.Entries})";
			sceneElement.position = Bounds.center;
			sceneElement.position = Bounds.center;
			sceneElement.color = color;
		}

		public void Draw(bool isGameDraw = false, Camera camera = null) {
			if (_includedObjects.Count == 0)
				return;

			if (isGameDraw) {
				if (camera == null)
					camera = Camera.main;
				if (camera == null)
					return;

				// A negative z means the cell center lies behind the camera, so nothing is drawn
				// for it.
				Vector3 screenPos = camera.WorldToScreenPoint(Bounds.center);
				if (screenPos.z < 0)
					return;

				EditorUtil.BeginColorPocket(color);

				var text = $"{result.Value} ({result.Entries})";

				// GUI y grows downward while screen y grows upward, which is why y is flipped. The
				// box is about 8 pixels per character wide plus 10 pixels of padding.
				GUI.Box(new Rect(screenPos.x, (Screen.height - screenPos.y), text.Length * 8 + 10, 30), text);
				EditorUtil.EndColorPocket();
			} else {
				// The handler is subscribed only while none is set, so repeated draws do not
				// attach it more than once.
				if (sceneElement.onClick == null) {
					sceneElement.onClick += SelectIncludedObjects;
				}

				EditorUtil.DrawSceneElement(sceneElement);
			}
		}

		private void SelectIncludedObjects() {
		}
	}
}
