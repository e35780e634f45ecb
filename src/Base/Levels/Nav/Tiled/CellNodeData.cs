using System;
using Base.Serialization.General;
using Base.Utils;
using UnityEngine;
using UnityEngine.AI;

namespace Base.Levels.Nav.Tiled
{
    [Serializable]
    [SerializeType]
    public struct CellNodeData
    {
        /// <summary>
        /// Bits are combined per free side, e.g. +x and -z free gives 0x01 | 0x08 = 9.
        /// </summary>
        public UnityEngine.Vector3 Center;
        // 0x01 - +x, 0x02 - -x, 0x04 - +z, 0x08 - -z
        public int FreeDirections;
    }
}
