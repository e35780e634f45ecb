/*
 * Combines several material replacers into one, tried in ascending order; the first non-null
 * material wins, else the result is null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SoftMasking {
	public class MaterialReplacerChain : IMaterialReplacer {
		private readonly List<IMaterialReplacer> _replacers;

		/// <summary>
		/// yetAnother is added before sorting, so it can land anywhere in the order.
		/// </summary>
		public MaterialReplacerChain(IEnumerable<IMaterialReplacer> replacers, IMaterialReplacer yetAnother) {
			_replacers = replacers.ToList();
			_replacers.Add(yetAnother);
			Initialize();
		}

		public int order { get; private set; }

		public Material Replace(Material material) {
			for (var i = 0; i < _replacers.Count; i++) {
				var mat = _replacers[i].Replace(material);
				if (mat != null) {
					return mat;
				}
			}

			return null;
		}

		private void Initialize() {
			_replacers.Sort((a, b) => a.order.CompareTo(b.order));
			// The chain takes the smallest member order; List.Sort is unstable, so tied replacers
			// may run in any order.
			order = _replacers[0].order;
		}
	}
}
