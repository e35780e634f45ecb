/*
 * Treats two material arrays as equal when their lengths match and every material in the second
 * array is found in the first; the order of the materials does not matter.
 */
using System.Linq;
using UnityEngine;

namespace UnityTools.LevelDesign {
	public class LDPUtil {
		public static  bool CompareMaterials(Material[] list1, Material[] list2) {
			bool equals = true;

			if (list1.Length == list2.Length) {
				foreach (var mat in list2) {
					if (!list1.Contains(mat)) {
						equals = false;
						break;
					}
				}
			} else {
				equals = false;
			}

			return equals;
		}
	}
}
