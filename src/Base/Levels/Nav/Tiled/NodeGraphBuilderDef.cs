/*
 * Definition data for a node graph builder: node size, the nav area names it serves, its path
 * processors, and the scene-data type it records.
 */
using System;
using System.Collections.Generic;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace Base.Levels.Nav.Tiled {
  [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
  public class NodeGraphBuilderDef : BaseDef {
    public Vector3 NodeSize = new(1, 1, 1);
    public string[] NavAreaNames = Array.Empty<string>();
    public List<NodePathProcessorDef> PathProcessors = new();

    /// <summary>
    /// Returning null makes RecordSceneData record nothing.
    /// </summary>
    public virtual Type GetExpectedSceneDataType() {
      return null;
    }
  }
}
