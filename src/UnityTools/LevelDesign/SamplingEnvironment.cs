/*
 * Splits an area into a grid of equal cubic cells. Each cell receives the full object list and
 * keeps only the objects inside it. The environment also draws or clears all cells together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityTools.LevelDesign {
	[Serializable]
	public class SamplingEnvironment {
		public List<SampleCell> Cells = new List<SampleCell>();

		public SamplingEnvironment(Bounds areaBounds, float sampleVolume, GameObject[] allObjects) {
			// Cell counts round up, so the grid can extend past the area's max sides. For example,
			// a size of 10 with sampleVolume 4 gives 3 cells that span 12.
			int gridX = (int)Mathf.Ceil(areaBounds.size.x / sampleVolume);
			int gridY = (int)Mathf.Ceil(areaBounds.size.y / sampleVolume);
			int gridZ = (int)Mathf.Ceil(areaBounds.size.z / sampleVolume);

			Vector3 offsetToCenter = Vector3.one * sampleVolume * 0.5f;
			Vector3 bottomLeft = areaBounds.center - (areaBounds.size / 2);

			for (int x = 0; x < gridX; x++) {
				for (int y = 0; y < gridY; y++) {
					for (int z = 0; z < gridZ; z++) {
						// A cell's center is its grid index times the volume, plus half a cell,
						// measured from the area's min corner. For example, index 1 with volume 4
						// centers the cell at 6 units from that corner.
						SampleCell sampleArea = new SampleCell(
							allObjects,
							new Bounds(new Vector3(x, y, z) * sampleVolume + offsetToCenter + bottomLeft,
								Vector3.one * sampleVolume));
						Cells.Add(sampleArea);
					}
				}
			}
		}

		public void Draw(bool isGameDraw = false, Camera camera = null) {
			foreach (var sampleArea in Cells) {
				sampleArea.Draw(isGameDraw, camera);
			}
		}

		public void Dispose() {
			// Clears the cell list and releases nothing else.
			Cells.Clear();
		}
	}
}
