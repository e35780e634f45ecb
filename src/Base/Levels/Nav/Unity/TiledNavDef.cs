using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Levels.Nav.Tiled;
using UnityEngine;

namespace Base.Levels.Nav.Unity
{
    /// <summary>
    /// The graphs a tiled nav builds, one builder each.
    /// </summary>
    [CreateAssetMenu(fileName = "TiledNavDef", menuName = "Defs/Levels/Nav/TiledNavDef")]
    public class TiledNavDef : BaseDef
    {
        public List<NodeGraphBuilderDef> NodeGraphBuilderDefs = new List<NodeGraphBuilderDef>();

        /// <summary>
        /// The scene data types that the builders record.
        /// </summary>
        public IEnumerable<Type> GetExpectedSceneDataTypes()
        {
            return NodeGraphBuilderDefs.Select(d => d.GetExpectedSceneDataType()).Where(t => t != null);
        }
    }
}
