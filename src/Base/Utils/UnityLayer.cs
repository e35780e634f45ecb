/*
 * A serializable Unity layer index that converts to a single-bit layer mask. Layers can then be
 * OR-ed with each other or with int masks to build LayerMask values.
 */
using System;
using UnityEngine;

namespace Base.Utils {
    [Serializable]
    public struct UnityLayer {
        [SerializeField] private int _index;

        public int Index {
            get => _index;
            set => _index = value;
        }

        public UnityLayer(int index) {
            _index = index;
        }

        public UnityLayer(string name) {
            // NameToLayer returns -1 for an unknown name, which makes Valid false and Mask 0.
            _index = LayerMask.NameToLayer(name);
        }
        
        public bool Valid => Index >= 0;

        /// <summary>
        /// E.g. layer 8 gives the mask 256.
        /// </summary>
        public int Mask => Valid ? (1 << Index) : 0;
        
        public string Name => LayerMask.LayerToName(Index);

        public static int operator |(UnityLayer l0, UnityLayer l1) {
            return l0.Mask | l1.Mask;
        }

        public static int operator |(int l0, UnityLayer l1) {
            return l0 | l1.Mask;
        }
        
        public static int operator |(UnityLayer l0, int l1) {
            return l0.Mask | l1;
        }
        
        /// <summary>
        /// Converts to the mask, not the index, so passing a UnityLayer where an int is expected
        /// gives a bit field.
        /// </summary>
        public static implicit operator int(UnityLayer l) {
            return l.Mask;
        }
    }
}
