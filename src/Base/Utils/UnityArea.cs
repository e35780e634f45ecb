/*
 * A serializable NavMesh area index that converts to a single-bit area mask, with an empty mask
 * for indices outside 0–31.
 */
using System;
using UnityEngine.AI;

namespace Base.Utils {
    [Serializable]
    public struct UnityArea {
        [UnityEngine.SerializeField] private int _id;

        public int Id {
            get => _id;
            set => _id = value;
        }

        public bool Valid => _id >= 0 && _id < 32;

        public int Mask {
            // E.g. area 3 gives the mask 8.
            get =>  Valid ? (1 << (_id)) : 0;            
        }
        
        public UnityArea(int id) {
            _id = id;
        }
    }
}
