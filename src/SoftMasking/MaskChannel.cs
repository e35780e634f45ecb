/*
 * Static colors, each picking one channel, with gray weighting RGB equally.
 */
using UnityEngine;

namespace SoftMasking {
	public static class MaskChannel {
		public static Color alpha = new Color(0f, 0f, 0f, 1f);
		public static Color red = new Color(1f, 0f, 0f, 0f);
		public static Color green = new Color(0f, 1f, 0f, 0f);
		public static Color blue = new Color(0f, 0f, 1f, 0f);
		/// <summary>
		/// Each of R, G and B is 1/3, so they sum to 1, and alpha is 0.
		/// </summary>
		public static Color gray = new Color(1f, 1f, 1f, 0f) / 3f;
	}
}
